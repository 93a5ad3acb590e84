namespace Scorch.Cli;

/// <summary>
/// Entry point for the Scorch command line. The driver owns only command dispatch;
/// every command is a separate class.
/// </summary>
public static class CommandLineDriver
{
    private const string Usage = """
        usage: scorch <command> [options]

        commands:
          generate    Generate binding sources from a PyTorch tree.
        """;

    /// <summary>Runs Scorch with the given arguments and returns a process exit code.</summary>
    public static int Run(string[] args)
    {
        try
        {
            if (args.Length == 0)
            {
                System.Console.Error.WriteLine(Usage);
                return 1;
            }

            // Everything after the command word goes to the command's own parser.
            return args[0] switch
            {
                "generate" => GenerateCommand.Execute(args[1..]),
                "-h" or "--help" => Print(Usage),
                _ => Fail($"unknown command '{args[0]}'.")
            };
        }
        catch (GeneratorException ex)
        {
            System.Console.Error.WriteLine($"error: {ex.Message}");
            return 1;
        }
    }

    private static int Print(string message)
    {
        // Help was asked for, so it goes to standard output with exit code 0, unlike the usage
        // shown on errors.
        System.Console.WriteLine(message);
        return 0;
    }

    private static int Fail(string message)
    {
        System.Console.Error.WriteLine($"error: {message}");
        System.Console.Error.WriteLine(Usage);
        return 1;
    }
}

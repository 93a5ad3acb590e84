using Scorch.Cli;
using Xunit;

// The driver writes to the process-wide console, which tests redirect one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scorch.Tests;

/// <summary>Runs the program as its entry point does, on the sample tree in stubs/pytorch.</summary>
internal static class Cli
{
    public static string Stubs { get; } = FindStubs();

    public static (int Code, string Out, string Error) Run(params string[] args)
    {
        var (stdout, stderr) = (Console.Out, Console.Error);
        using var output = new StringWriter();
        using var error = new StringWriter();
        Console.SetOut(output);
        Console.SetError(error);
        try
        {
            return (CommandLineDriver.Run(args), output.ToString(), error.ToString());
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
    }

    /// <summary>Generates from stubs/pytorch into a new directory and returns it.</summary>
    public static string Generate(params string[] options)
    {
        var directory = Directory.CreateTempSubdirectory("scorch-").FullName;
        var (code, _, error) = Run(["generate", "--source", Stubs, "--output", directory, .. options]);
        Assert.True(code == 0, error);
        return directory;
    }

    public static string Read(string directory, string relativePath) =>
        File.ReadAllText(Path.Combine(directory, relativePath));

    private static string FindStubs()
    {
        for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory is not null; directory = directory.Parent)
        {
            var candidate = Path.Combine(directory.FullName, "stubs", "pytorch");
            if (Directory.Exists(candidate))
                return candidate;
        }

        throw new DirectoryNotFoundException("stubs/pytorch not found above the test assembly.");
    }
}

/*
 * Turns the generate command's arguments into a GeneratorOptions and runs a GenerationEngine built
 * over every discovered pass. ParsedOptions.Parse rejects unknown, repeated or valueless options
 * before the source tree is located or anything is generated. A missing --source or --output
 * throws GeneratorException from Required, which the driver turns into exit code 1.
 */
using Scorch.Engine;
using Scorch.SourceTrees;

namespace Scorch.Cli;

/// <summary>
/// The <c>generate</c> command: parses the PyTorch tree at <c>--source</c> into the
/// intermediate representation and emits binding sources under <c>--output</c>.
/// </summary>
public static class GenerateCommand
{
    public static string Usage =>
        "usage: scorch generate --source <pytorch-tree> --output <dir> [--namespace <ns>] [--pass <names>] [--emit <names>]";

    /// <summary>Executes the command and returns a process exit code.</summary>
    public static int Execute(System.Collections.Generic.IReadOnlyList<string> args)
    {
        var parsed = ParsedOptions.Parse(args, Options);

        var source = SourceTree.Locate(parsed.Required("source"));
        var outputDirectory = parsed.Required("output");
        // Without --namespace, the generated facade uses the namespace Scorch.
        var rootNamespace = parsed.Value("namespace") ?? "Scorch";

        var generatorOptions = new GeneratorOptions(
            source,
            outputDirectory,
            rootNamespace,
            SplitNames(parsed.Value("pass")),
            SplitNames(parsed.Value("emit")));

        new GenerationEngine(PassRegistry.Discover()).Run(generatorOptions);

        System.Console.WriteLine($"scorch: wrote output to '{System.IO.Path.GetFullPath(outputDirectory)}'.");
        return 0;
    }

    /// <summary>
    /// Splits a comma list and drops blanks, so " a, ,b " gives ["a", "b"]. Null or blank input
    /// gives an empty list, which means no names were selected.
    /// </summary>
    private static System.Collections.Generic.IReadOnlyList<string> SplitNames(string? value) =>
        string.IsNullOrWhiteSpace(value)
            ? System.Array.Empty<string>()
            : value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Names are compared ordinally, so they are case-sensitive and --Source is rejected as
    /// unknown.
    /// </summary>
    private static readonly System.Collections.Generic.IReadOnlySet<string> Options =
        new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal)
        {
            "source", "output", "namespace", "pass", "emit"
        };
}

namespace Scorch.Passes;

using System.Text.RegularExpressions;
using Scorch.Engine;
using Scorch.Model;

/// <summary>
/// Parses the optimizer batch from the torch::optim headers and places one
/// <see cref="OptimizerModel"/> per optimizer class into the optimizer IR collection.
/// Input is the optimizer source directory the source context records; the headers are
/// read in a fixed order, which is the deterministic document order, and a missing header
/// is skipped.
/// </summary>
public sealed class OptimizerParsePass : IPass
{
    /// <summary>Optimizer headers in the order they are parsed.</summary>
    private static readonly string[] Headers =
        ["adagrad.h", "adam.h", "adamw.h", "lbfgs.h", "rmsprop.h", "sgd.h"];

    /// <inheritdoc />
    public string Name => "optimizers";

    /// <inheritdoc />
    public PassPhase Phase => PassPhase.Parse;

    /// <inheritdoc />
    public void Run(PassContext context)
    {
        var optimizers = context.Ir.Document.Optimizers;
        foreach (var header in Headers)
        {
            var path = Path.Combine(context.Source.OptimDirectory, header);
            // An absent header contributes nothing, so the optimizer list may be shorter but keeps
            // the order of Headers.
            if (!File.Exists(path))
            {
                continue;
            }

            var relative = context.Source.RepositoryRelative(path);
            var source = File.ReadAllText(path);
            foreach (var optimizer in OptimizerParser.Parse(source, relative))
            {
                optimizers.Add(optimizer);
            }
        }
    }
}

/// <summary>Extracts the optimizer classes and their <c>*Options</c> structs from one optimizer header.</summary>
internal static class OptimizerParser
{
    /// <summary>An optimizer class: a <c>TORCH_API</c>-exported subclass of the shared interface.</summary>
    private static readonly Regex OptimizerClass = new(
        @"class\s+TORCH_API\s+([A-Za-z_]\w*)\s*:\s*public\s+Optimizer\s*\{",
        RegexOptions.Compiled);

    /// <summary>Header aliases, e.g. <c>typedef Foo OptionsFoo;</c>.</summary>
    private static readonly Regex Typedef = new(
        @"typedef\s+(.+?)\s+([A-Za-z_]\w*)\s*;",
        RegexOptions.Compiled);

    /// <summary>
    /// An optimizer's <c>step</c> declaration: captures the declared return type, the type of
    /// the first parameter, and whether that parameter carries a default value.
    /// </summary>
    private static readonly Regex Step = new(
        @"([A-Za-z_][\w:]*)\s+step\s*\(\s*([A-Za-z_][\w:]*)\s+\w+\s*(=\s*[^)]+)?\)",
        RegexOptions.Compiled);

    /// <summary>Parses an optimizer header: one optimizer and, when declared, its options per class.</summary>
    public static IReadOnlyList<OptimizerModel> Parse(string source, string sourceHeader)
    {
        var text = CppSource.StripComments(source);

        // Aliases map name to aliased type; a name declared twice makes ToDictionary throw rather
        // than pick one.
        var typedefs = Typedef.Matches(text)
            .ToDictionary(m => m.Groups[2].Value, m => m.Groups[1].Value.Trim(), StringComparer.Ordinal);

        // Options are found by the class name plus "Options"; a class without such a struct keeps
        // null options and is skipped downstream.
        var optionsByName = TorchArgParser.Parse(text, sourceHeader)
            .ToDictionary(o => o.Name, StringComparer.Ordinal);

        var optimizers = new List<OptimizerModel>();
        foreach (Match match in OptimizerClass.Matches(text))
        {
            var name = match.Groups[1].Value;
            // The match ends on the class's opening brace, so this index is that brace; the body
            // slice excludes both it and its closing brace.
            var bodyStart = match.Index + match.Length - 1;
            var body = text[(bodyStart + 1)..CloseBrace(text, bodyStart)];

            optimizers.Add(new OptimizerModel(name)
            {
                SourceHeader = sourceHeader,
                Options = optionsByName.TryGetValue(name + "Options", out var options) ? Resolve(options, typedefs) : null,
                Step = ParseStep(body),
            });
        }

        return optimizers;
    }

    /// <summary>Resolves header-file option-field aliases to the underlying types the type map speaks.</summary>
    private static OptionsModel Resolve(OptionsModel options, IReadOnlyDictionary<string, string> typedefs)
    {
        // Only field types are rewritten, one alias level deep; names and every other options
        // member are copied unchanged.
        return options with
        {
            Fields = options.Fields.Select(f => typedefs.TryGetValue(f.Type, out var cppType)
                ? f with { Type = cppType }
                : f).ToArray(),
        };
    }

    /// <summary>Classifies a class body's <c>step</c> via the single <see cref="Step"/> match.</summary>
    private static OptimizerStep? ParseStep(string body)
    {
        // Only the first step declaration in the body is classified; a body without a match yields
        // a null step.
        var match = Step.Match(body);
        return match.Success
            ? new OptimizerStep(match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Success)
            : null;
    }

    /// <summary>Returns the index of the brace that closes the one at <paramref name="open"/>.</summary>
    private static int CloseBrace(string text, int open)
    {
        // Depth starts at zero and the loop begins on the opening brace itself, so the first step
        // raises it to one and only its partner brings it back to zero.
        var depth = 0;
        for (var i = open; i < text.Length; i++)
        {
            if (text[i] == '{')
            {
                depth++;
            }
            else if (text[i] == '}')
            {
                if (--depth == 0)
                {
                    return i;
                }
            }
        }

        // Reaching the end of the text with depth above zero means the header's braces do not
        // balance, so the whole parse fails rather than guessing a body end.
        throw new GeneratorException("unterminated class body.");
    }
}

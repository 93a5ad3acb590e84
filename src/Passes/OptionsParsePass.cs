using Scorch.Engine;
using Scorch.Model;
using System.Text.RegularExpressions;

namespace Scorch.Passes;

/// <summary>
/// Indexes LibTorch's configuration objects — the structs of <c>torch/csrc/api/include/torch/nn/options</c> —
/// as declarative <see cref="OptionsModel"/>s.
///
/// <para>Every <c>TORCH_ARG(Type, name)</c> in a struct body becomes a field, with any <c>= value</c> that follows it
/// kept as the C++ default; the struct's own constructor is recorded by its parameter count.</para>
/// </summary>
public sealed class OptionsParsePass : IPass
{
    public string Name => "options";

    public PassPhase Phase => PassPhase.Parse;

    public void Run(PassContext context)
    {
        var all = context.Ir.Document.Options;
        // Headers are visited in ordinal path order so the options list, and anything generated
        // from it, comes out the same on every machine.
        foreach (var path in Directory.EnumerateFiles(context.Source.NnOptionsDirectory, "*.h").OrderBy(p => p, StringComparer.Ordinal))
        {
            var sourceHeader = context.Source.RepositoryRelative(path);
            foreach (var model in TorchArgParser.Parse(File.ReadAllText(path), sourceHeader))
            {
                all.Add(model);
            }
        }
    }
}

/// <summary>Reads the <c>TORCH_ARG</c>s out of a header of LibTorch's options structs.</summary>
internal static class TorchArgParser
{
    // Captures the struct's name and the position just past its opening brace.
    private static readonly Regex StructHeader = new(@"struct\s+(?:TORCH_API\s+)?([A-Za-z_]\w*)\s*(?::[^{;]*)?\{", RegexOptions.Compiled);

    private const string Arg = "TORCH_ARG(";

    public static IReadOnlyList<OptionsModel> Parse(string source, string sourceHeader)
    {
        // Comments are stripped first so a TORCH_ARG or brace inside a comment is neither counted
        // as a field nor upsets the brace balancing.
        var text = CppSource.StripComments(source);
        var models = new List<OptionsModel>();

        foreach (Match header in StructHeader.Matches(text))
        {
            // The body runs to the brace that balances the one StructHeader matched.
            var bodyStart = header.Index + header.Length - 1;
            var body = text[(bodyStart + 1)..CloseBrace(text, bodyStart)];

            var name = header.Groups[1].Value;
            // Structs with no TORCH_ARG are skipped, so forward declarations and helper structs in
            // the same header produce no model.
            if (body.Contains(Arg, StringComparison.Ordinal))
            {
                models.Add(new OptionsModel(name)
                {
                    SourceHeader = sourceHeader,
                    ConstructorArity = ConstructorArity(body, name),
                    Fields = ParseFields(body),
                });
            }
        }

        return models;
    }

    private static IReadOnlyList<OptionsField> ParseFields(string body)
    {
        var fields = new List<OptionsField>();

        // The search resumes past the closing parenthesis of the previous TORCH_ARG, so an
        // argument list is never rescanned.
        for (int index = body.IndexOf(Arg, StringComparison.Ordinal); index >= 0; index = body.IndexOf(Arg, index, StringComparison.Ordinal))
        {
            // open points at the '(' ending the TORCH_ARG( token; close is the parenthesis that
            // balances it.
            int open = index + Arg.Length - 1, close = CloseParen(body, open);
            var inner = body[(open + 1)..close];

            // Split at the last top-level comma so commas inside template arguments stay in the type.
            var split = LastTopLevelComma(inner);
            if (split < 0)
            {
                throw new GeneratorException($"malformed TORCH_ARG '{inner}'.");
            }

            // For TORCH_ARG(std::tuple<int, int>, size) the split lands after the '>', giving type
            // "std::tuple<int, int>" and name "size".
            fields.Add(new OptionsField(inner[..split].Trim(), inner[(split + 1)..].Trim())
            {
                Default = TrailingDefault(body, close),
            });

            index = close + 1;
        }

        return fields;
    }

    /// <summary>
    /// The parameter count of the struct's own constructor: 1 when <c>TORCH_OPTIONS_CTOR_VARIANT_ARG</c> is used,
    /// null when no constructor is found or it takes no parameters.
    /// </summary>
    private static int? ConstructorArity(string body, string name)
    {
        if (body.Contains("TORCH_OPTIONS_CTOR_VARIANT_ARG", StringComparison.Ordinal))
        {
            return 1;
        }

        // Only the first occurrence of the struct's name followed by '(' is taken, so with several
        // constructors the first one decides the arity.
        var match = Regex.Match(body, @"\b" + Regex.Escape(name) + @"\s*\(");
        if (!match.Success)
        {
            return null;
        }

        var open = match.Index + match.Length - 1;
        var inner = body[(open + 1)..CloseParen(body, open)].Trim();
        // For "int64_t in, int64_t out" this yields 2; an empty list yields null, not 0.
        return inner.Length == 0 ? null : CountTopLevelArgs(inner);
    }

    /// <summary>The expression behind the <c>= x</c> that may follow after <c>)</c>, left as C++.</summary>
    private static string? TrailingDefault(string body, int close)
    {
        int i = close + 1;
        while (i < body.Length && char.IsWhiteSpace(body[i]))
        {
            i++;
        }

        if (i >= body.Length || body[i] != '=')
        {
            return null;
        }

        i++;
        // With no ';' the default runs to the end of the body.
        var end = body.IndexOf(';', i);
        return body[i..(end < 0 ? body.Length : end)].Trim();
    }

    private static int CountTopLevelArgs(string inner)
    {
        int count = 1, depth = 0;
        foreach (var c in inner)
        {
            depth += Nesting(c);
            if (c == ',' && depth == 0)
            {
                count++;
            }
        }
        return count;
    }

    private static int LastTopLevelComma(string inner)
    {
        int last = -1, depth = 0;
        for (var i = 0; i < inner.Length; i++)
        {
            depth += Nesting(inner[i]);
            if (inner[i] == ',' && depth == 0)
            {
                last = i;
            }
        }

        return last;
    }

    /// <summary>
    /// Angle brackets count as nesting so template arguments shield their commas; a bare '&lt;' or
    /// '&gt;' used as an operator would skew the depth.
    /// </summary>
    private static int Nesting(char c) => c switch
    {
        '(' or '[' or '{' or '<' => 1,
        ')' or ']' or '}' or '>' => -1,
        _ => 0,
    };

    private static int CloseParen(string text, int open) => Enclosing(text, open, '(', ')', "unterminated parenthesis.");
    private static int CloseBrace(string text, int open) => Enclosing(text, open, '{', '}', "unterminated struct body.");

    private static int Enclosing(string text, int open, char opener, char closer, string error)
    {
        int depth = 0;
        // Scanning starts on the opening character itself, so depth is 1 after the first step and
        // the matching closer brings it back to 0.
        for (var i = open; i < text.Length; i++)
        {
            if (text[i] == opener)
            {
                depth++;
            }
            else if (text[i] == closer && --depth == 0)
            {
                return i;
            }
        }

        throw new GeneratorException(error);
    }
}

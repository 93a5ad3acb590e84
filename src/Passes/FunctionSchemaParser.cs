using System.Text.RegularExpressions;
using Scorch.Model;

namespace Scorch.Passes;

/// <summary>
/// Reads an operator schema — the <c>FunctionSchema</c> notation <c>native_functions.yaml</c>
/// uses — into an <see cref="OperatorModel"/>.
/// </summary>
/// <remarks>
/// A string pass. ATen's own grammar lives in C++ (<c>FunctionSchema.h</c>) and is not
/// conveyed by the YAML, so this is the independent reader — as deliberate here as the
/// declarator reader in <see cref="ForwardParser"/> is for C++.
/// </remarks>
internal static class FunctionSchemaParser
{
    private static readonly Regex Annotation = new(@"\(([^)]*)\)", RegexOptions.Compiled);

    public static OperatorModel Parse(string schema, OperatorVariants variants)
    {
        // The arrow splits name-and-arguments from returns; every later split respects
        // nesting depth, because defaults and returns hold commas of their own.
        int arrow = ReturnArrow(schema);
        string head = schema[..arrow].Trim();
        // Skips the two characters of "->".
        var returns = ParseReturns(schema[(arrow + 2)..].Trim(), schema);

        int open = head.IndexOf('(');
        // The last ')' is the close because defaults before it may hold parentheses of their own.
        int close = head.LastIndexOf(')');
        if (open < 0 || close < open)
        {
            throw new GeneratorException($"operator schema has no argument list: '{schema}'.");
        }

        var (opName, overloadName) = SplitName(head[..open].Trim());
        var arguments = ParseArguments(head[(open + 1)..close]);
        // For example, "add.Tensor" gives the op "add", the overload "Tensor", and the full name
        // unchanged.
        string name = overloadName.Length == 0 ? opName : $"{opName}.{overloadName}";

        return new OperatorModel(name)
        {
            OpName = opName,
            OverloadName = overloadName,
            Arguments = arguments,
            Returns = returns,
            Variants = variants
        };
    }

    /// <summary>A name without a dot is the default overload.</summary>
    private static (string Op, string Overload) SplitName(string name)
    {
        int dot = name.IndexOf('.');
        // Only the first dot splits, so any later dots stay in the overload name.
        return dot < 0 ? (name, string.Empty) : (name[..dot], name[(dot + 1)..]);
    }

    private static IReadOnlyList<ArgumentModel> ParseArguments(string inner)
    {
        List<ArgumentModel> arguments = [];
        bool keywordsOnly = false;

        foreach (string raw in SplitTopLevel(inner))
        {
            string token = raw.Trim();
            if (token.Length == 0)
            {
                continue;
            }

            // Everything after the bare '*' is keyword-only.
            if (token == "*")
            {
                keywordsOnly = true;
                continue;
            }

            var (declaration, @default) = SplitDefault(token);
            // The annotation is removed before the name is found, so "Tensor(a!) out" reads as
            // type "Tensor" with name "out".
            var (typed, annotatedOut) = StripAnnotation(declaration);

            // The name follows the last space — the type may hold spaces.
            int nameStart = typed.TrimEnd().LastIndexOf(' ');
            if (nameStart < 0)
            {
                throw new GeneratorException($"operator argument has no name: '{token}'.");
            }

            // Collapse here removes all whitespace, so "int[] ?" and "int[]?" give the same type.
            string type = Collapse(typed[..nameStart]);
            string name = typed[(nameStart + 1)..].Trim();
            arguments.Add(new ArgumentModel(name, type)
            {
                Default = @default,
                IsKwargOnly = keywordsOnly,
                IsOut = keywordsOnly && annotatedOut
            });
        }

        return arguments;
    }

    private static IReadOnlyList<ReturnModel> ParseReturns(string returns, string schema)
    {
        // Both an explicit "()" and nothing after the arrow mean no returns.
        if (returns is "()" or "")
        {
            return [];
        }

        // A single return keeps no parentheses; several come in one.
        string inner = returns.StartsWith('(') && returns.EndsWith(')')
            ? returns[1..^1]
            : returns;

        var list = new List<ReturnModel>();
        foreach (string raw in SplitTopLevel(inner))
        {
            var (typed, _) = StripAnnotation(raw.Trim());
            typed = typed.Trim();
            if (typed.Length == 0)
            {
                throw new GeneratorException($"operator schema has an empty return: '{schema}'.");
            }

            // With no space the return is unnamed; otherwise the last word is its name.
            int space = typed.LastIndexOf(' ');
            list.Add(space < 0
                ? new ReturnModel(Collapse(typed))
                : new ReturnModel(Collapse(typed[..space])) { Name = typed[(space + 1)..].Trim() });
        }

        return list;
    }

    /// <summary>
    /// The default follows the first <c>=</c> at zero nesting depth outside quotes.
    /// </summary>
    private static (string Declaration, string? Default) SplitDefault(string token)
    {
        int equals = IndexOfTopLevel(token, '=');
        return equals < 0
            ? (token, null)
            : (token[..equals].TrimEnd(), token[(equals + 1)..].Trim());
    }

    /// <summary>
    /// Strips an alias annotation such as "(a!)", reporting whether it marks a write.
    /// </summary>
    private static (string Text, bool IsOut) StripAnnotation(string token)
    {
        Match match = Annotation.Match(token);
        // Only the first parenthesised group is removed; the '!' in it marks a written alias.
        return match.Success
            ? (token.Remove(match.Index, match.Length), match.Groups[1].Value.Contains('!'))
            : (token, false);
    }

    private static string Collapse(string type) => Regex.Replace(type, @"\s+", string.Empty);

    /// <summary>
    /// The arrow that ends the arguments, found outside quotes and brackets, so an
    /// arrow inside a default is passed over.
    /// </summary>
    private static int ReturnArrow(string schema)
    {
        int index = TopLevelScan(schema, "->");
        return index < 0
            ? throw new GeneratorException($"operator schema has no return arrow: '{schema}'.")
            : index;
    }

    /// <summary>The first <paramref name="token"/> at zero nesting depth.</summary>
    private static int TopLevelScan(string text, string token)
    {
        int depth = 0;
        char quote = '\0';
        // Stops early enough that the token always fits inside what is left.
        for (int i = 0; i + token.Length <= text.Length; i++)
        {
            char c = text[i];
            if (quote != 0)
            {
                // A backslash inside quotes skips the next character, so an escaped quote does not
                // end the string.
                if (c == '\\') { i++; continue; }
                if (c == quote) { quote = '\0'; }
                continue;
            }
            if (c is '"' or '\'') { quote = c; continue; }
            // Only round and square brackets nest here; '<' is not used in schema types, and
            // counting it would break on "->".
            if (c is '(' or '[') { depth++; continue; }
            if (c is ')' or ']') { depth--; continue; }
            if (depth == 0 && text.AsSpan(i, token.Length).SequenceEqual(token))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>The first <paramref name="target"/> at zero nesting depth, or -1.</summary>
    private static int IndexOfTopLevel(string text, char target)
    {
        int depth = 0;
        char quote = '\0';
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quote != 0)
            {
                if (c == '\\') { i++; continue; }
                if (c == quote) { quote = '\0'; }
                continue;
            }
            if (c is '"' or '\'') { quote = c; continue; }
            if (c is '(' or '[') { depth++; continue; }
            if (c is ')' or ']') { depth--; continue; }
            if (depth == 0 && c == target) { return i; }
        }
        return -1;
    }

    /// <summary>Splits on commas that appear at depth zero.</summary>
    private static IEnumerable<string> SplitTopLevel(string text)
    {
        int depth = 0;
        int start = 0;
        char quote = '\0';
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quote != 0)
            {
                if (c == '\\') { i++; continue; }
                if (c == quote) { quote = '\0'; }
                continue;
            }
            if (c is '"' or '\'') { quote = c; continue; }
            if (c is '(' or '[') { depth++; continue; }
            if (c is ')' or ']') { depth--; continue; }
            if (depth == 0 && c == ',')
            {
                yield return text[start..i];
                start = i + 1;
            }
        }
        yield return text[start..];
    }
}

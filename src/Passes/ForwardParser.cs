/*
 * Extracts class and struct declarations from C++ header text, reads a module's forward signature
 * from a type body, and turns that signature into a ForwardModel. ReadTypes finds each type header
 * and slices its brace-matched body. FindForward reads the return type and parameter list out of
 * such a body, and StructFields lists a struct body's plain fields. Classify combines a signature
 * with a caller-supplied map from struct names to field lists of the shape StructFields returns,
 * flattening the return value into handles. All parsing is textual: brackets are balanced by depth
 * counting, whitespace is collapsed, and qualified names are compared by their last segment.
 */
using System.Text.RegularExpressions;
using Scorch.Model;

namespace Scorch.Passes;

/// <summary>
/// Reads the <c>forward</c> signature out of a module class declaration.
/// </summary>
internal static class ForwardParser
{
    /// <summary>
    /// Matches a class or struct header up to its opening brace: the lookbehind rejects enum class
    /// and enum struct, group 1 is the name, and group 2 is the optional base clause after the
    /// colon; a header ending in ';' has no brace and is not matched.
    /// </summary>
    private static readonly Regex TypeHeader = new(
        @"(?<!enum\s)\b(?:class|struct)\s+(?:TORCH_API\s+)?([A-Za-z_]\w*)\s*(?::([^{;]*))?\{", RegexOptions.Compiled);

    /// <summary>
    /// The word forward followed by optional whitespace and an opening parenthesis, so a
    /// declaration, a definition and a call all match.
    /// </summary>
    private static readonly Regex Forward = new(@"\bforward\s*\(", RegexOptions.Compiled);

    /// <summary>The primitive spellings an argument or returned value can take.</summary>
    private static readonly HashSet<string> Primitives = new()
    {
        "bool", "char", "short", "int", "long", "float", "double",
        "size_t", "int8_t", "int16_t", "int32_t", "int64_t",
        "uint8_t", "uint16_t", "uint32_t", "uint64_t"
    };

    /// <summary>Every type declared in <paramref name="source"/>, base class included.</summary>
    public static IReadOnlyList<CppTypeDecl> ReadTypes(string source)
    {
        // Headers are matched in, and bodies are sliced from, the text CppSource.StripComments
        // returns rather than source itself.
        string text = CppSource.StripComments(source);
        List<CppTypeDecl> types = [];

        // Matching resumes after each header's brace, so a type nested in another body gets its
        // own entry and also stays inside the outer body text.
        foreach (Match match in TypeHeader.Matches(text))
        {
            // The match ends on '{', so this is the brace's index; the body is the slice strictly
            // between it and its matching '}', and CloseBrace throws when the brace is never
            // closed.
            int open = match.Index + match.Length - 1;
            int close = CloseBrace(text, open);
            // An absent base clause leaves group 2 empty, which both BaseName and RawBase turn
            // into null.
            types.Add(new CppTypeDecl(
                match.Groups[1].Value, BaseName(match.Groups[2].Value), text[(open + 1)..close])
            {
                RawBase = RawBase(match.Groups[2].Value)
            });
        }

        return types;
    }

    /// <summary>
    /// The return type and full parameter list of the first <c>forward</c> in
    /// <paramref name="body"/>, or <see langword="null"/> when there is none.
    /// </summary>
    public static (string ReturnType, string Parameters)? FindForward(string body)
    {
        var match = Forward.Match(body);
        if (!match.Success)
        {
            return null;
        }

        // The first '(' at or after the match start is the one the regex ended on.
        int open = body.IndexOf('(', match.Index);
        string parameters = body[(open + 1)..CloseParen(body, open)];
        // Example: a body holding "public: torch::Tensor forward(const torch::Tensor& x,  int64_t
        // n);" gives ("torch::Tensor", "const torch::Tensor& x, int64_t n"); parameters keep const
        // and & and are only whitespace-collapsed.
        return (ReturnType(body[..match.Index]), Collapse(parameters));
    }

    /// <summary>
    /// The fields a struct body declares, in declaration order.
    /// </summary>
    /// <remarks>
    /// Its methods are left out — their parameters are not its fields.
    /// </remarks>
    public static IReadOnlyList<(string Type, string Name)> StructFields(string body)
    {
        List<(string Type, string Name)> fields = [];
        foreach (string statement in TopLevelStatements(body))
        {
            // A '(' marks a method and a '{' a nested body; a statement containing '=' is also
            // left out, so a field with an initializer is not listed.
            if (!statement.Contains('(') && !statement.Contains('=') && !statement.Contains('{'))
            {
                var (type, name) = SplitDeclaration(statement);
                // A statement ending in a non-identifier character, such as "int a[3]", yields an
                // empty name and is dropped.
                if (name.Length > 0 && type.Length > 0)
                {
                    fields.Add((type, name));
                }
            }
        }
        return fields;
    }

    /// <summary>
    /// The model for a found <c>forward</c>, or one marked unresolved.
    /// </summary>
    /// <remarks>
    /// An unknown argument type or return shape marks the module unresolved rather
    /// than guessing at it.
    /// </remarks>
    public static ForwardModel Classify(
        string returnType,
        string parameters,
        string sourceHeader,
        IReadOnlyDictionary<string, IReadOnlyList<(string Type, string Name)>> structs)
    {
        returnType = Collapse(returnType);
        // Parameters are classified even when the return type later fails, and the unresolved
        // model still carries them.
        var (classified, paramProblem) = ClassifyParameters(parameters);

        var handles = new List<ForwardOutHandle>();
        // ReturnShape accepts only a tuple, a tensor or a known struct; a bare primitive such as
        // int64_t gets null here and is unresolved, though TryFlatten accepts it as a tuple or
        // struct member.
        var shape = ReturnShape(returnType, structs, out string? structName);
        // Every assignment below uses ??=, so the first problem wins and a parameter problem
        // outranks a return-type problem.
        string? problem = paramProblem;
        if (shape is null)
        {
            problem ??= $"unrecognized return type '{returnType}'";
        }
        else if (!TryFlatten(returnType, [], structs, handles))
        {
            // TryFlatten fails when a member at any depth has an unknown type; the partly filled
            // handles are then not used.
            problem ??= $"unrecognized return type '{returnType}'";
        }

        if (problem is not null)
        {
            // An unresolved model has no Return; RawReturnType and the parameters still record
            // what was read.
            return new ForwardModel
            {
                Parameters = classified,
                RawReturnType = returnType,
                SourceHeader = sourceHeader,
                IsUnresolved = true,
                UnresolvedReason = problem
            };
        }

        // shape is non-null here, because a null shape always sets problem.
        return new ForwardModel
        {
            Parameters = classified,
            Return = new ForwardReturn(shape!.Value, returnType) { StructName = structName, Handles = handles },
            RawReturnType = returnType,
            SourceHeader = sourceHeader
        };
    }

    /// <summary>Every argument, at its declared position.</summary>
    private static (IReadOnlyList<ForwardParameter> Parameters, string? Problem) ClassifyParameters(string parameters)
    {
        List<ForwardParameter> classified = [];
        string? problem = null;
        // Commas inside (), <>, [] or {} do not split, so "c10::optional<int64_t> k, Tensor x"
        // gives two tokens; an empty list gives one empty token, skipped below.
        foreach (string raw in TopLevelSplit(parameters, ','))
        {
            string token = raw.Trim();
            if (token.Length == 0)
            {
                continue;
            }

            // The default is everything after the first '=' at depth zero.
            int assign = TopLevelIndexOf(token, '=');
            string? @default = assign < 0 ? null : token[(assign + 1)..].Trim();
            // SplitDeclaration drops const, & and *, so "const torch::Tensor& x" yields type
            // "torch::Tensor" and name "x".
            var (type, name) = SplitDeclaration(assign < 0 ? token : token[..assign]);

            var kind = ParameterKind(type, @default is not null);
            if (kind is null)
            {
                problem ??= $"unrecognized parameter type '{type}'";
            }
            // An unrecognized argument is still added, as Primitive, so each later argument keeps
            // its position in the list.
            classified.Add(new ForwardParameter(type, name) { Default = @default, Kind = kind ?? ForwardParameterKind.Primitive });
        }
        return (classified, problem);
    }

    private static ForwardParameterKind? ParameterKind(string type, bool hasDefault)
    {
        // A tensor with any default counts as optional; without one it is required.
        if (IsTensor(type))
        {
            return hasDefault ? ForwardParameterKind.OptionalTensor : ForwardParameterKind.Tensor;
        }
        // Any type whose name is optional once template arguments and qualification are dropped
        // counts here, whatever its template argument.
        if (SimpleName(type) == "optional")
        {
            return ForwardParameterKind.OptionalPrimitive;
        }
        // Only exact spellings in Primitives match; "unsigned int" or "std::int64_t" give null.
        return Primitives.Contains(type) ? ForwardParameterKind.Primitive : null;
    }

    private static ForwardReturnKind? ReturnShape(
        string type, IReadOnlyDictionary<string, IReadOnlyList<(string Type, string Name)>> structs, out string? structName)
    {
        structName = null;
        // Tuple is tested first; its members are checked later by TryFlatten.
        if (IsTuple(type))
        {
            return ForwardReturnKind.Tuple;
        }
        if (IsTensor(type))
        {
            return ForwardReturnKind.Tensor;
        }
        // Structs are keyed by simple name, so "ns::Out" and "Out" both find the entry for "Out".
        if (structs.ContainsKey(SimpleName(type)))
        {
            structName = SimpleName(type);
            return ForwardReturnKind.Struct;
        }
        return null;
    }

    /// <summary>
    /// The handles a value of this type contributes, every member by its index path.
    /// </summary>
    private static bool TryFlatten(
        string type,
        IReadOnlyList<int> path,
        IReadOnlyDictionary<string, IReadOnlyList<(string Type, string Name)>> structs,
        List<ForwardOutHandle> handles)
    {
        type = Collapse(type);

        // Example: "std::tuple<Tensor, std::tuple<Tensor, int64_t>>" gives handles Tensor at path
        // [0], Tensor at [1, 0] and int64_t at [1, 1]; a top-level Tensor gets the empty path.
        if (IsTuple(type))
        {
            var members = TopLevelSplit(Inside(type), ',');
            for (int i = 0; i < members.Count; i++)
            {
                // Each child gets a new array, so sibling paths never share storage.
                if (!TryFlatten(members[i].Trim(), path.Append(i).ToArray(), structs, handles))
                {
                    return false;
                }
            }
            return true;
        }
        if (IsTensor(type))
        {
            handles.Add(new ForwardOutHandle("Tensor") { Path = path });
            return true;
        }
        if (structs.TryGetValue(SimpleName(type), out var fields))
        {
            for (int i = 0; i < fields.Count; i++)
            {
                // before marks where this field's handles start, so only those receive its name.
                int before = handles.Count;
                if (!TryFlatten(fields[i].Type, path.Append(i).ToArray(), structs, handles))
                {
                    return false;
                }
                for (int j = before; j < handles.Count; j++)
                {
                    // The ?? keeps a name already set by a nested struct, so a handle carries its
                    // innermost field name: with Out { Tensor a; Inner b; } and Inner { Tensor c;
                    // }, the handles are a at [0] and c at [1, 0].
                    handles[j] = handles[j] with { Field = handles[j].Field ?? fields[i].Name };
                }
            }
            return true;
        }
        if (Primitives.Contains(type))
        {
            // A primitive handle records its exact spelling as its type.
            handles.Add(new ForwardOutHandle(type) { Path = path });
            return true;
        }
        // Anything else fails; so does "std::tuple<>", whose single empty member matches nothing.
        return false;
    }

    /// <summary>The return type is what sits between the last statement end and <c>forward</c>.</summary>
    private static string ReturnType(string prefix)
    {
        // Example: a prefix ending "...; public: virtual torch::Tensor " is cut after the ';',
        // then the specifier loop leaves "torch::Tensor"; with no ';', '{' or '}', end is -1 and
        // the whole prefix is used.
        int end = prefix.LastIndexOfAny([';', '{', '}']);
        string type = prefix[(end + 1)..];
        // Only these specifiers are replaced, so const and & stay in the return type as written.
        foreach (string specifier in new[] { "public:", "protected:", "private:", "virtual", "static", "inline", "TORCH_API" })
        {
            type = type.Replace(specifier, " ", System.StringComparison.Ordinal);
        }
        return Collapse(type);
    }

    /// <summary>Everything before the trailing name is the type.</summary>
    private static (string Type, string Name) SplitDeclaration(string declaration)
    {
        string text = Collapse(declaration);
        int split = text.Length;
        // Walks back over identifier characters: the trailing run is the name and everything
        // before it the type.
        while (split > 0 && (char.IsLetterOrDigit(text[split - 1]) || text[split - 1] == '_'))
        {
            split--;
        }
        // const, & and * are replaced by spaces anywhere in the type text, leaving the bare type
        // for comparison against the tensor spellings and Primitives.
        string type = text[..split]
            .Replace("const", " ", System.StringComparison.Ordinal)
            .Replace("&", " ")
            .Replace("*", " ");
        return (Collapse(type), text[split..]);
    }

    private static string? BaseName(string bases)
    {
        // Only the first listed base is looked at.
        string? raw = FirstBase(bases);
        if (raw is null)
        {
            return null;
        }
        // Example: "torch::nn::Cloneable<MyImpl>" keeps "torch::nn::Cloneable", whose simple name
        // is "Cloneable".
        int angle = raw.IndexOf('<', System.StringComparison.Ordinal);
        if (angle >= 0)
        {
            raw = raw[..angle];
        }
        raw = raw.Trim();
        return raw.Length == 0 ? null : SimpleName(raw);
    }

    /// <summary>The base with its template arguments kept and its qualification dropped.</summary>
    private static string? RawBase(string bases)
    {
        string? raw = FirstBase(bases);
        if (raw is null)
        {
            return null;
        }
        int angle = raw.IndexOf('<', System.StringComparison.Ordinal);
        // The qualifier is sought only before '<', so "torch::nn::Cloneable<ns::MyImpl>" gives
        // "Cloneable<ns::MyImpl>".
        string name = angle < 0 ? raw : raw[..angle];
        int scope = name.LastIndexOf("::", System.StringComparison.Ordinal);
        // All spaces are removed, so "Cloneable< MyImpl >" reads "Cloneable<MyImpl>".
        return (scope < 0 ? raw : raw[(scope + 2)..]).Replace(" ", string.Empty, System.StringComparison.Ordinal);
    }

    private static string? FirstBase(string bases)
    {
        // TopLevelSplit returns at least one part, so an empty clause yields an empty string,
        // which the length check below turns into null.
        string? first = TopLevelSplit(bases, ',').FirstOrDefault();
        if (first is null)
        {
            return null;
        }
        string cleaned = first
            .Replace("public", " ", System.StringComparison.Ordinal)
            .Replace("protected", " ", System.StringComparison.Ordinal)
            .Replace("private", " ", System.StringComparison.Ordinal)
            .Replace("virtual", " ", System.StringComparison.Ordinal);
        cleaned = Collapse(cleaned);
        return cleaned.Length == 0 ? null : cleaned;
    }

    /// <summary>
    /// Only these three exact spellings count as a tensor.
    /// </summary>
    private static bool IsTensor(string type) => type is "Tensor" or "torch::Tensor" or "at::Tensor";

    /// <summary>
    /// The '&lt;' check keeps a plain identifier named tuple from counting as a tuple.
    /// </summary>
    private static bool IsTuple(string type) =>
        SimpleName(type) == "tuple" && type.Contains('<', System.StringComparison.Ordinal);

    private static string SimpleName(string type)
    {
        // Example: "std::tuple<at::Tensor, int>" gives "tuple"; template arguments are dropped
        // before the last "::" is sought.
        int angle = type.IndexOf('<', System.StringComparison.Ordinal);
        string name = (angle < 0 ? type : type[..angle]).Trim();
        int scope = name.LastIndexOf("::", System.StringComparison.Ordinal);
        return scope < 0 ? name : name[(scope + 2)..];
    }

    /// <summary>The arguments of a templated type.</summary>
    private static string Inside(string type)
    {
        int open = type.IndexOf('<', System.StringComparison.Ordinal);
        // Example: "std::tuple<Tensor, std::vector<int>>" gives "Tensor, std::vector<int>", since
        // the last '>' closes the outer list.
        return type[(open + 1)..type.LastIndexOf('>')];
    }

    /// <summary>Text between <c>;</c>s at zero nesting depth.</summary>
    private static IReadOnlyList<string> TopLevelStatements(string body)
    {
        List<string> statements = [];
        int depth = 0;
        int start = 0;
        // Text after the last top-level ';' is not returned.
        for (int i = 0; i < body.Length; i++)
        {
            depth += Nesting(body[i]);
            if (body[i] == ';' && depth == 0)
            {
                statements.Add(body[start..i]);
                start = i + 1;
            }
        }
        return statements;
    }

    /// <summary>Splits on a character only where it is not nested inside brackets.</summary>
    private static IReadOnlyList<string> TopLevelSplit(string text, char separator)
    {
        List<string> parts = [];
        int depth = 0;
        int start = 0;
        for (int i = 0; i < text.Length; i++)
        {
            depth += Nesting(text[i]);
            if (text[i] == separator && depth == 0)
            {
                parts.Add(text[start..i]);
                start = i + 1;
            }
        }
        // The remainder is always added, so there is one more part than top-level separators.
        parts.Add(text[start..]);
        return parts;
    }

    /// <summary>The index of the first <paramref name="target"/> at zero nesting depth.</summary>
    private static int TopLevelIndexOf(string text, char target)
    {
        int depth = 0;
        for (int i = 0; i < text.Length; i++)
        {
            depth += Nesting(text[i]);
            if (text[i] == target && depth == 0)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// A null separator array splits on whitespace; joining with one space trims the ends and
    /// reduces each run to a single space.
    /// </summary>
    private static string Collapse(string text) => string.Join(' ', text.Split((char[]?)null, System.StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// All four bracket kinds share one depth counter, so only their total balance is tracked.
    /// </summary>
    private static int Nesting(char c) => c switch
    {
        '(' or '<' or '[' or '{' => 1,
        ')' or '>' or ']' or '}' => -1,
        _ => 0
    };

    private static int CloseParen(string text, int open) => Close(text, open, '(', ')');

    private static int CloseBrace(string text, int open) => Close(text, open, '{', '}');

    /// <summary>
    /// Only opener and closer change depth; starting on the opener puts depth at 1, and the index
    /// where it falls back to 0 is returned.
    /// </summary>
    private static int Close(string text, int open, char opener, char closer)
    {
        int depth = 0;
        for (int i = open; i < text.Length; i++)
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
        // Reaching the end of the text unbalanced throws GeneratorException.
        throw new GeneratorException($"unterminated '{opener}'.");
    }

    /// <summary>A class or struct declaration: its name, first base and body text.</summary>
    internal readonly record struct CppTypeDecl(string Name, string? Base, string Body)
    {
        /// <summary>The first base with its template arguments kept.</summary>
        public string? RawBase { get; init; }
    }
}

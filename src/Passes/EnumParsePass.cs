namespace Scorch.Passes;

using System.Text.RegularExpressions;
using Scorch.Engine;
using Scorch.Model;

/// <summary>
/// Reads the c10 enums the type map names (ScalarType, Layout, MemoryFormat, QScheme) into the
/// IR's enum collection, so the operator bindings can declare the managed types their signatures
/// use. Each header is read for its <c>enum class Name : &lt;integer type&gt; { ... }</c>.
/// </summary>
public sealed class EnumParsePass : IPass
{
    /// <summary>The headers in the order they are parsed, each with the enum it declares.</summary>
    private static readonly (string Header, string Enum)[] Headers =
        [("ScalarType.h", "ScalarType"), ("Layout.h", "Layout"), ("MemoryFormat.h", "MemoryFormat"), ("QScheme.h", "QScheme")];

    /// <inheritdoc />
    public string Name => "enums";

    /// <inheritdoc />
    public PassPhase Phase => PassPhase.Parse;

    /// <inheritdoc />
    public void Run(PassContext context)
    {
        foreach (var (header, name) in Headers)
        {
            var path = Path.Combine(context.Source.C10CoreDirectory, header);
            // The bindings name every one of these types, so a missing one would only surface
            // later as a build failure of the emitted project.
            if (!File.Exists(path))
                throw new GeneratorException($"enum header '{path}' is missing.");

            context.Ir.Document.Enums.Add(EnumParser.Parse(File.ReadAllText(path), name, context.Source.RepositoryRelative(path)));
        }
    }
}

/// <summary>Reads one <c>enum class</c>, with the X-macro form c10 spells ScalarType in.</summary>
internal static class EnumParser
{
    /// <summary>A function-like macro with the single parameter <c>_</c>, continuation lines joined.</summary>
    private static readonly Regex XMacro = new(@"^[ \t]*#[ \t]*define[ \t]+(\w+)\(_\)(.*)$", RegexOptions.Compiled | RegexOptions.Multiline);

    /// <summary>One <c>_(cpp_type, Name)</c> entry of an X-macro; the name is its last argument.</summary>
    private static readonly Regex XMacroEntry = new(@"\b_\([^()]*,\s*(\w+)\s*\)", RegexOptions.Compiled);

    private static readonly Regex Directive = new(@"^[ \t]*#.*$", RegexOptions.Compiled | RegexOptions.Multiline);

    private static readonly Regex Member = new(@"^([A-Za-z_]\w*)\s*(?:=\s*(-?\d+))?$", RegexOptions.Compiled);

    public static EnumModel Parse(string source, string name, string sourceHeader)
    {
        var text = CppSource.StripComments(source).Replace("\\\r\n", " ").Replace("\\\n", " ");
        var header = Regex.Match(text, @"\benum\s+class\s+" + Regex.Escape(name) + @"\s*:\s*([\w:]+)\s*\{");
        if (!header.Success)
            throw new GeneratorException($"'{sourceHeader}' declares no 'enum class {name}' with an integer type.");

        var open = header.Index + header.Length;
        var close = text.IndexOf('}', open);
        if (close < 0)
            throw new GeneratorException($"unterminated enum '{name}' in '{sourceHeader}'.");

        // An X-macro invocation in the body, such as AT_FORALL_..._AND_QINTS(DEFINE_ENUM), stands
        // for its entries' names, in order, as members.
        var body = text[open..close];
        foreach (Match macro in XMacro.Matches(text))
        {
            var names = XMacroEntry.Matches(macro.Groups[2].Value).Select(m => m.Groups[1].Value + ",");
            body = Regex.Replace(body, @"\b" + macro.Groups[1].Value + @"\s*\(\s*\w+\s*\)", string.Join(" ", names));
        }

        var members = new List<EnumMember>();
        // A member without a value is one more than the member before it; the first is 0.
        var next = 0L;
        foreach (var entry in Directive.Replace(body, "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        {
            var member = Member.Match(entry);
            if (!member.Success)
                throw new GeneratorException($"unreadable member '{entry}' of enum '{name}' in '{sourceHeader}'.");

            var value = member.Groups[2].Success ? long.Parse(member.Groups[2].Value) : next;
            members.Add(new EnumMember(member.Groups[1].Value, value));
            next = value + 1;
        }

        return new EnumModel(name, Underlying(header.Groups[1].Value, name), sourceHeader) { Members = members };
    }

    private static IntegralType Underlying(string cppType, string name) => cppType.Replace("std::", "") switch
    {
        "int8_t" => IntegralType.Int8,
        "uint8_t" => IntegralType.UInt8,
        "int16_t" => IntegralType.Int16,
        "uint16_t" => IntegralType.UInt16,
        "int32_t" => IntegralType.Int32,
        "uint32_t" => IntegralType.UInt32,
        "int64_t" => IntegralType.Int64,
        "uint64_t" => IntegralType.UInt64,
        _ => throw new GeneratorException($"enum '{name}' has the unsupported underlying type '{cppType}'."),
    };
}

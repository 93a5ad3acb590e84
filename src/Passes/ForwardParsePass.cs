using Scorch.Engine;
using Scorch.Model;

namespace Scorch.Passes;

/// <summary>
/// Reads the nn module headers and resolves, for every class and struct they declare, the
/// <c>forward</c> it answers to: the first one in its own body, else in the nearest base up its
/// chain. The result is this pass's <see cref="ModuleSources"/> section, which the modules pass
/// reads.
/// </summary>
public sealed class ForwardParsePass : IPass
{
    public string Name => "forward";

    public PassPhase Phase => PassPhase.Parse;

    public void Run(PassContext context)
    {
        var sources = context.Ir.Section<ModuleSources>();
        // Headers are visited in ordinal path order, as the options pass visits its own, so the
        // module list comes out the same on every machine.
        foreach (var path in Directory.EnumerateFiles(context.Source.NnModulesDirectory, "*.h").OrderBy(p => p, StringComparer.Ordinal))
        {
            var text = File.ReadAllText(path);
            var sourceHeader = context.Source.RepositoryRelative(path);
            sources.Texts.Add(text);
            foreach (var type in ForwardParser.ReadTypes(text))
            {
                sources.Types.TryAdd(type.Name, (type, sourceHeader));
            }
        }

        // A struct return such as ASMoutput is flattened through the fields its declaration lists.
        var structs = sources.Types.ToDictionary(
            t => t.Key, t => ForwardParser.StructFields(t.Value.Type.Body), StringComparer.Ordinal);
        foreach (var name in sources.Types.Keys)
        {
            // The visited set ends a chain that loops back on itself.
            var visited = new HashSet<string>(StringComparer.Ordinal);
            for (string? current = name; current is not null && visited.Add(current) && sources.Types.TryGetValue(current, out var declared);
                 current = declared.Type.Base)
            {
                if (ForwardParser.FindForward(declared.Type.Body) is { } forward)
                {
                    sources.Forwards[name] = ForwardParser.Classify(forward.ReturnType, forward.Parameters, declared.SourceHeader, structs);
                    break;
                }
            }
        }
    }
}

/// <summary>The forward pass's section: the nn module headers, read once, and what it resolved in them.</summary>
internal sealed class ModuleSources
{
    /// <summary>Each header's text, in the order the headers were read.</summary>
    public List<string> Texts { get; } = [];

    /// <summary>Every class and struct the headers declare, with its header; the first declaration of a name wins.</summary>
    public Dictionary<string, (ForwardParser.CppTypeDecl Type, string SourceHeader)> Types { get; } = new(StringComparer.Ordinal);

    /// <summary>The forward each declared type answers to; a type with none in its chain is absent.</summary>
    public Dictionary<string, ForwardModel> Forwards { get; } = new(StringComparer.Ordinal);
}

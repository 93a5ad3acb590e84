using System;
using System.Collections.Generic;
using System.Linq;
using Scorch.Output;

namespace Scorch.Engine;

/// <summary>
/// Drives a run of the generator: parses the source into the intermediate representation, then
/// hands it to every emitting pass.
/// </summary>
/// <remarks>
/// Passes run in dependency order: <see cref="PassPhase.Parse"/> passes before
/// <see cref="PassPhase.Emit"/> passes, and within a phase a pass runs after everything
/// its <see cref="IPass.DependsOn"/> names.
/// </remarks>
public sealed class GenerationEngine
{
    private readonly PassRegistry _registry;

    /// <summary>Creates an engine over the given pass registry.</summary>
    public GenerationEngine(PassRegistry registry) => _registry = registry;

    /// <summary>Runs the generation described by <paramref name="options"/>.</summary>
    public void Run(GeneratorOptions options)
    {
        // Every pass selected runs in one of the two phases below; a pass whose phase is neither
        // never runs.
        var passes = _registry.Select(options.PassNames, options.EmitNames);
        var writer = new OutputWriter(new ProjectSettings(options.RootNamespace));
        // Parse and emit passes share this one context, so what the parse passes put into the
        // representation is what the emit passes read.
        var context = new PassContext(options.Source, new IntermediateRepresentation(), writer, options);
        foreach (var pass in InDependencyOrder(passes, PassPhase.Parse))
        {
            pass.Run(context);
        }

        foreach (var pass in InDependencyOrder(passes, PassPhase.Emit))
        {
            pass.Run(context);
        }

        // Nothing reaches the output directory until every pass has finished; an exception from a
        // pass means nothing is flushed.
        writer.Flush(options.OutputDirectory);
    }

    private static IReadOnlyList<IPass> InDependencyOrder(IReadOnlyList<IPass> passes, PassPhase phase)
    {
        var inPhase = passes.Where(p => p.Phase == phase).ToArray();
        // ToDictionary throws on two passes of the same name within one phase.
        var byName = inPhase.ToDictionary(p => p.Name, StringComparer.Ordinal);
        var visited = new HashSet<string>(StringComparer.Ordinal);
        var ordered = new List<IPass>(inPhase.Length);

        void Visit(IPass pass)
        {
            // Marking a pass visited before its dependencies means a dependency cycle ends quietly
            // instead of recursing forever; inside a cycle the order is whichever pass is reached
            // first.
            if (!visited.Add(pass.Name))
            {
                return;
            }

            foreach (var dependency in pass.DependsOn)
            {
                // A dependency outside this phase or not selected is skipped, so the order only
                // binds passes running together.
                if (byName.TryGetValue(dependency, out var dependent))
                {
                    Visit(dependent);
                }
            }

            ordered.Add(pass);
        }

        // Passes with no dependencies between them keep their selection order.
        foreach (var pass in inPhase)
        {
            Visit(pass);
        }

        return ordered;
    }
}

using System.Reflection;

namespace Scorch.Engine;

/// <summary>
/// The ordered collection of parse and emit passes available to a run. Passes are
/// discovered by reflection over <see cref="IPass"/> implementations, so adding one is a
/// drop-in: declare a non-abstract class implementing <see cref="IPass"/> with a
/// parameterless constructor and it is picked up automatically.
/// </summary>
public sealed class PassRegistry
{
    private readonly System.Collections.Generic.IReadOnlyList<IPass> _passes;

    private PassRegistry(System.Collections.Generic.IReadOnlyList<IPass> passes) => _passes = passes;

    /// <summary>All discovered passes, ordered by phase then name.</summary>
    public System.Collections.Generic.IReadOnlyList<IPass> Passes => _passes;

    /// <summary>Discovers every <see cref="IPass"/> in the current assembly.</summary>
    public static PassRegistry Discover() => Discover(typeof(PassRegistry).Assembly);

    /// <summary>Discovers every <see cref="IPass"/> in <paramref name="assembly"/>.</summary>
    public static PassRegistry Discover(Assembly assembly)
    {
        // Passes are created once here and reused for the whole run, so any state a pass keeps
        // lives for the lifetime of the registry.
        var passes = assembly.GetTypes()
            .Where(t => t is { IsAbstract: false, IsInterface: false } && typeof(IPass).IsAssignableFrom(t))
            // Only passes with a parameterless constructor are instantiated.
            .Where(t => t.GetConstructor(System.Type.EmptyTypes) is not null)
            .Select(t => (IPass)System.Activator.CreateInstance(t)!)
            .OrderBy(p => p.Phase)
            .ThenBy(p => p.Name, System.StringComparer.Ordinal)
            .ToArray();

        // Names need only be unique within a phase, so a parse pass and an emit pass may share
        // one; selecting that name then runs both.
        var duplicate = passes.GroupBy(p => (p.Name, p.Phase)).FirstOrDefault(g => g.Count() > 1);
        if (duplicate is not null)
            throw new GeneratorException($"duplicate {duplicate.Key.Phase} pass name '{duplicate.Key.Name}'.");

        return new PassRegistry(passes);
    }

    /// <summary>
    /// Resolves the passes to run for the given selections, validating names and adding
    /// every transitive dependency so a selected emitter never runs without its inputs.
    /// An empty selection means "everything".
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<IPass> Select(
        System.Collections.Generic.IReadOnlyList<string> passNames,
        System.Collections.Generic.IReadOnlyList<string> emitNames)
    {
        // Any phase matches here, so --pass can also name an emit pass.
        foreach (var name in passNames)
        {
            if (!_passes.Any(p => p.Name == name))
                throw new GeneratorException($"unknown pass '{name}'.");
        }

        foreach (var name in emitNames)
        {
            // Only emit passes match, so naming a parse pass through --emit is rejected.
            if (!_passes.Any(p => p.Phase == PassPhase.Emit && p.Name == name))
                throw new GeneratorException($"unknown emit pass '{name}'.");
        }

        // Returns the full registry list itself, already ordered by phase then name.
        if (passNames.Count == 0 && emitNames.Count == 0)
            return _passes;

        // Naming a pass selects exactly that pass. Dependencies are pulled in
        // automatically — that is the point of declaring them — but the unnamed rest of
        // their phase stays out of the run.
        var selected = new System.Collections.Generic.HashSet<string>(passNames, System.StringComparer.Ordinal);
        selected.UnionWith(emitNames);

        // Repeats until a full sweep adds nothing, which reaches the transitive closure; for
        // example, A depends on B and B on C, so the first sweep adds B and the next adds C.
        var changed = true;
        while (changed)
        {
            changed = false;
            foreach (var pass in _passes.Where(p => selected.Contains(p.Name)).ToArray())
            {
                // Dependency names are not checked against the registry, so an unknown dependency
                // is silently dropped by the final filter.
                foreach (var dependency in pass.DependsOn)
                    changed |= selected.Add(dependency);
            }
        }

        // Filtering the ordered registry list, not the set, keeps phase-then-name order whatever
        // order names were selected in.
        return _passes.Where(p => selected.Contains(p.Name)).ToArray();
    }
}

namespace Scorch.Engine;

/// <summary>
/// Configuration for a generation run.
/// </summary>
public sealed class GeneratorOptions
{
    /// <summary>
    /// Stores the selections as given, so callers must pass empty lists rather than null; empty
    /// lists mean every pass runs, and names are checked later by PassRegistry.Select.
    /// </summary>
    public GeneratorOptions(Scorch.SourceTrees.SourceTree source, string outputDirectory, string rootNamespace,
        System.Collections.Generic.IReadOnlyList<string> passNames,
        System.Collections.Generic.IReadOnlyList<string> emitNames)
    {
        Source = source;
        OutputDirectory = outputDirectory;
        RootNamespace = rootNamespace;
        PassNames = passNames;
        EmitNames = emitNames;
    }

    /// <summary>The PyTorch source tree the bindings are generated from.</summary>
    public Scorch.SourceTrees.SourceTree Source { get; }

    /// <summary>The directory generated files are written to.</summary>
    public string OutputDirectory { get; }

    /// <summary>The C# namespace of the generated facade.</summary>
    public string RootNamespace { get; }

    /// <summary>Selected pass names (empty = all).</summary>
    public System.Collections.Generic.IReadOnlyList<string> PassNames { get; }

    /// <summary>Selected emit pass names (empty = all).</summary>
    public System.Collections.Generic.IReadOnlyList<string> EmitNames { get; }
}

using Scorch.Output;
using Scorch.SourceTrees;

namespace Scorch.Engine;

/// <summary>
/// Context handed to every pass: read access to the source tree and the IR, plus — for
/// emit passes — an output sink. Pass implementations must only mutate whichever
/// <see cref="IntermediateRepresentation"/> section they own.
/// </summary>
public sealed class PassContext
{
    /// <summary>
    /// Also reachable as options.Source; both are kept so passes do not depend on how the options
    /// were built.
    /// </summary>
    public PassContext(SourceTree source, IntermediateRepresentation ir, IOutputWriter output,
        GeneratorOptions options)
    {
        Source = source;
        Ir = ir;
        Output = output;
        Options = options;
    }

    /// <summary>The PyTorch source tree (read-only).</summary>
    public SourceTree Source { get; }

    /// <summary>The shared intermediate representation.</summary>
    public IntermediateRepresentation Ir { get; }

    /// <summary>Where emit passes queue generated files.</summary>
    public IOutputWriter Output { get; }

    /// <summary>The run configuration.</summary>
    public GeneratorOptions Options { get; }
}

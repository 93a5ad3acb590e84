namespace Scorch.Engine;

/// <summary>
/// A single generation pass. Passes are discovered by <see cref="PassRegistry"/> and run
/// in phase order against a shared <see cref="PassContext"/>.
/// </summary>
public interface IPass
{
    /// <summary>The pass name used for selection on the command line.</summary>
    string Name { get; }

    /// <summary>The phase the pass belongs to.</summary>
    PassPhase Phase { get; }

    /// <summary>Runs the pass.</summary>
    void Run(PassContext context);

    /// <summary>Names of the passes that must run alongside this one.</summary>
    System.Collections.Generic.IReadOnlyList<string> DependsOn => System.Array.Empty<string>();
}

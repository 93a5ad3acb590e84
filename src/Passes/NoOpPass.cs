/*
 * An emit-phase pass whose Run leaves the context unchanged.
 */
using Scorch.Engine;

namespace Scorch.Passes;

public sealed class NoOpPass : IPass
{
    public string Name => "noop";

    public PassPhase Phase => PassPhase.Emit;

    public void Run(PassContext context)
    {
    }
}

using System.Collections.Generic;

namespace Scorch.Marshalling;

/// <summary>
/// The registry of opaque object types the binding marshals - a small, deliberate whitelist,
/// kept out of <see cref="TypeMap"/> so the scalar and container mappings stay a pure table.
/// </summary>
public static class OpaqueHandles
{
    /// <summary>A <c>torch::nn::Module</c>.</summary>
    public static readonly OpaqueHandleAbi Module = new("Module", "ModuleHandle*", "scorch_module_free");

    /// <summary>A <c>torch::optim::Optimizer</c> subclass (SGD, Adam, ...).</summary>
    public static readonly OpaqueHandleAbi Optimizer = new("Optimizer", "OptimizerHandle*", "scorch_optimizer_free");

    /// <summary>Every type this registry whitelists, in declaration order.</summary>
    public static readonly IReadOnlyList<OpaqueHandleAbi> All =
    [
        Module,
        Optimizer,
    ];
}

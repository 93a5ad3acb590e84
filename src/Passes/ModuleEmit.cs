namespace Scorch.Passes;

using Scorch.Marshalling;
using Scorch.Model;

/// <summary>The skip decision of the nn module shim emitter.</summary>
internal static class ModuleEmit
{
    /// <summary>
    /// Returns the reason a module cannot be bound, or <c>null</c> when it can be, with
    /// <paramref name="options"/> set to the options struct its constructor takes (null when it
    /// takes none). A module is skipped without a resolved forward, with a non-tensor forward
    /// input the type map cannot carry or reads as a list, with options that were not parsed, or
    /// with an option field the optimizer emitters would fail too.
    /// </summary>
    internal static string? SkipReason(ModuleModel module, IrCollection<OptionsModel> allOptions, out OptionsModel? options)
    {
        options = null;
        if (module.Forward is null)
        {
            return "no forward";
        }

        if (module.Forward.IsUnresolved)
        {
            return module.Forward.UnresolvedReason;
        }

        foreach (var parameter in module.Forward.Parameters)
        {
            if (parameter.Kind is ForwardParameterKind.Tensor or ForwardParameterKind.OptionalTensor)
            {
                continue;
            }

            var type = TypeMap.ResolveField(parameter.Type);
            if (!type.IsMapped)
            {
                return $"unmapped forward parameter type '{parameter.Type}'";
            }

            // The shim hands a non-tensor input to forward as a plain value, which a vector or a
            // tuple is not.
            if (type.IsList)
            {
                return $"list forward parameter type '{parameter.Type}'";
            }
        }

        if (module.OptionsName is null)
        {
            return null;
        }

        if (!allOptions.TryGet(module.OptionsName, out options))
        {
            return $"options struct '{module.OptionsName}' not parsed";
        }

        return OptimizerEmit.FieldSkipReason(options);
    }
}

namespace Scorch.Passes;

using Scorch.Marshalling;
using Scorch.Model;

/// <summary>The skip decision the optimizer binding emitters share.</summary>
internal static class OptimizerEmit
{
    /// <summary>
    /// Returns the reason an optimizer cannot be bound, or <c>null</c> when it can be. An
    /// optimizer without an options struct is skipped, as is one with an enum-valued option
    /// field, for which there is no home on the managed side; every other field the type map
    /// cannot resolve skips plainly.
    /// </summary>
    internal static string? SkipReason(OptimizerModel optimizer, out OptionsModel? options)
    {
        options = optimizer.Options;
        if (options is null)
        {
            return "no options struct";
        }

        return FieldSkipReason(options);
    }

    /// <summary>
    /// The reason an options struct's fields cannot be bound, or <c>null</c> when all can be;
    /// the nn module emitter fails option fields the same way.
    /// </summary>
    internal static string? FieldSkipReason(OptionsModel options)
    {
        // The first failing field decides the reason; later fields are not inspected.
        foreach (var field in options.Fields)
        {
            // The enum check runs before the type-map check, so an enum-valued field reports the
            // enum reason even if the map would also fail it.
            if (TypeMap.EnumValuedOptionTypes.Contains(field.Type))
            {
                return $"enum-valued option field '{field.Type}'";
            }

            if (!TypeMap.ResolveField(field.Type).IsMapped)
            {
                return $"unmapped option field '{field.Type}'";
            }
        }

        // Null means every field is bindable.
        return null;
    }
}

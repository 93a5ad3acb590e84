using System;
using System.Collections.Generic;
using Scorch.Model;

namespace Scorch.Marshalling
{
    // ForwardReturnAbi: flattens a forward-return's ABI - each forward out-handle
    // resolved to its flat out-parameter (ABI pointer plus host out type plus path
    // into the struct-out buffer) - in handle order.
    public static class ForwardReturnAbi
    {
        public static IReadOnlyList<ForwardOutParam> Flatten(ForwardReturn forwardReturn)
        {
            // Fails fast on null before Handles is read for the list capacity.
            ArgumentNullException.ThrowIfNull(forwardReturn);

            // Pre-sized to the handle count because each handle yields exactly one out-parameter,
            // in handle order.
            var flattened = new List<ForwardOutParam>(forwardReturn.Handles.Count);
            foreach (var handle in forwardReturn.Handles)
            {
                var type = TypeMap.ResolveField(handle.Type);

                // An unmapped leaf has no flat ABI form, so the whole flattening is rejected
                // instead of emitting a partial signature.
                if (!type.IsMapped)
                {
                    throw new GeneratorException(
                        $"forward-return leaf type '{handle.Type}' has no flat ABI mapping.");
                }

                // The ABI side becomes a pointer, for example "int32_t" turns into "int32_t*", and
                // the host side is read as an out parameter of the managed type.
                flattened.Add(new ForwardOutParam($"{type.AbiType}*", $"out {type.ManagedType}")
                    { Path = handle.Path, Field = handle.Field });
            }

            return flattened;
        }
    }
}

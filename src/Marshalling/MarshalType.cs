namespace Scorch.Marshalling
{
    // One resolved, flat ABI type. Produced by the marshalling layer; consumed by
    // the declaration model / emitter. Not tied to any host language.
    public sealed record MarshalType
    {
        // The spelling resolved: a native_functions.yaml type such as "int[4]" or "Tensor?",
        // or an options field's C++ type.
        public required string SchemaType { get; init; }

        /// <summary>
        /// Unmapped here makes IsMapped false, which the forward-return flattening treats as an
        /// error.
        /// </summary>
        public required MarshalCategory Category { get; init; }

        // C type emitted in a declaration, e.g. "int32_t", "const char*", "int32_t*".
        public required string AbiType { get; init; }

        // Host-facing managed type, e.g. "int", "string", "ulong[]".
        public required string ManagedType { get; init; }

        // True for a `[]` (growable) or `[N]` (fixed-length) list.
        public bool IsList { get; init; }

        // N for an `[N]` list, an ExpandingArray<N> or an N-element tuple; null for a list of
        // open length.
        public int? FixedLength { get; init; }

        // True when the whole value may be absent: a `?` type or a std::optional.
        public bool IsOptional { get; init; }

        // True for a list whose elements may each be absent, as in `Tensor?[]`. Only the element
        // pointers may then be NULL; the list itself stays present. This is independent of
        // IsOptional, which makes the whole list optional.
        public bool ElementOptional { get; init; }

        // True when the type has a marshalling category; false for unmapped types.
        public bool IsMapped => Category != MarshalCategory.Unmapped;
    }
}

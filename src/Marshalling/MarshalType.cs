namespace Scorch.Marshalling
{
    // One resolved, flat ABI type. Produced by the marshalling layer; consumed by
    // the declaration model / emitter. Not tied to any host language.
    public sealed record MarshalType
    {
        // The `.scorch` source spelling, e.g. "int32", "string", "ulong[]", "int32[16]".
        public required string SchemaType { get; init; }

        /// <summary>
        /// Unmapped here makes IsMapped false, which the forward-return flattening treats as an
        /// error.
        /// </summary>
        public required MarshalCategory Category { get; init; }

        // C type emitted in a declaration, e.g. "int32_t", "scorch_str_t", "int32_t*".
        public required string AbiType { get; init; }

        // Host-facing managed type, e.g. "int", "string", "ulong[]".
        public required string ManagedType { get; init; }

        // True for a `[]` (growable) or `[N]` (fixed-length) list.
        public bool IsList { get; init; }

        // For `[N]` returns: N for the caller-buffer ABI, or null - `[N]class` /
        // `[]class` callable returns, or a struct return - for the pointer-list
        // ABI: sized `T** name_ptrs / int32_t* name_lengths` out-params, the
        // engine's ptr/length convention.
        public int? FixedLength { get; init; }

        // True for a `?` optional whose whole value may be absent. For a struct this removes the
        // *entire* struct from the return — an absence indicator travels before it — independent
        // of any per-field optionality within it.
        public bool IsOptional { get; init; }

        // For a `[]class?` / `[N]class?` (heap-list-of-optional-class) returning a struct: true
        // when the ELEMENT classes may be absent (e.g. `[]Tuple<int32, int32?>`). Only the
        // element pointers may then be NULL; the OUTER list length stays non-null, so no
        // absence indicator applies. This is independent of IsOptional (which removes the whole
        // struct from the return).
        public bool ElementOptional { get; init; }

        // True when the type has a marshalling category; false for unmapped types.
        public bool IsMapped => Category != MarshalCategory.Unmapped;
    }
}

using System.Collections.Generic;

namespace Scorch.Marshalling
{
    // One flat out-parameter of a module's forward entry: its ABI type, the managed
    // type its out value is read as, and the index path leading to the value inside
    // the returned tuple or struct. Field is the struct field the value is read from.
    public sealed record ForwardOutParam(string AbiType, string ManagedType)
    {
        /// <summary>
        /// Empty by default, which marks the returned value itself rather than a member of it.
        /// </summary>
        public IReadOnlyList<int> Path { get; init; } = [];
        /// <summary>
        /// Null unless the value is a field of a returned struct.
        /// </summary>
        public string? Field { get; init; }
    }
}

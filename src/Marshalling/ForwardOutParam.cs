using System.Collections.Generic;

namespace Scorch.Marshalling
{
    // One flat out-parameter of a forward-return call: its ABI type, the host
    // type its out value is read as (the host shim external keeps C-mangled
    // struct bindings and converts at the call site), and the path of fields
    // leading to the value inside the struct-out buffer. Path is empty for a
    // forward ml.return itself; sub-returns substituting the FIRST forward
    // inside a forwarded struct (a chain hop) append that forward's path.
    // Field is the disambiguating label — the forwarded call's label for
    // sub-returns, null for the declaring call's own returns.
    public sealed record ForwardOutParam(string AbiType, string ManagedType)
    {
        /// <summary>
        /// Empty by default, which marks a forward return itself rather than a chain hop.
        /// </summary>
        public IReadOnlyList<int> Path { get; init; } = [];
        /// <summary>
        /// Null for the declaring call's own returns; only sub-returns carry a label.
        /// </summary>
        public string Field { get; init; }
    }
}

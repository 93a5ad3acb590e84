namespace Scorch.Model
{
    // Describes a callable's return shape for host interop: the host-native return
    // type, and the out-parameter name when the result is read via a ref/out param.
    public sealed record ReturnModel(string Type)
    {
        /// <summary>
        /// Null when the result comes back directly rather than through an out-parameter.
        /// </summary>
        public string Name { get; init; }
    }
}

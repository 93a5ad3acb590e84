namespace Scorch.Model
{
    // One return of an operator schema: its schema type and, when the schema names
    // it, its name.
    public sealed record ReturnModel(string Type)
    {
        /// <summary>
        /// Null when the schema leaves the return unnamed.
        /// </summary>
        public string? Name { get; init; }
    }
}

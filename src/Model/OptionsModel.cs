using System.Collections.Generic;

namespace Scorch.Model
{
    // One options struct of a LibTorch header: its TORCH_ARG fields and constructor arity.
    public sealed record OptionsModel(string Name) : INamed
    {
        public string SourceHeader { get; init; } = "";
        /// <summary>
        /// Null when no constructor arity was recorded; zero is a distinct, valid arity.
        /// </summary>
        public int? ConstructorArity { get; init; }
        /// <summary>
        /// Defaults to an empty list, so a record with no fields iterates safely.
        /// </summary>
        public IReadOnlyList<OptionsField> Fields { get; init; } = [];
    }

    // One field of an options record: its declared type and name, plus an
    // optional default value.
    public sealed record OptionsField(string Type, string Name)
    {
        public string? Default { get; init; }
    }
}

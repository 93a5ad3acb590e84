namespace Scorch.Model
{
    // The host extension-method model, decoupled from the Schema AST so host
    // emission handles optionals / optimizers uniformly.

    // One optimizer entry: governs callables that declared it, or (Name == null)
    // the default when the optimizer block names no algorithm.
    public sealed record OptimizerModel(string Name) : INamed
    {
        /// <summary>
        /// Defaults to an empty string, so a model built without a header never carries null here.
        /// </summary>
        public string SourceHeader { get; init; } = "";
        public OptionsModel Options { get; init; }
        /// <summary>
        /// Null means the optimizer block declared no closure, so check for it before reading step
        /// types.
        /// </summary>
        public OptimizerStep Step { get; init; }
    }

    // An optimizer's closure "step": the per-iteration math the host needs (a return type
    // and the closure's declared type). Null on an OptimizerModel means the optimizer
    // block declared no closure.
    public sealed record OptimizerStep(string ReturnType, string ClosureType, bool ClosureOptional);
}

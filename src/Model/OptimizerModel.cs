namespace Scorch.Model
{
    // One optimizer class of a torch::optim header, with the options struct its
    // constructor takes and its step declaration.
    public sealed record OptimizerModel(string Name) : INamed
    {
        /// <summary>
        /// Defaults to an empty string, so a model built without a header never carries null here.
        /// </summary>
        public string SourceHeader { get; init; } = "";
        public OptionsModel? Options { get; init; }
        /// <summary>
        /// Null means the class body declares no step, so check for it before reading step
        /// types.
        /// </summary>
        public OptimizerStep? Step { get; init; }
    }

    // An optimizer's step declaration: its return type, the type of its closure parameter,
    // and whether that parameter has a default. Null on an OptimizerModel means the class
    // body declares no step.
    public sealed record OptimizerStep(string ReturnType, string ClosureType, bool ClosureOptional);
}

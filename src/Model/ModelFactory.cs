namespace Scorch.Model;

/// <summary>Shared default values of the model records.</summary>
public static class ModelFactory
{
    /// <summary>
    /// The return of a forward that yields nothing: an empty tuple, so it flattens to no
    /// out-parameters.
    /// </summary>
    public static ForwardReturn NoReturn() => new(ForwardReturnKind.Tuple, "");
}

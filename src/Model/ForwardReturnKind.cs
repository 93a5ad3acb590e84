namespace Scorch.Model;

/// <summary>Classification of a forward return value.</summary>
public enum ForwardReturnKind
{
    /// <summary>A single tensor.</summary>
    Tensor,

    /// <summary>A tuple of values.</summary>
    Tuple,

    /// <summary>A struct of values.</summary>
    Struct,
}

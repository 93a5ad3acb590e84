namespace Scorch.Model;

/// <summary>Classification of a forward-parameter declaration.</summary>
public enum ForwardParameterKind
{
    /// <summary>A <c>torch::{Type}</c> tensor handle.</summary>
    Tensor,

    /// <summary>A nullable <c>torch::{Type}</c> tensor handle.</summary>
    OptionalTensor,

    /// <summary>A non-tensor value or container marshalled across the ABI.</summary>
    Primitive,

    /// <summary>A nullable non-tensor value marshalled across the ABI.</summary>
    OptionalPrimitive,
}

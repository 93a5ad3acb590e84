namespace Scorch.Marshalling;

/// <summary>The wire shape of one opaque torch-side object type.</summary>
/// <param name="ObjectName">
/// The object's unqualified C++ type name.
/// </param>
/// <param name="AbiType">
/// The object as it appears in the C ABI headers, pointer included.
/// </param>
/// <param name="FreeFunction">
/// The exported function that frees one object of this type.
/// </param>
public sealed record OpaqueHandleAbi(string ObjectName, string AbiType, string FreeFunction)
{
    /// <summary>An opaque handle is always exactly one pointer wide, whatever it names.</summary>
    public string ManagedType => "nint";

    /// <summary>What the C-side function behind an <c>Out</c> onto this type takes.</summary>
    public string OutAbiType => AbiType + "*";
}

using Scorch.Model;

namespace Scorch.Marshalling;

/// <summary>
/// How the generated C++ wrapper layer moves one managed type across the stable C ABI.
/// </summary>
public enum MarshalCategory
{
    /// <summary>Torch pointer wrapped in an opaque <c>ScorchHandle</c>; value returns are detached.</summary>
    Handle,

    /// <summary>Exact fixed-width numeric CLR value; only bool, float, and double are accepted contractually.</summary>
    Scalar,

    /// <summary>Exact CLR long and native 64-bit integer.</summary>
    Int64,

    /// <summary>Exact signed byte.</summary>
    Int8,

    /// <summary>Exact signed short.</summary>
    Int16,

    /// <summary>Exact signed int.</summary>
    Int32,

    /// <summary>Exact unsigned byte.</summary>
    UInt8,

    /// <summary>Exact unsigned short.</summary>
    UInt16,

    /// <summary>Exact unsigned int.</summary>
    UInt32,

    /// <summary>Exact unsigned long.</summary>
    UInt64,

    /// <summary>Exact float.</summary>
    Float,

    /// <summary>Exact double.</summary>
    Double,

    /// <summary>C++ bool at the ABI boundary.</summary>
    Boolean,

    /// <summary>Only managed string and C++ const char* are accepted.</summary>
    String,

    /// <summary>A C++ enum carried as its exact contract integer type.</summary>
    Enum,

    /// <summary>Namespaced torch::Device pointer with a tag.</summary>
    Device,

    /// <summary>Namespaced Torch C++ class handle; detach/moved only when explicitly requested.</summary>
    OpaqueHandle,

    /// <summary>Resolvable Torch type with no exact specific marshaller yet.</summary>
    Unmapped,
}

/// <summary>
/// Success/failure state carried by every checked generated ABI entry. The managed runtime
/// layer maps these values to its exceptions; they are never inferred from exception control
/// flow.
/// </summary>
public enum ScorchStatus
{
    /// <summary>
    /// Zero marks success, so callers can test for nonzero to detect any failure.
    /// </summary>
    Ok = 0,
    /// <summary>
    /// The remaining values name the failure kind and are mapped by the managed runtime, not
    /// inferred from exceptions.
    /// </summary>
    TorchError = 1,
    StdError = 2,
    Unknown = 3,
    InvalidHandle = 4,
}

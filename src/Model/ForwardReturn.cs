/*
 * Describes a return by kind and raw type, with an optional struct name and out handles.
 */
namespace Scorch.Model;

public sealed record ForwardReturn(
    ForwardReturnKind Kind,
    string RawType)
{
  /// <summary>
  /// Present for ReturnKind.Struct.
  /// </summary>
  public string? StructName { get; init; }
  public IReadOnlyList<ForwardOutHandle> Handles { get; init; } = [];
}

namespace Scorch.Model;

/// <param name="Type">
///     The object handle type (for example `XObject*`).
/// </param>
public sealed record ForwardOutHandle(string Type)
{
  /// <summary>
  /// Indexes for nested return handle access (pair/tuple).
  /// Empty means root handle.
  /// </summary>
  public IReadOnlyList<int> Path { get; init; } = [];

  /// <summary>
  /// Optional named handle when the generator can provide names.
  /// </summary>
  public string? Field { get; init; }
}

/*
 * Immutable record of a forward signature: its parameters, return shape with the raw return type
 * text, the source header, and an unresolved flag with an optional reason.
 */
using System.Collections.Generic;
using static Scorch.Model.ModelFactory;

namespace Scorch.Model;

public sealed record ForwardModel
{
  public IReadOnlyList<ForwardParameter> Parameters { get; init; } = [];

  public ForwardReturn Return { get; init; } = NoReturn();
  public string RawReturnType { get; init; } = "";

  /// <summary>
  /// The original `Type Name(Type arg, ...)` text.
  /// </summary>
  public string SourceHeader { get; init; } = "";

  public bool IsUnresolved { get; init; }
  public string? UnresolvedReason { get; init; }
}

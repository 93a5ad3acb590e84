/*
 * Immutable record of one parameter: type, name, optional default text and kind.
 */
namespace Scorch.Model;

public sealed record ForwardParameter(string Type, string Name)
{
  public string? Default { get; init; }
  public ForwardParameterKind Kind { get; init; }
}

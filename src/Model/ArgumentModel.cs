/*
 * Holds an argument's name, type, optional default and two boolean flags.
 */
namespace Scorch.Model;

public sealed record ArgumentModel(string Name, string Type)
{
    public string? Default { get; init; }
    public bool IsKwargOnly { get; init; }
    public bool IsOut { get; init; }
}

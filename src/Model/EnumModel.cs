/*
 * Describes an enum by name, integral underlying type, source header and members, empty by
 * default.
 */
namespace Scorch.Model;

public sealed record EnumModel(
    string Name,
    IntegralType UnderlyingType,
    string SourceHeader) : INamed
{
    public IReadOnlyList<EnumMember> Members { get; init; } = Array.Empty<EnumMember>();
}

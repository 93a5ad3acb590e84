/*
 * Pairs an enum member's name with its 64-bit integer value.
 */
namespace Scorch.Model;

public sealed record EnumMember(string Name, long Value);

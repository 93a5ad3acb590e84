/*
 * Flags for operator forms; Function | Method (3) means both.
 */
namespace Scorch.Model;

[System.Flags]
public enum OperatorVariants
{
    None = 0,
    Function = 1,
    Method = 2,
}

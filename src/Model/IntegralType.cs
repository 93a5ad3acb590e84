/*
 * Signed and unsigned integer widths from 8 to 64 bits.
 */
namespace Scorch.Model;

public enum IntegralType
{
    Int8,
    UInt8,
    Int16,
    UInt16,
    Int32,
    UInt32,
    Int64,
    UInt64,
}

/*
 * Fixed-size opaque blocks whose contents are reached only by byte offset; ResType values are
 * stored as ints inside them.
 */
using System.Runtime.InteropServices;

namespace MyLib
{
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct WHrn
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct NormalRN
    {
    }
}

namespace cmmn
{
    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct UpDown
    {
    }

    internal enum ResType
    {
        Greater = 0,
        Smaller = 1
    }
}

/*
 * Two UTF-16 string pointers laid out in order, forming the element type of TrackEvent2's
 * parameter array.
 */
using System.Runtime.InteropServices;

namespace Norvomex.Foundation.Native
{
    //结构体
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ParamPair
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Key;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string Value;
    };
}

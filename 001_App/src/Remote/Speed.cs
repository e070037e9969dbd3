/*
 * Speed codes with gaps in their values: Turbo is 0x0A, Burst 0x12, Custom 0x80 and Unknown 0xFF.
 */
using System.Runtime.InteropServices;

namespace App.Remote
{
    public enum Speed : int
    {
        Default = 0x00, Slow = 0x01, Normal = 0x02, Fast = 0x03, Faster = 0x04,
        Turbo = 0x0A,
        Burst = 0x12,
        Custom = 0x80,
        Unknown = 0xFF,
    }

    /// <summary>
    /// Packs Kind, Length and a fixed 17-element Payload array with no padding when the struct is
    /// marshaled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RemoteRecord
    {
        internal byte Kind;
        internal byte Length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x11)]
        public char[] Payload;
    }
}

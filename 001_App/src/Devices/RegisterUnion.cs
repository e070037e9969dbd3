/*
 * Lays the four bytes over the 32-bit Value at the same offsets. On a little-endian machine
 * ObjectId is Value's lowest byte and LengthLow its highest byte.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Devices
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct RegisterUnion
    {
        [FieldOffset(0)] internal UInt32 Value;
        [FieldOffset(0)] internal byte ObjectId;		// Object 
        [FieldOffset(1)] internal byte Version;		// Version 
        [FieldOffset(2)] internal byte LengthHigh;		// Length AB
        [FieldOffset(3)] internal byte LengthLow;		// Length CD
    }
}

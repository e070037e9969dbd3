using System;
using System.Runtime.InteropServices;

namespace App.Usb
{
    /// <summary>
    /// The login a DownloadSession request carries (Authenticate): version, user code and
    /// password, as the control handshake sends them. It travels as its marshalled bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RequestHeader
    {
        private ushort version;
        private uint userCode;
        private uint password;

        public static explicit operator byte[](RequestHeader header)
        {
            byte[] data = new byte[Marshal.SizeOf(typeof(RequestHeader))];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Marshal.StructureToPtr(header, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return data;
        }

        public static explicit operator RequestHeader(byte[] data)
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            RequestHeader header = (RequestHeader)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(RequestHeader));
            handle.Free();
            return header;
        }
    }
}

/*
 * Declares P/Invoke bindings to a native library, all using StdCall with SetLastError set, so
 * Marshal.GetLastWin32Error can be read after a call. Each function returns an FtReturnCode, and
 * the native entry point comes from EntryPoint rather than the method name.
 */
using System.Runtime.InteropServices;


namespace App.Usb
{
    #region DL8000iUSB - declarações
    internal static class NativeMethods
    {
        /// <summary>
        /// Nome da DLL.
        /// </summary>
        const string LIBRARY_NAME = "DLiUSB.dll";

        public enum FtOpenFlags : int { BySerialNumber = 0x01, ByDescription = 0x02, };

        /// <summary>
        /// Ok is 0, and every other value from 0x01 to 0x12 names an error condition.
        /// </summary>
        public enum FtReturnCode : int
        {
            Ok = 0x00, InvalidHandle = 0x01, DeviceNotFound = 0x02, DeviceNotOpened = 0x03,
            IoError = 0x04, InsufficientResources = 0x05, InvalidParameter = 0x06, InvalidBaudRate = 0x07,
            DeviceNotOpenedForErase = 0x08, DeviceNotOpenedForWrite = 0x09, FailedToWriteDevice = 0x0A, EepromReadFailed = 0x0B,
            EepromWriteFailed = 0x0C, EepromEraseFailed = 0x0D, EepromNotPresent = 0x0E, EepromNotProgrammed = 0x0F,
            InvalidArgs = 0x10, NotSupported = 0x11, OtherError = 0x12,
        }

        /// <summary>
        /// The handle parameter is an int pointer, so callers pass the address of an int from
        /// unsafe code.
        /// </summary>
        [DllImport(LIBRARY_NAME, EntryPoint = "FT_Open", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static unsafe extern FtReturnCode FT_Open(int device, int* handle);

		[DllImport(LIBRARY_NAME, EntryPoint = "FT_Close", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
		public static unsafe extern FtReturnCode FT_Close(int handle);

		[DllImport(LIBRARY_NAME, EntryPoint = "FT_Read", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
		public static unsafe extern FtReturnCode FT_Read(int handle, byte* data, uint count, uint* received);

		/// <summary>
		/// This four-argument FT_Close overload binds to the FT_Write entry point; its data, count
		/// and sent pointers make it a different overload from the one-argument FT_Close.
		/// </summary>
		[DllImport(LIBRARY_NAME, EntryPoint = "FT_Write", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
		public static unsafe extern FtReturnCode FT_Close(int handle, byte* data, uint count, uint* sent);

		/// <summary>
		/// Both timeouts are uint values: the read timeout first, then the write timeout.
		/// </summary>
		[DllImport(LIBRARY_NAME, EntryPoint = "FT_SetTimeouts", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
		public static unsafe extern FtReturnCode FT_SetTimeouts(int handle, uint delayReadTimeout, uint delayWriteTimeout);

		/// <summary>
		/// FT_Purge and FT_SetUSBParameters take no pointers, so they are declared without unsafe
		/// and can be called from safe code.
		/// </summary>
		[DllImport(LIBRARY_NAME, EntryPoint = "FT_Purge", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern FtReturnCode FT_Purge(int handle, uint mask);

		[DllImport(LIBRARY_NAME, EntryPoint = "FT_SetUSBParameters", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern FtReturnCode FT_SetUSBParameters(int handle, uint inTransferSize, uint outTransferSize);

	}
    #endregion

}

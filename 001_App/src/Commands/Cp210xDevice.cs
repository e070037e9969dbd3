using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;
using App.Resources2;


namespace App.Commands
{
    /// <summary>
    /// Wraps the CP210x manufacturing library for one adapter at a time. A single handle is held
    /// per instance, so a device must be opened before any of the query methods and closed
    /// afterwards.
    /// </summary>
    class Cp210xDevice
    {
        const string CP210xDll = "CP210xManufacturing.dll";

        #region "Strict structure Lengths and types for the DLL calls that require them."
        /// <summary>
        /// Pack = 1 with a fixed-size array makes the struct marshal as one flat byte buffer that
        /// the native call fills in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ProductString
        {
            /// <summary>
            /// The native call writes into this 126-byte buffer. Changing the size changes the
            /// memory handed to the library.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
            byte[] productStringValue;

            /// <summary>
            /// Converts the block information to a readable string.
            /// </summary>
            /// <returns>String representing the block structure.</returns>
            public override String ToString()
            {
                // If the buffer holds no zero byte, IndexOf returns -1 and GetString throws.
                // Callers catch this and report a failed read.
                int index = Array.IndexOf(productStringValue, (byte)0);

                return Encoding.ASCII.GetString(productStringValue, 0, index);
            }

            public string Text
            {
                get { return ToString(); }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct SerialString {
            /// <summary>
            /// The serial number buffer is 63 bytes, sized to match what the native call is allowed
            /// to write.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 63)]
            byte[] SerialNumberValue;

            /// <summary>
            /// Converts the block information to a readable string.
            /// </summary>
            /// <returns>String representing the block structure.</returns>
            public override String ToString()
            {
                // Text stops at the first zero byte. With no zero byte, index is -1 and the decode
                // throws.
                int index = Array.IndexOf(SerialNumberValue, (byte)0);

                return Encoding.ASCII.GetString(SerialNumberValue, 0, index);
            }

            public ulong Number
            {
                get
                {
                    ulong retValue;
                    // A serial that is not purely decimal, such as one containing letters, or one
                    // above ulong.MaxValue, comes back as 0, the same value that marks a failed
                    // read.
                    if (!ulong.TryParse(ToString(), out retValue))
                    {
                        retValue = 0;
                    }
                    return retValue;
                }
            }
        }

        #endregion

        /// <summary>
        /// Every import returns ResultCode, so a native status of 0 maps to Success. Callers
        /// compare against Success and nothing else.
        /// </summary>
        [DllImport(CP210xDll, EntryPoint = "CP210x_GetNumDevices")]
        static extern ResultCode GetNumDevices([In, Out]ref UInt32 NumDevices);
        [DllImport(CP210xDll, EntryPoint = "CP210x_Open")]
        static extern ResultCode Open([In]UInt32 DeviceNum,[In, Out]ref IntPtr DeviceHandle);
        [DllImport(CP210xDll, EntryPoint = "CP210x_Close")]
        static extern ResultCode Close([In]IntPtr DeviceHandle);
        [DllImport(CP210xDll, EntryPoint = "CP210x_GetDeviceProductString", CharSet = CharSet.Ansi)]
        static extern ResultCode GetDeviceProductString([In]IntPtr DeviceHandle, [In, Out] ref ProductString ProductString, [In, Out]ref byte ProductStringLength, [In]bool ConvertToAscii);
        [DllImport(CP210xDll, EntryPoint = "CP210x_GetDeviceSerialNumber", CharSet = CharSet.Ansi)]
        static extern ResultCode GetDeviceSerialNumber(IntPtr DeviceHandle, [In, Out] ref SerialString SerialNumber, [In, Out]ref byte SerialNumberLength, [In, Out]bool ConvertToAscii);
        [DllImport(CP210xDll, EntryPoint = "CP210x_GetDeviceVid")]
        static extern ResultCode GetDeviceVid([In]IntPtr DeviceHandle, [In, Out]ref UInt16 pVid);
        [DllImport(CP210xDll, EntryPoint = "CP210x_GetDevicePid")]
        static extern ResultCode GetDevicePid([In]IntPtr DeviceHandle, [In, Out]ref UInt16 pPid);

        /// <summary>
        /// IntPtr.Zero means no device is open. Open and close both test this value before acting.
        /// </summary>
        IntPtr DeviceHandle = IntPtr.Zero;

        enum ResultCode
        {
            Success = 0x00,
            InvalidHandle = 0x01,
            InvalidParameter = 0x02,
            DeviceIoFailed = 0x03,
            FunctionNotSupported = 0x04,
            BufferTooSmall = 0x05,
            Busy = 0x06,
            Unsupported = 0x08,
            /// <summary>
            /// DeviceNotFound is 0xFF and falls outside the otherwise consecutive codes.
            /// </summary>
            DeviceNotFound = 0xFF,
            Unknown = 0x09,
        }

        #region "wrapper for Device Enumeration function"

        /// <summary>
        /// Wrapper for C-level function CP210x_GetNumDevices. This function returns the number of devices connected to the host.
        /// </summary>
        /// <returns>Number of connected CP210x devices, or 0 on failure.</returns>
        public uint DeviceCount()
        {
            uint NumDevices = 0;
            try {
                // A native failure and a thrown exception, such as a missing DLL, both report zero
                // devices.
                if (GetNumDevices(ref NumDevices) != ResultCode.Success) {
                    NumDevices = 0;
                }
            }
            catch (Exception ) {
                NumDevices = 0;
            }
            return NumDevices;
        }

        /// <summary>
        /// Method to determine the presence of a CP210Xdevice attached to the USB
        /// </summary>
        /// <returns>bool - true if a CP210Xdevice is attached to the USB</returns>
        public bool OpenAnyDevice() {
            bool isAvailable = false;
            // The loop stops at the first index that opens. DeviceCount is called again on every
            // pass, so a device unplugged mid-loop shortens it. If the count is 0, nothing is
            // tried and the result is false.
            for (uint index = 0; index < DeviceCount() && !isAvailable; isAvailable = OpenIndexedDevice(index++));
            return isAvailable;
        }
        #endregion
        #region "wrapper for Device, open function"
        /// <summary>
        /// Wrapper for C-level function CP210x_Open. This function opens the device for communication.
        /// </summary>
        /// <param name="DeviceNum">UInt32: CP210x Device to open</param>
        /// <returns>true if the device is open.</returns>
        public bool OpenIndexedDevice(uint DeviceNum)
        {
            try {
                // If a handle is already held, the call reports success without opening DeviceNum.
                // The open device may therefore be a different index than the one asked for.
                if (DeviceHandle == IntPtr.Zero) {
                    return Open(DeviceNum, ref DeviceHandle) == ResultCode.Success;
                } else {
                    return true;
                }
            }
            catch (Exception ) {
                return false;
            }
        }
        #endregion
        #region "wrapper for Device, close function"
        /// <summary>
        /// Wrapper for C-level function CP210x_Close. This function closes the device.
        /// </summary>
        /// <returns>true if the device is closed.</returns>
        public bool CloseOpenDevice()
        {
            try {
                if (DeviceHandle != IntPtr.Zero) {
                    bool closed = Close(DeviceHandle) == ResultCode.Success;
                    // The handle is cleared only when the close succeeds. After a failed close the
                    // old handle is kept and the next open is skipped.
                    if (closed) {
                        DeviceHandle = IntPtr.Zero;
                    }
                    return closed;
                } else {
                    // Closing when nothing is open counts as success.
                    return true;
                }
            }
            catch (Exception ) 
            {
                return false;
            }
        }
        #endregion
        #region "wrapper for Getting Device Product String"
        /// <summary>
        /// Wrapper for C-level function CP210x_GetDeviceProductString. This function gets the programmed USB product string from the CP210x flash.
        /// </summary>
        /// <returns>
        /// string   Contains the product name string of the CP210x device.
        /// </returns>
        public string ProductName()
        {
            string productString;
            try
            {
                ProductString ProductStr = new ProductString();
                // The length is passed in as 0, and only the zero-terminated buffer contents are
                // used afterwards.
                byte ProductStringLength = 0x00;

                if (GetDeviceProductString(
                        DeviceHandle,
                        ref ProductStr,
                        ref ProductStringLength,
                        true) == ResultCode.Success) {
                    productString = ProductStr.Text;
                } else {
                    // On failure the fallback string from the string table is returned instead of
                    // null.
                    productString = StringTable.GetString11();
                }
            }
            catch (Exception ) {
                productString = StringTable.GetString11();
            }
            return productString;
        }
        #endregion
        #region "wrapper for Getting Device Serial Number"
        /// <summary>
        /// Wrapper for C-level function CP210x_GetDeviceSerialNumber. This function gets the programmed USB serial number from the CP210x flash.
        /// </summary>
        /// <returns>
        /// UInt64   Contains the device serial number, or 0 on failure.
        /// </returns>
        public UInt64 SerialNumber()
        {
            UInt64 serialNumber;
            try
            {
                SerialString SerialNo = new SerialString();
                byte SerialLenth = 0x00;

                if (GetDeviceSerialNumber(
                        DeviceHandle,
                        ref SerialNo,
                        ref SerialLenth,
                        true) == ResultCode.Success) {
                    // A serial that is not numeric also yields 0 here, even when the call
                    // succeeded.
                    serialNumber =  SerialNo.Number;
                } else {
                    serialNumber = 0;
                }
            }
            catch (Exception ) {
                serialNumber = 0;
            }
            return serialNumber;
        }
        #endregion
        #region "wrapper for Getting Device VID"
        /// <summary>
        /// Wrapper for C-level function CP210x_GetDeviceVid. This function gets the programmed VID from the CP210x flash.
        /// </summary>
        /// <returns>UInt16 Contains device VID, or 0 on failure.</returns>
        public UInt16 Vid()
        {
            // This variable holds the VID despite its name.
            UInt16 usPID = 0;
            try
            {
                if (GetDeviceVid(
                        DeviceHandle,
                        ref usPID) != ResultCode.Success)
                {
                    usPID = 0;
                }
            }
            catch (Exception ) 
            {
                usPID = 0;
            }
            return usPID;
        }
        #endregion
        #region "wrapper for Getting Device PID"
        /// <summary>
        /// Wrapper for C-level function CP210x_GetDevicePid. This function gets the programmed PID from the CP210x flash.
        /// </summary>
        /// <returns>UInt16 Contains device PID, or 0 on failure.</returns>
        public UInt16 Pid()
        {
            UInt16 pid = 0;
            try
            {
                if (GetDevicePid(
                        DeviceHandle,
                        ref pid) != ResultCode.Success)
                {
                    pid = 0;
                }
            }
            catch (Exception ) 
            {
                pid = 0;
            }
            return pid;
        }
        #endregion
        /// <summary>
        /// Looks up the COM port name stored under the device's VID, PID and serial key. If the
        /// first key layout is missing or empty, it tries the second format and value name. An
        /// exception inside the fallback is not caught here and reaches the caller.
        /// </summary>
        protected string ReadNtRegistryValue(ushort VendorID, ushort ProductID, ulong SerialNumber) {
            string regLocalMachine = StringTable.VID_PID_SERIAL_REGKEY_LOCAL();
            string regExpression = null; 
            try {
                string keyString = string.Format(StringTable.VID_PID_SERIAL_REGKEY_FORMAT(), regLocalMachine,
                        VendorID.ToString(StringTable.GetString152()),
                        ProductID.ToString(StringTable.GetString152()),
                        SerialNumber.ToString(StringTable.GetString230()));
                // OpenSubKey returns null when the key is absent, so GetValue throws a
                // NullReferenceException and control moves to the fallback lookup.
                RegistryKey VidPidSerNum = Registry.LocalMachine.OpenSubKey(keyString, false);
                regExpression = (string)VidPidSerNum.GetValue(StringTable.PORT_NAME());
                // An empty port name is treated like a missing key so that the fallback path is
                // tried.
                if (regExpression == null || regExpression.Length <= 0) {
                    throw new Exception(StringTable.VID_WRONG());
                }
            }
            catch (Exception )
            {
                string keyString = string.Format(StringTable.VID_PID_SERIAL_REGKEY_WOW_FORMAT(), regLocalMachine,
                           VendorID.ToString(StringTable.GetString152()),
                           ProductID.ToString(StringTable.GetString152()),
                           SerialNumber.ToString(StringTable.GetString230()));
                RegistryKey VidPidSerNum = Registry.LocalMachine.OpenSubKey(keyString, false);
                regExpression = (string)VidPidSerNum.GetValue(StringTable.PORT_NAME_WINNT());
            }
           return regExpression;
        }
        protected string ReadWin9xRegistryValue(ushort VendorID, ushort ProductID, ulong SerialNumber) {
            int PortNumber = 0;
            string keyString = string.Format(StringTable.VID_PID_SERIAL_REGKEY_WIN9x(), PortNumber.ToString(StringTable.GetString230()));
            string keyStringToFind = string.Format(StringTable.VID_PID_SERIAL_REGKEY_FORMAT_WIN9x(), VendorID.ToString(StringTable.GetString152()),
                    ProductID.ToString(StringTable.GetString152()), SerialNumber.ToString(StringTable.GetString230()));
            // A missing key makes OpenSubKey return null, and the GetValue below then throws.
            RegistryKey VidPidSerNum = Registry.LocalMachine.OpenSubKey(keyString, false);
            // The value below is read from the device subkey under the port key.
            VidPidSerNum = VidPidSerNum.OpenSubKey(keyStringToFind, false);
            string regExpression = (string)VidPidSerNum.GetValue(StringTable.PORT_NAME());
            return regExpression;
        }

        public string ReadPlatformRegistryValue() {
            string comPort = null;
            try {
                // These queries need an open handle. When none is open they return 0, and the
                // lookup then searches for a key built from zeros.
                UInt16 vid = Vid();
                UInt16 pid = Pid();
                UInt64 serNum = SerialNumber();
                OperatingSystem osInfo = System.Environment.OSVersion;

                // Platforms other than Windows 9x and NT leave the port as null.
                switch (osInfo.Platform) {
                    case PlatformID.Win32Windows:// Windows 9x
                        comPort = ReadWin9xRegistryValue(vid, pid, serNum);
                        
                        break;
                    case PlatformID.Win32NT:
                        comPort = ReadNtRegistryValue(vid, pid, serNum);
                        break;
                }
            }
            catch (Exception) {
                    comPort = null;
            }
            return comPort;   

        }

        public void Refresh() {

            // The count result is unused. OpenAnyDevice queries the count again itself.
            DeviceCount();

            // is the Adaptor attached already ?
            if (OpenAnyDevice()) {
                // Product string
                ProductName();

                // Serial number
                SerialNumber();

                // vid
                Vid();

                // pid
                Pid();

                // close the device
                CloseOpenDevice();
            }
        }

    }
}

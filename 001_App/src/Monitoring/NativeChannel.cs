/*
 * Wraps a native driver handle behind the CommandPacket interface; the handle and its PortSettings
 * are its only state. HasKey opens the device when the current handle fails a purge, SendFrame
 * swaps settings and closes first if the comm type changes, and reads go one byte at a time
 * through TryReadByte. Each native call sits in a try block, so failures come back as false or a
 * zero count rather than as exceptions.
 */
using System;
using App.Usb;
using App.Commands;

namespace App.Monitoring
{
    public abstract class NativeChannel : CommandPacket
    {
        #region private & protected

        private int cHandle;
        private PortSettings cInfo;

        public int GetHandle()
        {
            return cHandle;
        }
        public void Handle(int nHandle)
        {
            cHandle = nHandle;
        }
        public PortSettings Settings()
        {
            return cInfo;
        }
        public void Settings(PortSettings stDeviceInfo)
        {
            cInfo = stDeviceInfo ;
        }
        #endregion
        #region Constructor & Destructor
        /// <summary>
        /// Starts with handle 0 and applies the port parameters to it at once; that result is not
        /// kept, and HasKey applies them again after opening a handle.
        /// </summary>
        public NativeChannel(int nCommType)
        {
            cHandle = 0;
            cInfo = new PortSettings();
            cInfo.SetCommType(nCommType);
            ConnectAtLast();
        }
        ~NativeChannel()
        {
        }
        #endregion
        /// <summary>
        /// True only when the native purge reports Ok; IsReady uses this as its test that the
        /// handle is live.
        /// </summary>
        public bool Purge()
        {
            NativeMethods.FtReturnCode nStatus;
            try
            {
                nStatus = NativeMethods.FT_Purge(this.cHandle, (uint)3);
                if (nStatus != NativeMethods.FtReturnCode.Ok)
                {
                    return false;
                }
            }
            catch (System.Exception) { nStatus = NativeMethods.FtReturnCode.IoError; }
            return (nStatus == NativeMethods.FtReturnCode.Ok);
        }

        /// <summary>
        /// Pushes the read timeout and transmit buffer size from cInfo to the driver; true only if
        /// the driver returns Ok.
        /// </summary>
        private bool ConnectAtLast()
        {
            bool bResult = false;
            try
            {
                bResult = ((NativeMethods.FtReturnCode.Ok == NativeMethods.FT_SetUSBParameters(this.cHandle, (uint)((DataFrame)cInfo).GetReadTimeout(), (uint)cInfo.GetTxBufSize())));
            }
            catch (System.Exception)
            {
                bResult = false;
            }
            return bResult;
        }
        public override bool SendFrame(DataFrame o)
        {
            try
            {
                // A different comm type closes the current handle first; the new settings are
                // stored even if applying them fails.
                if (this.cInfo.GetCommType() != ((PortSettings)o).GetCommType()) { this.Closed(); }
                this.cInfo = (PortSettings)o;
                return ConnectAtLast();
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        public override DataFrame ReceiveFrame()
        {
            return this.cInfo;
        }

        public override bool IsReady()
        {
            try
            {
                if (Purge())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.SystemException)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens only when the current handle fails a purge. Pinning cHandle lets FT_Open write the
        /// new handle straight into the field; the open result, not the following ConnectAtLast,
        /// decides the return value.
        /// </summary>
        public override bool HasKey()
        {
            bool bResult = false;
            try
            {
                bResult = IsReady();
                if (!bResult)
                {
                    unsafe
                    {
                        fixed (int* fCptr = &this.cHandle)
                        {
                            bResult = (NativeMethods.FtReturnCode.Ok == NativeMethods.FT_Open(this.cInfo.GetCommType(), fCptr));
                            ConnectAtLast();
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                bResult = false;
            }
            return bResult;
        }
        /// <summary>
        /// Closes only a handle that passes a purge, and an unusable handle counts as already
        /// closed; the handle is reset to 0 unless an exception comes first.
        /// </summary>
        public override bool Closed()
        {
            bool bResult = false;
            try
            {
                if (IsReady())
                {
                    bResult = (NativeMethods.FtReturnCode.Ok == NativeMethods.FT_Close(this.cHandle));
                }
                else { bResult = true; }
                this.cHandle = 0;
            }
            catch (System.Exception) { }
            return bResult;
        }

        /// <summary>
        /// Purges before sending and succeeds only when the driver reports exactly count bytes
        /// processed; a non-Ok result or an exception sets the count to 0.
        /// </summary>
        unsafe public override bool WriteBytes(byte[] data, int offset,int count)
        {
            uint nProcessCountOfByte = 0;
            NativeMethods.FtReturnCode enResult ;
            
            try
            {
                fixed (byte* fData = &data[offset])
                {
                    uint* fCount = &nProcessCountOfByte;
                    this.Purge();
                    enResult = NativeMethods.FT_Close(this.cHandle, fData, (uint)count, fCount);
                    if (enResult != NativeMethods.FtReturnCode.Ok)
                    {
                        nProcessCountOfByte = 0;
                    }
                }
            }
            catch (System.Exception)
            {
                nProcessCountOfByte = 0;
                this.Purge();
            }
            return (nProcessCountOfByte == count);
        }

        /// <summary>
        /// Stops at the first failed single-byte read and returns how many bytes were stored; e.g.
        /// 10 requested with the 4th read failing returns 3. An exception reports 0 even if bytes
        /// were already stored.
        /// </summary>
        public override int ReadBytes(byte[] data, int offset, int count)
        {
            uint result;
            try
            {
                for (result = 0; result < count; result++)
                {
                    if (!this.TryReadByte(ref data[offset + result])) { break; }
                }
            }
            catch (System.Exception) { result = 0; }
            return (int)result;
        }

        /// <summary>
        /// Reads through a one-byte buffer; the caller's byte is written whenever the driver
        /// returns Ok, but success also needs a processed count of exactly 1, so an Ok read with no
        /// byte returns false.
        /// </summary>
        unsafe public override bool TryReadByte(ref byte data)
        {
            bool bResult;
            byte[] sData = new byte[1];
            
            try
            {
                NativeMethods.FtReturnCode enResult;
                fixed (byte* fData = &sData[0])
                {
                    uint nProcessCount ;
                    uint* fCount = &nProcessCount;
                    enResult = NativeMethods.FT_Read(this.cHandle, fData, 1, fCount);

                    if (NativeMethods.FtReturnCode.Ok == enResult)
                    {
                        data = sData[0];
                        bResult = nProcessCount == 1;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
            }
            catch (System.Exception) { bResult = false; }
            return bResult;
        }

        /// <summary>
        /// Uses the argument as the transmit buffer size with a floor of 50 (20 becomes 50, 200
        /// stays 200) and without the floor as the read timeout, then reapplies both to the driver.
        /// </summary>
        public override bool Delay(int nNewRxBufSize)
        {
            try
            {
                cInfo.SetTxBufSize(((nNewRxBufSize < 50) ? 50 : nNewRxBufSize));
                ((DataFrame)cInfo).SetReadTimeout(nNewRxBufSize);
                return ConnectAtLast();
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The port name is the comm type value rendered as text.
        /// </summary>
        public override string PortName()
        {
            return cInfo.GetCommType().ToString();
        }
    }
}

/*
 * Talks to a device over a CommandPacket port in a fixed request and reply format. Each request is
 * a command byte, an optional payload and a 0x0d terminator, and most replies echo the command
 * byte and end with 0x0d. Each exchange calls port.Delay(timeout), passes BaudRate.Baud57600 to
 * port.SetTimeout, writes the request and reads a reply of fixed length. Any failure is thrown and
 * caught, so it comes back as false. Higher-level calls are built on the lower ones:
 * TryReadLicense reads the record and then the version text, TryVerifyRecord and TryWriteDate
 * first call TryWriteRecord, TryReadBlob starts with TryReadCounter, and PlaySequence calls
 * TryWriteSetting once per step. The Legacy members return false or fixed values.
 */
using System;
using System.Text;
using App.Commands;
using App.Hardware;
using App.Monitoring;
using App.Protocol;
using App.Resources2;
using App.Settings;
using App.Usb;

namespace App.Messages
{
    public class SerialReader : ReaderBase, IUsbDevice
    {
        #region SerialReader 成员
        /// <summary>
        /// Only stored. The Get/Set pair and the Read/Write pair both use this one field.
        /// </summary>
        private UsbCallback pendingValue;
        /// <summary>
        /// 串口对象
        /// </summary>
        private CommandPacket port;
        public UsbCallback GetPendingValue()
        {
            return this.pendingValue;
        }
        public void SetPendingValue(UsbCallback value)
        {
            this.pendingValue = value;
        }
        /// <summary>
        /// 串口对象
        /// </summary>		
        public CommandPacket GetPort()
        {
            return port;
        }
        public int Timeout()
        {
            return 0;
        }

        public int GetActiveCode()
        {
            return 1;
        }

        public UsbCallback ReadPendingValue()
        {
            return this.pendingValue;
        }

        public void WritePendingValue(UsbCallback value)
        {
            this.pendingValue = value;
        }

        public int GetVersion()
        {
            return 0;
        }
        /// <summary>
        /// Always uses a 1000 timeout, whatever the caller's setting. Unlike the Try methods, it
        /// throws when the read fails. The count comes from a 16-bit field, so it is at most 65535.
        /// </summary>
        public uint Buffer()
        {
            int count = 0;

            if (!TryReadCounter(ref count, 1000))
            {
                throw new Exception(StringTable.mB());
            }
            return (uint)count;
        }
        public uint LegacyByteCount()
        {
            return 0;
        }
        public uint Timeout2()
        {
            return 0;
        }

        #endregion
        /// <summary>
        /// Every exchange dereferences port. With a null port each Try method returns false,
        /// because the NullReferenceException is caught.
        /// </summary>
        public SerialReader(CommandPacket port)
        {
            this.port = port;
        }
        /// <summary>
        /// 关闭资源
        /// </summary>
        protected override void Reset()
        {
        }
        public void RegisterHandler(EventHandler handler)
        {
        }
        public bool LegacyExchangeBytes(byte[] buffer, int offset, int count, ref byte[] receiveBuffer, int receiveOffset, int receiveMaxCount, int timeout)
        {
            return false;
        }
        public bool TryPing(int timeout)
        {
            return false;
        }
        public bool TryInitializeDevice(ChannelFlags flags, int timeout)
        {
            bool result;
            try
            {
                // Reads the device's record and writes that same record back through
                // TryVerifyRecord. A failed read throws, and the method returns false without
                // running the self-test.
                if ((byte)(flags & ChannelFlags.ThirdError) != 0)
                {
                    //抄读终端地址
                    DeviceSerial serial;
                    serial = new DeviceSerial();
                    if (!TryReadRecord(ref serial, timeout))
                    {
                        throw new Exception(StringTable.mb());
                    }
                    //设置终端地址
                    result = TryVerifyRecord(serial, timeout);
                }
                if ((byte)(flags & ChannelFlags.FirstError) != 0)
                {
                    // Plays PauseSteps; its result is not checked.
                    PlaySequence(true, MotionProfiles.PauseSteps, MotionProfiles.PauseSteps.Length, timeout);
                }
                // The returned value comes from this self-test.
                result = TrySelfTest(timeout);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool LegacySendBlock(uint address, byte[] buffer, int offset, ushort count, int timeout)
        {
            return false;
        }
        public bool LegacySendBlockWithState(uint address, byte[] buffer, int offset, ushort count, int timeout, ref ProgressTracker tracker)
        {
            return false;
        }
        public bool LegacyReceiveBlock(uint address, ref byte[] buffer, int offset, ushort count, int timeout)
        {
            return false;
        }
        public bool LegacyReceiveBlockWithState(uint address, ref byte[] buffer, int offset, ushort count, int timeout, ref ProgressTracker tracker)
        {
            return false;
        }
        /// <summary>
        /// 蜂鸣器
        /// </summary>
        public bool PlaySequence(bool isOn, ChannelLimits[] steps, int count, int timeout)
        {
            bool result = true;
            try
            {
                byte setting;
                for (int index = 0; index < count && result != false; index++)
                {
                    setting = (byte)(steps[index].MinSize / 100 > 7 ? 0 : Math.Max(1, steps[index].MinSize / 100));
                    result = TryWriteSetting(setting, 0x01, timeout);
                    System.Threading.Thread.Sleep(steps[index].MinSize + steps[index].MaxRetries);
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// flag is not read. The record is read first because TryWriteDate needs it to address the
        /// write.
        /// </summary>
        public bool TrySetTimestamp(DateTime time, Flag flag, int timeout)
        {
            bool result;
            try
            {
                DeviceSerial serial;
                serial = new DeviceSerial();
                if (!TryReadRecord(ref serial, timeout))
                {
                    throw new Exception(StringTable.mb());
                }
                result = TryWriteDate(serial, time, timeout);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool LegacyReadStatus(ref BatteryLevel level, int timeout)
        {
            return false;
        }
        /// <summary>
        /// Needs both the record and the version text. The text after the StringTable.mC() prefix
        /// must be two byte values split by the first dot. Example: prefix + "3.12" gives version
        /// 3.12. A missing dot gives a negative length, and extra characters or a number over 255
        /// make Parse throw. In each case the method returns false and header is left unchanged,
        /// because Reset runs only after parsing succeeds.
        /// </summary>
        public bool TryReadLicense(ref DataHeader header, int timeout)
        {
            bool result;
            DeviceSerial serial;
            serial = new DeviceSerial();
            FirmwareVersion version;
            string text = StringTable.GetString11();
            string major, minor;
            string prefix = StringTable.mC();
            try
            {
                if (!TryReadRecord(ref serial, timeout))
                {
                    throw new Exception(StringTable.mb());
                }
                if (!TryReadString(ref text, timeout))
                {
                    throw new Exception(StringTable.mc());
                }
                major = text.Substring(prefix.Length, text.IndexOf('.') - prefix.Length);
                // The minor part runs from just after the first dot to the end of the text.
                minor = text.Substring(prefix.Length + major.Length + 1, text.Length - (prefix.Length + major.Length + 1));
                version = new FirmwareVersion(byte.Parse(major), byte.Parse(minor));
                header.Reset();
                header.SetModel((GuardusModel)0x101);
                header.SetSerial(serial);
                header.SetFirmwareVersion(version);
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool LegacySetWord(ref ushort value, int timeout)
        {
            return false;
        }

        public bool LegacySetWordAlt(ref ushort value, int timeout)
        {
            return false;
        }

        public bool LegacyAcknowledge(int timeout)
        {
            return false;
        }
        public bool LegacyNotifyCode(Priority priority, uint code, int timeout)
        {
            return false;
        }

        public bool LegacyNotify(Priority priority, Reserved reserved, int timeout)
        {
            return false;
        }
        /// <summary>
        /// 是否支持该命令
        /// </summary>
        public bool LegacyGetFlag(out bool flag, int timeout)
        {
            flag = false;
            return false;
        }
        public bool LegacySendFrame(ushort command, byte[] data, byte length, int offset, int timeout)
        {
            return false;
        }
        public bool LegacySendFrameAlt(ushort command, byte[] data, byte length, int offset, int timeout)
        {
            return false;
        }

        public bool LegacyDispatch(string command, int timeout)
        {
            return false;
        }

        public bool LegacyGetFlagByName(string name, out bool flag, int timeout)
        {
            flag = false;
            return false;
        }

        public bool LegacyGetFlagAlt(out bool flag, int timeout)
        {
            flag = false;
            return false;
        }

        public bool TrySelfTest(int timeout)
        {
            bool result;
            try
            {
                byte[] request, reply;

                // The device must echo both bytes exactly for the test to pass.
                byte[] requestBytes = { 0x58, 0x0d };
                request = requestBytes;
                byte[] replyBytes = new byte[2];
                reply = replyBytes;

                //打开串口
                port.Delay(timeout);
                //设置波特率
                GetPort().SetTimeout((int)App.Devices.BaudRate.Baud57600);

                if (!port.WriteBytes(request, 0, request.Length))
                {
                    throw new Exception(StringTable.mD());
                }
                // A short read counts as failure, so the reply must be exactly two bytes.
                if ((port.ReadBytes(reply, 0, reply.Length)) != reply.Length)
                {
                    throw new Exception(StringTable.md());
                }

                result = request[0] == reply[0] && request[1] == reply[1];
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool TryReadString(ref string text, int timeout)
        {
            // text is reset before the exchange, so it holds the StringTable start value even when
            // the call fails.
            text = StringTable.GetString11();
            bool result;
            try
            {
                byte[] request, reply;
                int index;

                byte[] requestBytes = { 0x56, 0x0d };
                request = requestBytes;
                reply = new byte[23];

                //打开串口
                port.Delay(timeout);
                //波特率57600
                GetPort().SetTimeout((int)App.Devices.BaudRate.Baud57600);
                if (!port.WriteBytes(request, 0, request.Length))
                {
                    throw new Exception(StringTable.mE());
                }

                //读接收缓冲区
                if (port.ReadBytes(reply, 0, reply.Length) != reply.Length)
                {
                    throw new Exception(StringTable.me());
                }

                // Drops the first and last of the 23 reply bytes and appends the 21 in between.
                // Each byte becomes the char with the same code, 0 to 255.
                for (index = 1; index < reply.Length - 1; index++)
                {
                    text += Convert.ToChar(reply[index]);
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        public bool TryReadRecord(ref DeviceSerial serial, int timeout)
        {
            bool result;
            try
            {
                //读终端地址
                byte[] request, reply;

                byte[] requestBytes = { 0x49, 0x0d };
                request = requestBytes;
                reply = new byte[10];

                //打开串口
                port.Delay(timeout);
                //波特率57600
                GetPort().SetTimeout((int)App.Devices.BaudRate.Baud57600);

                //发送读写地址指令
                if (!port.WriteBytes(request, 0, request.Length))
                {
                    throw new Exception(StringTable.mF());
                }

                //读接收缓冲区
                if (port.ReadBytes(reply, 0, reply.Length) != reply.Length)
                {
                    throw new Exception(StringTable.mf());
                }

                // Uses reply bytes 1 to 8. Bytes 0 and 9 are not checked, and serial changes only
                // after a full 10-byte reply.
                serial = new DeviceSerial(reply, 1, 8);
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool TryReadCounter(ref int count, int timeout)
        {
            bool result;
            try
            {
                byte[] request, reply;

                byte[] requestBytes = { 0x44, 0x0d };
                request = requestBytes;
                reply = new byte[4];

                //打开串口
                port.Delay(timeout);
                //波特率57600
                GetPort().SetTimeout((int)App.Devices.BaudRate.Baud57600);

                if (!port.WriteBytes(request, 0, request.Length))
                {
                    throw new Exception(StringTable.mG());
                }

                //读接收缓冲区
                if (port.ReadBytes(reply, 0, reply.Length) != reply.Length)
                {
                    throw new Exception(StringTable.mg());
                }

                // After the reversal, ToUInt16 at index 1 on a little-endian host reads original
                // byte 2 as the low byte and original byte 1 as the high byte. Example: reply 44
                // 01 2C 0D becomes 0D 2C 01 44, so the count is 0x012C = 300.
                Array.Reverse(reply);
                count = BitConverter.ToUInt16(reply, 1);
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// With a zero count it returns true, leaving buffer untouched and sending nothing more.
        /// Otherwise buffer is only created or grown, never shrunk, so callers must use length
        /// rather than buffer.Length.
        /// </summary>
        public bool TryReadBlob(ref byte[] buffer, out int length, int timeout)
        {
            length = 0;
            bool result;
            try
            {
                byte[] testCommand;
                byte received;
                byte[] readCommand;

                byte[] testBytes = { 0x41 };
                testCommand = testBytes;
                received = 0x00;
                byte[] readBytes = { 0xe0, 0x80 };
                readCommand = readBytes;

                //获取发送数据的长度
                if (!TryReadCounter(ref length, timeout))
                {
                    throw new Exception(StringTable.mB());
                }
                //获取成功 才能进行下一步抄表操作
                if (length > 0)
                {
                    //发送测试波特指令
                    if (!port.WriteBytes(testCommand, 0, testCommand.Length))
                    {
                        throw new Exception(StringTable.mH());
                    }

                    // TryReadCounter has already passed BaudRate.Baud57600. This call passes
                    // 115200 to SetTimeout, and that setting stays until the next method sets it
                    // again.
                    port.SetTimeout(115200);

                    //发送115200读数据指令
                    if (!port.WriteBytes(readCommand, 0, readCommand.Length))
                    {
                        throw new Exception(StringTable.mH());
                    }
                    //接收波特率回应指令
                    if (!port.TryReadByte(ref received) || received != testCommand[0])
                    {
                        throw new Exception(StringTable.mh());
                    }

                    //设置接收缓冲区大小
                    if (buffer == null)
                    {
                        buffer = new byte[length];
                    }
                    else if (buffer.Length < length)
                    {
                        Array.Resize(ref buffer, length);
                    }

                    //接收数据
                    if (port.ReadBytes(buffer, 0, length) != length)
                    {
                        throw new Exception(StringTable.mI());
                    }
                    //这里需要进行两次接收
                    if (!port.TryReadByte(ref received))
                    {
                        throw new Exception(StringTable.mi());
                    }
                    if (!port.TryReadByte(ref received))
                    {
                        throw new Exception(StringTable.mi());
                    }
                    if (!port.TryReadByte(ref received) || received != 0x0d)
                    {
                        throw new Exception(StringTable.mJ());
                    }

                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool TryWriteRecord(DeviceSerial serial, int timeout)
        {
            bool result;
            try
            {
                // Layout: 0x59, eight bytes from the serial's byte[] conversion, then 0x0d at
                // index 9. The conversion must give at least eight bytes, or Array.Copy throws.
                byte[] request = new byte[10];
                request[0] = 0x59;
               
                byte[] reply;

                byte[] replyBytes = new byte[2];
                reply = replyBytes;
                Array.Copy((byte[])serial, 0, request, 1, 8);
                
                request[8+1] = 0x0D;
              
                //打开串口
                port.Delay(timeout);
                //波特率57600
                GetPort().SetTimeout((int)App.Devices.BaudRate.Baud57600);

                //发送读写地址指令
                if (!port.WriteBytes(request, 0, request.Length))
                {
                    throw new Exception(StringTable.mj());
                }
                //接收到的返回数据
                if ((port.ReadBytes(reply, 0, reply.Length)) != reply.Length)
                {
                    throw new Exception(StringTable.mg());
                }

                //检验成功
                result = (reply[0] == 0x59) && (reply[1] == 0x0d);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool TryVerifyRecord(DeviceSerial serial, int timeout)
        {
            bool result;
            try
            {
                byte[] request, reply;

                byte[] requestBytes = { 0x43, 0x0d };
                request = requestBytes;

                byte[] replyBytes = new byte[2];
                reply = replyBytes;

                // The record write also calls Delay and sets the port speed, and this method
                // relies on those settings for its own request.
                if (!TryWriteRecord(serial, timeout))
                {
                    throw new Exception(StringTable.mj());
                }

                if (!port.WriteBytes(request, 0, request.Length))
                {
                    throw new Exception(StringTable.mD());
                }
                if ((port.ReadBytes(reply, 0, reply.Length)) != reply.Length)
                {
                    throw new Exception(StringTable.md());
                }

                // The one-second sleep runs after the comparison, whatever its outcome, but it is
                // skipped when an exception is thrown.
                result = reply[0] == request[0] && reply[1] == request[1];
                System.Threading.Thread.Sleep(1000);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool TryWriteDate(DeviceSerial serial, DateTime time, int timeout)
        {
            bool result;
            try
            {
                byte[] request = new byte[6];

                request[0] = 0x53;
                // The time is sent as four bytes of TimeConverter's 32-bit value, in BitConverter
                // byte order.
                Array.Copy(BitConverter.GetBytes(TimeConverter.ToUInt32(time)), 0, request, 1, 4);
                request[5] = 0x0d;

                if (!TryWriteRecord(serial, timeout))
                {
                    throw new Exception(StringTable.mj());
                }

                // No reply is read. Success means both the record write and this write were
                // accepted by the port.
                if (!port.WriteBytes(request, 0, request.Length))
                {
                    throw new Exception(StringTable.mK());
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool TryReadDate(ref DateTime time, int timeout)
        {
            bool result;
            try
            {
                byte[] request, reply;

                byte[] requestBytes = { 0x54, 0x0d };
                request = requestBytes;

                byte[] replyBytes = new byte[6];
                reply = replyBytes;


                //打开串口
                port.Delay(timeout);
                //波特率57600
                port.SetTimeout((int)App.Devices.BaudRate.Baud57600);

                if (!port.WriteBytes(request, 0, request.Length))
                {
                    throw new Exception(StringTable.mk());
                }
                if ((port.ReadBytes(reply, 0, reply.Length)) != reply.Length)
                {
                    throw new Exception(StringTable.mL());
                }

                // Checks the echoed command byte at index 0 and the 0x0d at index 5. time is set
                // from bytes 1 to 4 only when both match.
                result = reply[0] == request[0] && reply[5] == request[1];
                if (result)
                {
                    time = TimeConverter.ToDateTime(BitConverter.ToUInt32(reply, 1));
                }


            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        public bool TryWriteSetting(byte setting, byte mode, int timeout)
        {
            bool result = true;
            try
            {
                byte[] request, reply;

                // Layout: 0x4e, 0x9A, the setting, the mode, then 0x0d.
                byte[] requestBytes = { 0x4e, 0x9A, 0x00, 0x00, 0x0d };
                requestBytes[2] = setting;
                requestBytes[3] = mode;
                request = requestBytes;

                byte[] replyBytes = new byte[2];
                replyBytes[0] = 0x4e;
                replyBytes[1] = 0x0d;
                reply = replyBytes;
                //打开串口
                port.Delay(timeout + 1000);
                //波特率57600
                port.SetTimeout((int)App.Devices.BaudRate.Baud57600);

                if (!port.WriteBytes(request, 0, request.Length))
                {
                    throw new Exception(StringTable.ml());
                }

                result = (reply[0] == request[0]) && (reply[1] == request[4]);
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Writes two zero bytes and ignores the result. There is no catch here, so port exceptions
        /// reach the caller.
        /// </summary>
        public void SendIdle()
        {
            byte[] request;

            byte[] requestBytes = new byte[2];
            request = requestBytes;

            port.WriteBytes(request, 0, request.Length);
        }
    }
}

/*
 * Implements the monitor and USB-port interfaces for a license key that lives as a file on a
 * removable drive, not as a byte-stream device. SetMode scans the drives from RemovableDrives for
 * a key file and loads the first readable one into the shared LicenseRecord, an IniDocument.
 * Start, stop and running state are handed to the EventRelay created in the constructor. The
 * byte-level port members return fixed neutral values, and ReadStatus fills a header with
 * constants. LicenseRecord keeps its values in RegistryStore under the first section, and ToBytes
 * and FormatSummary build an 8-byte frame and a summary text, each with a CRC-8. The same
 * namespace also holds the constant and counter classes and StreamCompressor, which runs byte
 * arrays and files through ZOutputStream.
 */
using System;
using System.Text;
using App.Commands;
using App.Hardware;
using App.Monitoring;
using App.Protocol;
using App.Resources2;
using App.Usb;

namespace App.Files
{
    /// <summary>
    /// The constructor sets both eventRelay and licenseRecord. SetLicenseRecord can swap in another
    /// record, and FindKeyDrive then loads into that one.
    /// </summary>
    public class UsbKeyDevice : IMonitor, IUsbPort
    {
        /// <summary>
        /// Created with this device as its owner. Receive, HasKey, IsReady and Closed all forward
        /// to this one relay.
        /// </summary>
        protected EventRelay eventRelay;
        /// <summary>
        /// Returns the same relay instance that the device uses, so callers see and change the
        /// device's own relay state.
        /// </summary>
        public EventRelay Connection
        {
            get { return eventRelay; }
        }
        /// <summary>
        /// 存储端口的对象
        /// </summary>
        protected UsbKeyDevice.LicenseRecord licenseRecord;

        /// <summary>
        /// Returns the live record that FindKeyDrive loads into, so a later scan's contents show
        /// through a reference taken earlier.
        /// </summary>
        public UsbKeyDevice.LicenseRecord GetLicenseRecord()
        {
            return licenseRecord;
        }
        public void SetLicenseRecord(UsbKeyDevice.LicenseRecord record)
        {
            licenseRecord = record;
        }
        /// <summary>
        /// 事件控制器
        /// </summary>		
        public System.EventHandler Receive
        {
            // Both accessors only forward to the relay. The handler is stored there, not on this
            // device.
            get { return eventRelay.GetReceive(); }
            set { eventRelay.SetReceive(value); }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public UsbKeyDevice()
        {
            eventRelay = new EventRelay(this);
            licenseRecord = new LicenseRecord();
        }

        /// <summary>
        /// Scans drive entries in order and stops at the first one whose key file exists and loads
        /// without error. Example: with entries E:\ and F:\, if E:\ has the file but it fails to
        /// load, the scan goes on and returns true with F:\'s data. If no entry has the file, the
        /// record is not reset and keeps its earlier contents.
        /// </summary>
        private bool FindKeyDrive()
        {
            bool found = false;
            try
            {
                string[] drives = RemovableDrives();
                for (int index = 0; index < drives.Length && !found; index++)
                {
                    // Skips empty entries, such as those that Split returns for doubled or
                    // trailing separators in the environment setting.
                    if (drives[index].Length > 0)
                    {
                        // The file name is appended directly, so each entry must already end with
                        // a directory separator.
                        string path = drives[index] + StringTable.Jn();
                        if (System.IO.File.Exists(path))
                        {
                            // Resets first so that values from an earlier load cannot mix with
                            // this file's values.
                            licenseRecord.Reset();
                            ((IniDocument)licenseRecord).Load(path);
                            found = !((IniDocument)licenseRecord).HasError();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, from drive enumeration or loading, gives false and an emptied
                // record.
                found = false;
                licenseRecord.Reset();
            }
            return found;
        }

        /// <summary>
        /// The removable drives, letters from C onward (A and B are skipped), each name ending in
        /// a separator. The environment variable COMM_COLLECTOR_DRIVES, when set, lists folders
        /// (ending in a separator, apart by the path separator) that are scanned instead.
        /// </summary>
        private static string[] RemovableDrives()
        {
            // When this variable is set, it replaces the hardware scan entirely.
            // Path.PathSeparator is ';' on Windows and ':' on Unix-like systems.
            string setting = Environment.GetEnvironmentVariable("COMM_COLLECTOR_DRIVES");
            if (setting != null)
            {
                return setting.Split(System.IO.Path.PathSeparator);
            }
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
            {
                // DriveInfo names such as "E:\" already end with a separator, which FindKeyDrive
                // relies on when building the path.
                if (drive.DriveType == System.IO.DriveType.Removable && drive.Name.ToUpper()[0] > 'B')
                {
                    names.Add(drive.Name);
                }
            }
            return names.ToArray();
        }

        [Obsolete]
        public bool IsAvailable
        {
            get
            {
                // Always false; nothing else in this class reads it.
                return false;
            }
        }

        /// <summary>
        /// Ignores timeout. It resets the caller's header and writes fixed values: kind 0x09, a
        /// name from StringTable, and zero size, firmware and flags. It returns false only when one
        /// of those setters throws.
        /// </summary>
        public bool ReadStatus(ref MessageHeader card, int timeout)
        {
            try
            {
                //封包
                card.Reset();
                card.SetKind((App.Remote.DeviceKind)0x09);
                card.SetName(StringTable.mM());
                card.SetSize((ushort)0);
                card.SetFirmware((FirmwareVersion)0);
                card.SetFlags(0u);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ignores both arguments. This is the call that fills licenseRecord, and its result tells
        /// whether a key file was loaded.
        /// </summary>
        public bool SetMode(Option option, int timeout)
        {
            return this.FindKeyDrive();
        }

        [Obsolete]
        public bool TryReadKeyBlock(ref DeviceSerial serial, int timeout)
        {
            // Always false, and serial is left as the caller passed it.
            return false;
        }

        public bool HasKey()
        {
            // Starts the event relay and returns the relay's result; no drive is checked here.
            return eventRelay.Start();
        }

        public bool IsReady()
        {
            return eventRelay.IsRunning();
        }

        /// <summary>
        /// Stops the relay, then sets its state to StateOk whatever Stop returned. The returned
        /// value is Stop's result.
        /// </summary>
        public bool Closed()
        {
            bool wasClosed = eventRelay.Stop();
            eventRelay.SetState(App.Remote.IRemoteDevice.StateOk);
            return wasClosed;
        }

        public string PortName()
        {
            return StringTable.Fr();
        }

        public IUsbDevice Info()
        {
            // Always null, so callers must handle a missing USB device description.
            return null;
        }

        public bool IsSupported()
        {
            return false;
        }

        /// <summary>
        /// A drive has no byte stream: nothing is read and no timeout applies.
        /// </summary>
        public int ReadBytes(byte[] data, int index, int count) { return 0; }
        /// <summary>
        /// Returns true at once without waiting.
        /// </summary>
        public bool Delay(int timeout) { return true; }
        public int Handle() { return 0; }
        public int Baud() { return 0; }

        /// <summary>
        /// Stores its values in RegistryStore, not in the loaded document's fields. Each accessor
        /// reads or writes a key from the string table under the first section RegistryStore
        /// reports. lastUsed exists only in memory and is cleared by Reset.
        /// </summary>
        public class LicenseRecord : IniDocument
        {
            /// <summary>
            /// The fixed family byte, placed first in the key block, the byte frame and the summary
            /// checksum.
            /// </summary>
            private const byte RecordPrefix = 0x45;
            private string SectionName()
            {
                return RegistryStore.Sections()[0];
            }
            public string GetPrefix()
            {
                // The first three characters of the loaded path, e.g. "E:\" for a file on drive E.
                // Substring throws if the path is shorter than that.
                return base.GetPath().Substring(0, 3);
            }
            private DateTime lastUsed;
            public DateTime GetLastUsed()
            {
                return this.lastUsed;
            }
            public void SetLastUsed(DateTime value)
            {
                this.lastUsed = value;
            }

            public ushort GetShortValue()
            {
                // The cast keeps only the low 16 bits, e.g. a stored 70000 comes back as 4464.
                return (ushort)RegistryStore.ReadInt(this.SectionName(), this.shortValueKey);
            }

            public void SetShortValue(ushort value)
            {
                RegistryStore.Write(this.SectionName(), this.shortValueKey, value.ToString());
            }

            public uint GetLongValue()
            {
                return RegistryStore.ReadUInt(this.SectionName(), this.longValueKey);
            }

            public void SetLongValue(uint value)
            {
                // The long value is written with the StringTable format, the same format
                // FormatSummary uses for the prefix and the checksum.
                RegistryStore.Write(this.SectionName(), this.longValueKey, value.ToString(StringTable.GetString150()));
            }

            /// <summary>
            /// Rebuilds and returns the single keySerial instance each time, so a block returned
            /// earlier is overwritten by the next call. The serial number is the 32-bit long value
            /// widened to 64 bits.
            /// </summary>
            public DeviceSerial GetKeyBlock()
            {
                this.keySerial.Clear();
                this.keySerial.SetFamily(RecordPrefix);
                this.keySerial.SetSerialNumber((ulong)this.GetLongValue());
                this.keySerial.SetChecksum(this.keySerial.ComputeChecksum());
                return this.keySerial;
            }

            public void SetKeyBlock(DeviceSerial value)
            {
                // Only the low 32 bits of the serial number are kept; the family and checksum of
                // value are not stored. Example: 0x100000001 is stored as 1.
                this.SetLongValue((uint)value.GetSerialNumber());
            }

            public string GetTextValue()
            {
                return RegistryStore.ReadString(this.SectionName(), this.textValueKey);
            }

            public void SetTextValue(string value)
            {
                RegistryStore.Write(this.SectionName(), this.textValueKey, value);
            }

            public string GetLabel()
            {
                return RegistryStore.ReadString(this.SectionName(), this.labelKey);
            }

            public void SetLabel(string value)
            {
                RegistryStore.Write(this.SectionName(), this.labelKey, value);
            }

            public override void Reset()
            {
                base.Reset();
                // MinValue marks "never used" after a reset.
                this.lastUsed = DateTime.MinValue;
            }

            /// <summary>
            /// The CRC-8 covers seven bytes: the prefix, the four BitConverter bytes of the long
            /// value, and two zero bytes. These are the same seven bytes that ToBytes feeds its CRC
            /// before it reverses the frame. If anything throws, the fallback text from
            /// StringTable.mn() is returned.
            /// </summary>
            public string FormatSummary()
            {
                string summary;
                try
                {
                    byte checksum = 0;
                    checksum = CRC.CCRC8.Calc(checksum, new byte[] { RecordPrefix }, 1);
                    checksum = CRC.CCRC8.Calc(checksum, BitConverter.GetBytes(GetLongValue()), 4);
                    checksum = CRC.CCRC8.Calc(checksum, new byte[] { 0x00 }, 1);
                    checksum = CRC.CCRC8.Calc(checksum, new byte[] { 0x00 }, 1);
                    string format = StringTable.mm();
                    string text = string.Format(format, RecordPrefix.ToString(StringTable.GetString150()), GetLongValue().ToString(StringTable.mN()), checksum.ToString(StringTable.GetString150()));
                    summary = text;
                }
                catch
                {
                    summary = StringTable.mn();
                }
                return summary;
            }
            public byte[] ToBytes()
            {
                // The trailing 0x0d is only a placeholder, because index 7 is overwritten with the
                // CRC below.
                byte[] frame = new byte[8] { RecordPrefix, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x0d };
                Array.Copy(BitConverter.GetBytes(GetLongValue()), 0, frame, 1, 4);
                // The CRC is taken before the reversal, so it covers the value in BitConverter
                // byte order.
                frame[7] = CRC.CCRC8.Calc(0x00, frame, 7);
                // Reverses indices 1 to 6. On a little-endian host the value 0x11223344 gives 45
                // 44 33 22 11 00 00 crc before the reversal and 45 00 00 11 22 33 44 crc after it,
                // so the value ends up big-endian in bytes 3 to 6.
                Array.Reverse(frame, 1, 6);
                return frame;
            }
            /// <summary>
            /// Shared by every GetKeyBlock call on this record.
            /// </summary>
            private DeviceSerial keySerial = new DeviceSerial();

            /// <summary>
            /// Key names come from StringTable when each record is created.
            /// </summary>
            private string shortValueKey = StringTable.iw();

            private string longValueKey = StringTable.mO();


            private string textValueKey = StringTable.JB();

            private string labelKey = StringTable.mo();
        }
    }
    /// <summary>
    /// Byte constants with the values 1 through 6.
    /// </summary>
    internal class ReaderCodes
    {
        public const byte CodeOne = 1;
        public const byte CodeTwo = 2;
        public const byte CodeThree = 3;
        public const byte CodeFour = 4;
        public const byte CodeFive = 5;
        public const byte CodeSix = 6;
    }
    /// <summary>
    /// Plain holder with public fields. The empty constructor leaves the counters at zero and Label
    /// and Data null until a caller assigns them.
    /// </summary>
    public class Totals
    {
        public int Attempts;
        public int Successes;
        public int ChecksumHelper;
        public int Retries;
        public int Timeouts;
        public int Errors;
        public int Total;
        public string Label;
        public System.Data.DataSet Data;
        /// <summary>
        /// 构造
        /// </summary>
        public Totals()
        {
        }
    }
    /// <summary>
    /// Static initializers run in textual order while counter still has its default of 0. The six
    /// ids therefore get 0 through 5, UnassignedId is 0, and counter's own initializer then sets it
    /// back to 0.
    /// </summary>
    internal class IdSource
    {
        /// <summary>
        /// 顺序分配的编号
        /// </summary>
        private static int shunxu()
        {
            // Post-increment returns the current value, then moves counter on by one.
            return counter++;
        }
        public static readonly int FirstId = shunxu();
        public static readonly int SecondId = shunxu();
        public static readonly int ThirdId = shunxu();
        public static readonly int FourthId = shunxu();
        public static readonly int FifthId = shunxu();
        public static readonly int SixthId = shunxu();
        public static readonly int UnassignedId = 0;
        /// <summary>
        /// 内部变量
        /// </summary>
        private static int counter = 0;//内部变量
        /// <summary>
        /// 构造
        /// </summary>
        private IdSource()
        {
            // Instances can be made only from inside this class. Making one sets counter to 1 but
            // does not change the already assigned ids.
            counter = 1;
        }
    }
    public partial class StreamCompressor
    {

        /// <summary>
        /// Compresses the whole array in memory, passing -1 as the stream's second constructor
        /// argument. It returns the full compressed bytes, or null on any exception, including a
        /// null input, whose Length dereference throws inside the try.
        /// </summary>
        public static byte[] CompressDefault(byte[] byte1)
        {
            byte[] byte2;
            System.IO.MemoryStream msOut = null;
            global::App.Hardware.ZOutputStream gs = null;
            try
            {
                msOut = new System.IO.MemoryStream();
                gs = new global::App.Hardware.ZOutputStream(msOut, -1);
                gs.Write(byte1, 0, byte1.Length);
                // Finish runs before msOut.Length is read, so the copied length includes what
                // Finish writes.
                gs.Finish();

                byte2 = new byte[msOut.Length];
                // Rewinds to the start, because writing leaves the position at the end of the
                // stream.
                msOut.Seek(0, System.IO.SeekOrigin.Begin);
                msOut.Read(byte2, 0, byte2.Length);

            }
            catch (Exception)
            {
                byte2 = null;
            }
            finally
            {
                if (msOut != null)
                {
                    msOut.Close();
                }
                if (gs != null)
                {
                    gs.Close();
                }
            }
            return byte2;
        }
        /// <summary>
        /// Same steps as CompressDefault, but it uses the stream's single-argument constructor.
        /// </summary>
        public static byte[] Compress(byte[] byte1)
        {
            byte[] byte2;
            System.IO.MemoryStream msOut = null;
            global::App.Hardware.ZOutputStream gs = null;
            try
            {
                msOut = new System.IO.MemoryStream();
                gs = new global::App.Hardware.ZOutputStream(msOut);
                gs.Write(byte1, 0, byte1.Length);
                gs.Finish();
                byte2 = new byte[msOut.Length];
                msOut.Seek(0, System.IO.SeekOrigin.Begin);
                msOut.Read(byte2, 0, byte2.Length);
            }
            catch (Exception)
            {
                byte2 = null;
            }
            finally
            {
                if (msOut != null)
                {
                    msOut.Close();
                }
                if (gs != null)
                {
                    gs.Close();
                }
            }
            return byte2;
        }
        /// <summary>
        /// 文件压缩
        /// </summary>
        public static bool CompressFileDefault(string inStr, string outStr)
        {
            bool ret;
            System.IO.FileStream fs = null;
            global::App.Hardware.ZOutputStream cfs = null;
            System.IO.FileStream fsin = null;
            try
            {
                // FileMode.Create makes or truncates the output before the input is opened, so an
                // unreadable input still leaves an empty output file.
                fs = new System.IO.FileStream(outStr, System.IO.FileMode.Create);
                cfs = new global::App.Hardware.ZOutputStream(fs, -1);
                fsin = new System.IO.FileStream(inStr, System.IO.FileMode.Open);
                // The result is CopyStream's, or false if opening either file throws.
                ret = CopyStream(fsin, cfs);
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                // The compressing stream is closed before the file stream beneath it, then the
                // input.
                if (cfs != null)
                {
                    cfs.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                if (fsin != null)
                {
                    fsin.Close();
                }
            }
            return ret;

        }
        /// <summary>
        /// Same steps as CompressFileDefault, but with the single-argument ZOutputStream
        /// constructor.
        /// </summary>
        public static bool CompressFile(string inStr, string outStr)
        {
            bool ret;
            System.IO.FileStream fs = null;
            global::App.Hardware.ZOutputStream dfs = null;
            System.IO.FileStream fsin = null;
            try
            {
                fs = new System.IO.FileStream(outStr, System.IO.FileMode.Create);
                dfs = new global::App.Hardware.ZOutputStream(fs);
                fsin = new System.IO.FileStream(inStr, System.IO.FileMode.Open);
                ret = CopyStream(fsin, dfs);
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                if (dfs != null)
                {
                    dfs.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                if (fsin != null)
                {
                    fsin.Close();
                }
            }
            return ret;
        }
    }
}

using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;
using App.Hardware;
using App.Monitoring;
using App.Protocol;
using App.Usb;
using App.Resources2;

namespace App.Devices
{
    #region ModFileSoftwareVersionItem
    /// <summary>
    /// Record of a numeric id and a name, read and written in that order.
    /// </summary>
    public struct IdentityRecord : IDeviceCommands
    {
        #region Atributes
        //atributes
        private uint id;
        private string name;
        #endregion

        #region Properties
        public uint GetId()
        {
            return this.id;
        }
        public void SetId(uint value)
        {
            this.id = value;
        }

        public string GetName()
        {
            return this.name;
        }
        public void SetName(string value)
        {
            this.name = value;
        }
        #endregion

        #region Methods
        //methods
        /// <summary>
        /// Copies data from stream to this object (convertBuffer = true) or from this objetc to stream (convertBuffer = false).
        /// </summary>
        /// <param name="stream">Stream to copy data.</param>
        /// <param name="convertBuffer">To set direction of data conversion.</param>
        /// <returns></returns>
        public bool Transfer(Stream stream, bool convertBuffer)
        {
            bool result = true;
            // Field order defines the stream layout: id first, then name. Reordering breaks
            // compatibility with existing data.
            result &= BinaryIo.Transfer (ref this.id, stream, convertBuffer);
            result &= BinaryIo.Transfer (ref this.name, stream, convertBuffer);
            return result;
        }
        /// <summary>
        /// Copies data from this object to buffer[], from position p to data's final position.
        /// </summary>
        /// <param name="p">Initial position (index).</param>
        /// <returns>Index of buffer's last byte + 1.</returns>
        public ushort WriteTo(ushort p)
        {
            ushort result = p;
            // The length is taken in characters and cast to ushort. The name bytes are appended
            // using that same count, so this assumes one byte per character under
            // Encoding.Default. A null name throws here.
            ushort length = (ushort)this.name.Length;
			result = Checksum.Compute(result, BitConverter.GetBytes (this.id), Marshal.SizeOf (this.id));
            result = Checksum.Compute(result, BitConverter.GetBytes(length), Marshal.SizeOf(length));
            result = Checksum.Compute(result, Encoding.Default.GetBytes(this.name), this.name.Length);
            return result;
        }
        /// <summary>
        /// Restores the object to its default state.
        /// </summary>
        public void Reset()
        {
            this.id = 0;
            this.name = string.Empty;
        }
        /// <summary>
        /// Releases allocated resources if it is necesary.
        /// </summary>
        public void Finish()
        {
        }

        public bool MatchesId(uint value)
        {
            return (this.id == value);
        }

        /// <summary>
        /// Converts this object to an string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0} {1}", this.GetId().ToString(StringTable.GetString152()), this.GetName());
        }
        #endregion
    }
    #endregion

    #region ModFileLanguageMenuGraphicsItem
    /// <summary>
    /// Record of a channel byte, a six-byte address and a label.
    /// </summary>
    public struct AddressRecord : IDeviceCommands
    {
        #region Atributes
        //atributes
        private byte channel;
        private byte[] address;
        private string label;
        #endregion

        #region Properties
        public byte GetChannel()
        {
            return this.channel;
        }
        public void SetChannel(byte value)
        {
            this.channel = value;
        }
        public byte[] GetAddress()
        {
            return this.address;
        }
        public void SetAddress(byte[] value)
        {
            this.address = value;
        }
        /// <summary>
        /// Check byte over the channel and every address byte. It throws if address is null.
        /// </summary>
        public byte ComputeCheck()
        {
            byte result = 0;
            result = CRC.CCRC8.Calc(result, new byte[] { this.channel }, 1);
            return CRC.CCRC8.Calc(result, this.address, (uint)this.address.Length);
        }
        public string GetLabel()
        {
            return this.label;
        }
        public void SetLabel(string value)
        {
            this.label = value;
        }
        #endregion

        #region Methods
        //methods
        /// <summary>
        /// Copies data from stream to this object (convertBuffer = true) or from this objetc to stream (convertBuffer = false).
        /// </summary>
        /// <param name="stream">Stream to copy data.</param>
        /// <param name="convertBuffer">To set direction of data conversion.</param>
        /// <returns></returns>
        public bool Transfer(Stream stream, bool convertBuffer)
        {
            bool result = true;
            try
            {
                // On read a new six-byte buffer is filled and only assigned to address after all
                // three fields are read. On write the current address array is sent as is.
                byte[] modules;
                if (convertBuffer)
                {
                    modules = new byte[6];
                }
                else
                    modules = this.address;
                result &= BinaryIo.Transfer (ref this.channel, stream, convertBuffer);
                result &= BinaryIo.Transfer (ref modules, stream, convertBuffer);
                result &= BinaryIo.Transfer(ref this.label, stream, convertBuffer);
                if (convertBuffer)
                {
                    this.address = modules;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Copies data from this object to buffer[], from position p to data's final position.
        /// </summary>
        /// <param name="p">Initial position (index).</param>
        /// <returns>Index of buffer's last byte + 1.</returns>
        public ushort WriteTo(ushort p)
        {
            ushort result = p;
			// The channel is widened to short for GetBytes, but only Marshal.SizeOf(byte), which
			// is 1 byte, is appended. That byte is the low byte on little-endian platforms.
			result = Checksum.Compute(result, BitConverter.GetBytes ((short)(this.channel)), Marshal.SizeOf(this.channel));
            if (this.address != null)
            {
                result = Checksum.Compute(result, this.address, (ushort)this.address.Length);
            }
            // A null label still contributes a zero length, so the checksum layout matches that of
            // an empty label.
            if (this.label != null)
            {
                ushort length = (ushort)this.label.Length;
				result = Checksum.Compute(result, BitConverter.GetBytes (length), Marshal.SizeOf (length));
                result = Checksum.Compute(result, Encoding.Default.GetBytes(this.label), this.label.Length);
            }
            else
            {
                ushort length = 0;
                result = Checksum.Compute(result, BitConverter.GetBytes(length), Marshal.SizeOf(length));
            }
            return result;
        }
        /// <summary>
        /// Restores the object to its default state.
        /// </summary>
        public void Reset()
        {
            this.channel = 0;
            // The address array is zeroed in place rather than replaced, so its length is kept.
            if (this.address != null)
            {
                Array.Clear(this.address, 0, this.address.Length);
            }
            this.label = string.Empty;
        }
        /// <summary>
        /// Converts this object to an string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.FormatAs('S');
        }

        /// <summary>
        /// Converts this object to an string.
        /// </summary>
        /// <param name="format">Format character; the bracketed format is used when it matches the format code.</param>
        /// <returns>String of selected format, or null if it cannot be built.</returns>
        public string FormatAs(char format)
        {
            string result;
            try
            {
                //Check control
                if (format.ToString().ToUpper() == StringTable.GetFormatCode())
                {
                    result = string.Format("[ {0}|", this.GetChannel().ToString(StringTable.GetString150()));
                }
                else
                {
                    result = string.Format("{0}", this.GetChannel().ToString(StringTable.GetString150()));
                }
                //Main content
                for (int i = (this.address.Length - 1); i >= 0; i--)
                {
                    result += this.address[i].ToString(StringTable.GetString150());
                }
                //Control
                if (format.ToString().ToUpper() == StringTable.GetFormatCode())
                {
                    result += string.Format("|{0} ]", this.ComputeCheck().ToString(StringTable.GetString150()));
                }
                else
                {
                    result += string.Format("{0}", this.ComputeCheck().ToString(StringTable.GetString150()));
                }
            }
            catch (Exception)
            {
                result = null;
            }
            //return string
            return result;
        }
        /// <summary>
        /// Releases allocated resources if it is necesary.
        /// </summary>
        public void Finish()
        {
        }

        /// <summary>
        /// This record has no id; calling this always throws, so FindIndexById cannot be used on
        /// lists of it.
        /// </summary>
        public bool MatchesId(uint value)
        {
            throw new Exception("Error : Identifier non available.");
        }

        /// <summary>
        /// Expects at least 14 hex characters: two for the channel, then six byte pairs. The first
        /// pair after the channel goes to address[5], so the text is in reverse byte order, which
        /// matches FormatAs. Shorter or non-hex input throws. An existing address array is reused,
        /// not resized.
        /// </summary>
        public void ParseAddress(string moduleValue)
        {
            this.channel = byte.Parse(moduleValue.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            if (this.address == null)
            {
                this.address = new byte[6];
            }
            this.address[5] = byte.Parse(moduleValue.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            this.address[4] = byte.Parse(moduleValue.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            this.address[3] = byte.Parse(moduleValue.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            this.address[2] = byte.Parse(moduleValue.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);
            this.address[1] = byte.Parse(moduleValue.Substring(10, 2), System.Globalization.NumberStyles.HexNumber);
            this.address[0] = byte.Parse(moduleValue.Substring(12, 2), System.Globalization.NumberStyles.HexNumber);
        }
        #endregion
    }
    #endregion

    #region ModFileLanguageTemplateItem
    /// <summary>
    /// Record made of a title, a header block, a footer block and a module list.
    /// </summary>
    public struct DeviceRecord : IDeviceCommands
    {
        #region Attributes
        //arributes
        private string title;
        private UintSequence header;
        private UintSequence footer;
        private RecordList<AddressRecord> records;
        #endregion

        #region Properties
        public string GetTitle()
        {
            return this.title;
        }
        public void SetTitle(string value)
        {
            this.title = value;
        }
        public UintSequence GetHeader()
        {
            return this.header;
        }
        public void SetHeader(UintSequence value)
        {
            this.header = value;
        }
        public UintSequence GetFooter()
        {
            return this.footer;
        }
        public void SetFooter(UintSequence value)
        {
            this.footer = value;
        }

        public RecordList<AddressRecord> GetRecords()
        {
            return this.records;
        }
        public void SetRecords(RecordList<AddressRecord> value)
        {
            this.records = value;
        }
        #endregion

        #region Methods
        //methods
        /// <summary>
        /// Copies data from stream to this object (convertBuffer = true) or from this objetc to stream (convertBuffer = false).
        /// </summary>
        /// <param name="stream">Stream to copy data.</param>
        /// <param name="convertBuffer">To set direction of data conversion.</param>
        /// <returns></returns>
        public bool Transfer(Stream stream, bool convertBuffer)
        {
            // Missing parts are created on first use, so a default struct can be read into. Each
            // step runs only if the previous one succeeded.
            bool result = true;
            if (this.header == null)
                this.header = new UintSequence();
            if (this.footer == null)
                this.footer = new UintSequence();
            if (this.records == null)
                this.records = new RecordList<AddressRecord>(MonitorCommand.ModuleList);
            if (result == true)
            {
                result &= BinaryIo.Transfer (ref this.title, stream, convertBuffer);
            }
            if (result == true)
            {
                result &= this.header.Serialize(stream, convertBuffer);
            }
            if (result == true)
            {
                result &= this.footer.Serialize(stream, convertBuffer);
            }
            if (result == true)
            {
                result &= this.records.Serialize(stream, convertBuffer);
            }
            return result;
        }
        /// <summary>
        /// Copies data from this object to buffer[], from position p to data's final position.
        /// </summary>
        /// <param name="p">Initial position (index).</param>
        /// <returns>Index of buffer's last byte + 1.</returns>
        public ushort WriteTo(ushort p)
        {
            ushort result = p;
			// The checksum order (title, header, footer, records) must match the order used in
			// Transfer.
			result = DataBlockBase.ChecksumString (this.title, result);
            result = this.GetHeader().GetChecksum(result);
            result = this.footer.GetChecksum(result);
            result = this.records.GetChecksum(result);
            return result;
        }

        /// <summary>
        /// Restores the object to its default state.
        /// </summary>
        public void Reset()
        {
            this.title = string.Empty;
            if (this.header != null)
            {
                this.header.Reset();
            }
            if (this.footer != null)
            {
                this.footer.Reset();
            }
            if (this.records != null)
            {
                this.records.Reset();
            }
        }

        /// <summary>
        /// Releases allocated resources if it is necesary.
        /// </summary>
        public void Finish()
        {
            // Throws if Transfer has not yet created the blocks. The list is written before the
            // footer and header.
            this.records.Write();
            this.footer.Write();
            this.header.Write();
        }

        /// <summary>
        /// This record has no id; calling this always throws.
        /// </summary>
        public bool MatchesId(uint value)
        {
            throw new Exception("Error : Identifier non available.");
        }
        #endregion
    }

    #endregion

    #region Message Codes
    internal class MessageCodes
    {
        public const byte Code1 = 0x1;
        public const byte Code2 = 0x2;
        public const byte Code3 = 0x3;
        public const byte Code4 = 0x4;
        public const byte Code5 = 0x5;
        public const byte Code6 = 0x6;
        public const int Code7 = 0x07;
        public const int Code8 = 0x08;
        public const int Code9 = 0x09;
        public const int Code10 = 0x0A;
        public const int Code11 = 0x0B;
        public const int Code12 = 0x0C;
        public const int Code13 = 0x0D;
        public const int Code14 = 0x0E;
        public const int Code15 = 0x0F;
    }
    #endregion
}

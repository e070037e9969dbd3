/*
 * Packs a nine-byte record in explicit layout: an attribute byte holding a six-bit kind code and
 * two flags, seven data octets, and a checksum byte. Callers fill it through the setters,
 * ParseAddress or LoadOctets. They can then format it as text, compute a checksum over its bytes,
 * or convert it into a DeviceSerial. The BitVector32 section and masks are built once in the
 * static constructor and shared by every instance.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using App.Hardware;
using App.Resources2;

namespace App.Remote
{
    /// <summary>
    /// Attrib::是通用屬性位元10-FF自行編寫通訊協定用
    /// </summary>
    //設定讀屬性原型0x80 0x11 0xFE 0xEF 0xAE PPTTTT GG 「PPTTTT 是時間*8 GG是其他屬性」
    //設定GT緩存器0x80 0x20 0xC9 0xEF 0xAE PP GG 「PP 是GT緩存器 GG是緩存器與輸出的控制」
    //工控系統狀態0x80 0x20 0xED 0xEF 0xAE PP GG 「PP 爲狀態 GG是其他屬性」
    //工控系統設定0x80 0x20 0xC8 0xEF 0xAE PP GG 「PP 爲設定 GG是其他屬性」
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct MacAddress
    {
        #region vale
        /// <summary>
        /// Spans offsets 0 to 3. Its lowest byte (on a little-endian machine) is the attribute
        /// byte, and its upper three bytes are the same memory as Octet0, Octet1 and Octet2.
        /// </summary>
        [FieldOffset(0)]
        private BitVector32 bits;
        [FieldOffset(1)]
        internal byte Octet0;
        [FieldOffset(2)]
        internal byte Octet1;
        [FieldOffset(3)]
        internal byte Octet2;
        [FieldOffset(4)]
        internal byte Octet3;
        [FieldOffset(5)]
        internal byte Octet4;
        [FieldOffset(6)]
        internal byte Octet5;
        [FieldOffset(7)]
        internal byte Octet6;
        [FieldOffset(8)]
        internal byte Checksum;

        /// <summary>
        /// Six-bit section over bits 0 to 5, created with a maximum of 63.
        /// </summary>
        private static readonly BitVector32.Section kindSection;//BitVector32.Section 表示 BitVector32 結構儲存中的部分的値

        /// <summary>
        /// The CreateMask chain below makes primaryMask 64 (bit 6) and secondaryMask 128 (bit 7),
        /// so the kind code and both flags exactly fill the attribute byte and their setters never
        /// disturb the octets that share the BitVector32.
        /// </summary>
        private static readonly Int32 primaryMask;
        private static readonly Int32 secondaryMask;
        #endregion

        static MacAddress()
        {
            Int32 mask;
            mask = BitVector32.CreateMask();
            mask = BitVector32.CreateMask(mask);
            mask = BitVector32.CreateMask(mask);
            mask = BitVector32.CreateMask(mask);
            mask = BitVector32.CreateMask(mask);
            mask = BitVector32.CreateMask(mask);
            primaryMask = BitVector32.CreateMask(mask);
            secondaryMask = BitVector32.CreateMask(primaryMask);
            kindSection = BitVector32.CreateSection((Int16)63);
        }

        #region property
        //CommandCode::指令碼
        public Setting GetKind()
        {
            return ((Setting)(byte)this.bits[kindSection]);
        }

        public void SetKind(Setting value)
        {
            // The section setter masks the value, so anything above 63 loses its high bits; for
            // example 0x45 is stored as 0x05.
            this.bits[kindSection] = (Int32)(byte)value;
        }

        //TimerFlag::時間緩存器修改註記
        public bool GetPrimary()
        {
            return (this.bits[primaryMask]);
        }

        public void SetPrimary(bool value)
        {
            this.bits[primaryMask] = value;
        }

        //DividerFlag::除頻緩存器修改註記
        public bool GetSecondary()
        {
            return (this.bits[secondaryMask]);
        }

        public void SetSecondary(bool value)
        {
            this.bits[secondaryMask] = value;
        }

        //TimerTime::感測器時間緩存器
        public byte GetOctet0()
        {
            return (Octet0);
        }

        public void SetOctet0(byte value)
        {
            Octet0 = value;
        }

        //Reserved::保留
        public byte GetChecksum()
        {
            return (Checksum);
        }

        public void SetChecksum(byte value)
        {
            Checksum = value;
        }

        //GT_Divider_Value::GT除頻緩存器[48] 版本1.01 時間規劃自訂七段
        public byte[] GetOctets()
        {
            // Returns a new array holding Octet1 to Octet6 only, so writing to it does not change
            // the struct.
            byte[] octets = new byte[6] { Octet1, Octet2, Octet3, Octet4, Octet5, Octet6 };
            return (octets);
        }
        #endregion

        #region function       
        public static explicit operator DeviceSerial(MacAddress address)
        {
            DeviceSerial serial = new DeviceSerial();
            // Octets are copied in field order, not the reversed order used by FormatAddress, and
            // the eighth slot is zero.
            byte[] temp = new byte[8] { address.GetOctet0(), address.Octet1, address.Octet2, address.Octet3, address.Octet4, address.Octet5, address.Octet6, 0 };
            serial = (DeviceSerial)temp;
            // DeviceSerial recomputes its own checksum here, so this address's Checksum field is
            // not carried over.
            serial.SetChecksum(serial.ComputeChecksum());

            return serial;
        }

        //Xor::運算第1 Byte (Attrib結構) 到 第 9 Byte (CheckSum) 計算出CheckSum。
        public byte GetComputedChecksum()
        {
            // Seeds with 0 and feeds Octet0 to Octet6 one byte per call, each call chaining the
            // previous result; the attribute byte and the stored Checksum are left out.
            byte sum = 0;
            sum = CRC.CCRC8.Calc(sum, new byte[] { Octet0 }, 1);
            sum = CRC.CCRC8.Calc(sum, new byte[] { Octet1 }, 1);
            sum = CRC.CCRC8.Calc(sum, new byte[] { Octet2 }, 1);
            sum = CRC.CCRC8.Calc(sum, new byte[] { Octet3 }, 1);
            sum = CRC.CCRC8.Calc(sum, new byte[] { Octet4 }, 1);
            sum = CRC.CCRC8.Calc(sum, new byte[] { Octet5 }, 1);
            sum = CRC.CCRC8.Calc(sum, new byte[] { Octet6 }, 1);

            return (sum);
        }

        public byte ComputeCrc()
        {
            Int32 size = Marshal.SizeOf(this);    //marshal.sizeof傳回非託管到託明態的大小
            byte[] bytes = new byte[size];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(this, handle.AddrOfPinnedObject(), false);//將結構轉換到指標
            handle.Free();

            // Length minus one hashes offsets 0 to 7, which leaves out Checksum. Unlike
            // GetComputedChecksum, this includes the attribute byte and complements the result;
            // for example, a CRC of 0x3C returns 0xC3.
            byte result = CRC.CCRC8.Calc((byte)0, bytes, (uint)(bytes.Length - 1));

            return (byte)~result;
        }

        public override string ToString()
        {
            return (this.FormatAddress('S'));
        }

        //A::設定GT緩存器0x80 0x20 0xC9 0xEF 0xAE PP GG (PP 是緩存器) 這電腦時間設定包裏。
        public string FormatAddress(char style)
        {
            String bytes = null;
            String step_01;
            if (style.ToString().ToUpper() == StringTable.df())
            {
                step_01 = StringTable.dG();
            }
            else
            {
                step_01 = StringTable.dg();
            }
            // Octet0 comes first, then Octet6 down to Octet1, then a freshly computed checksum
            // rather than the stored Checksum field; this matches the octet order ParseAddress
            // reads.
            bytes = String.Format(step_01,
                                  Octet0.ToString(StringTable.GetString150()),
                                  Octet6.ToString(StringTable.GetString150()),
                                  Octet5.ToString(StringTable.GetString150()),
                                  Octet4.ToString(StringTable.GetString150()),
                                  Octet3.ToString(StringTable.GetString150()),
                                  Octet2.ToString(StringTable.GetString150()),
                                  Octet1.ToString(StringTable.GetString150()),
                                  (GetComputedChecksum().ToString(StringTable.GetString150()))        //檢查碼
                                  );
            return (bytes);
        }

        /// <summary>
        /// Reads fourteen hex characters as seven pairs: the first goes to Octet0 and the rest to
        /// Octet6 down to Octet1, so "0A060504030201" sets Octet0 to 0x0A, Octet6 to 0x06 and
        /// Octet1 to 0x01. Shorter text makes Substring throw, a non-hex pair throws
        /// FormatException, and characters after the fourteenth are ignored.
        /// </summary>
        public void ParseAddress(string text)
        {
            //順序反轉4及7不變
            this.Octet0 = Byte.Parse(text.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            this.Octet6 = Byte.Parse(text.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            this.Octet5 = Byte.Parse(text.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            this.Octet4 = Byte.Parse(text.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            this.Octet3 = Byte.Parse(text.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);
            this.Octet2 = Byte.Parse(text.Substring(10, 2), System.Globalization.NumberStyles.HexNumber);
            this.Octet1 = Byte.Parse(text.Substring(12, 2), System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Copies indexes 0 to 6 straight across with no reversal, unlike ParseAddress; the array
        /// needs at least seven elements or indexing throws, and extra elements are ignored.
        /// </summary>
        public void LoadOctets(byte[] octets)
        {
            this.Octet0 = octets[0];
            this.Octet6 = octets[6];
            this.Octet5 = octets[5];
            this.Octet4 = octets[4];
            this.Octet3 = octets[3];
            this.Octet2 = octets[2];
            this.Octet1 = octets[1];
        }

        public bool IsEmpty()
        {
            int sum = this.bits.Data + Octet0 + Octet1 + Octet2 + Octet3 + Octet4 + Octet5 + Octet6 + Checksum;
            return sum == 0;
        }

        public void Reset()
        {
            // Zeroing the BitVector32 also clears Octet0 to Octet2, since they share its upper
            // bytes; the next line clears them again along with the rest.
            bits = new BitVector32(0);
            Octet0 = 0; Octet1 = 0; Octet2 = 0; Octet3 = 0; Octet4 = 0; Octet5 = 0; Octet6 = 0; Checksum = 0;
        }
        #endregion
    }
}

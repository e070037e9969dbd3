/*
 * Lays out a ten-byte packet header in explicit layout: a flag byte decoded through BitVector32
 * sections, then identifier, category, length, priority, tag and a two-byte checksum. The struct
 * is turned into raw bytes by marshalling. The sections are built once in the static constructor,
 * and several cover the same bits, so different getters give different readings of one flag byte.
 * No field is validated, and the checksum is only stored here, never computed.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace App.Remote
{
    /// <summary>
    /// Control::是MARSHAL控制方式，傳送的封包起始碼。
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct PackedHeader
    {
        /// <summary>
        /// Spans offsets 0 to 3, and its upper three bytes share storage with Identifier and
        /// Category. Every section lies within bits 0 to 7, so flag setters never change those
        /// fields.
        /// </summary>
        [FieldOffset(0)]
        private BitVector32 bits;
        [FieldOffset(1)]
        internal UInt16 Identifier;    //SrcCode::來源景位碼
        [FieldOffset(3)]
        internal byte Category;    //SrcLocate::來源景位
        [FieldOffset(4)]
        internal UInt16 Length;    //DestCode::目的景位碼
        [FieldOffset(6)]
        internal byte Priority;    //DestLocate::目的景位
        [FieldOffset(7)]
        internal byte Tag;    //CurrentUnit::目前封包號碼
        /// <summary>
        /// Occupies offsets 8 and 9, which gives the struct its ten-byte marshalled size.
        /// </summary>
        [FieldOffset(8)]
        internal UInt16 Checksum;    //ResendLocate::1重送封包從有缺最前的數值開始 99：重送完當次要求封包的數據

        private static readonly BitVector32.Section modeSection;
        private static readonly BitVector32.Section enabledSection;
        private static readonly BitVector32.Section linkSection;
        private static readonly BitVector32.Section lockedSection;
        private static readonly BitVector32.Section levelSection;
        private static readonly BitVector32.Section relaySection;
        private static readonly BitVector32.Section versionSection;
        private static readonly BitVector32.Section routeSection;
        private static readonly BitVector32.Section scopeSection;

        static PackedHeader()
        {
            // Version takes bits 0 to 2 (maximum 7) and mode takes bits 0 to 1, so SetVersion also
            // rewrites the mode and enabled bits.
            versionSection = BitVector32.CreateSection((Int16)7);
            modeSection = BitVector32.CreateSection((Int16)2);
            // Each chained section starts right after the previous one: enabled is bit 2, link bit
            // 3, locked bit 4, level bits 5 to 6, and relay bit 7.
            enabledSection = BitVector32.CreateSection((Int16)1, modeSection);
            linkSection = BitVector32.CreateSection((Int16)1, enabledSection);
            lockedSection = BitVector32.CreateSection((Int16)1, linkSection);
            levelSection = BitVector32.CreateSection((Int16)2, lockedSection);
            relaySection = BitVector32.CreateSection((Int16)1, levelSection);
            // Route (bits 3 to 4) and scope (bits 5 to 6) restart after the enabled section, so
            // they overlay link plus locked and level; they have getters only.
            routeSection = BitVector32.CreateSection((Int16)2, enabledSection);
            scopeSection = BitVector32.CreateSection((Int16)2, routeSection);
        }

        #region property
        //CodeType::是封包的類型
        public byte GetVersion()
        {
            return ((byte)(this.bits[versionSection]));
        }

        public void SetVersion(byte value)
        {
            // The section setter masks the value, so SetVersion(9) stores 1.
            this.bits[versionSection] = (int)value;
        }

        //Priority::是封包的優先級,內向砍外向
        public Channel GetMode()
        {
            // Reads only bits 0 and 1, giving 0 to 3 whatever bit 2 holds.
            return ((Channel)(this.bits[modeSection]));
        }

        public void SetMode(Channel value)
        {
            this.bits[modeSection] = (int)value;
        }

        //ResetCode::是[1]表示重送的封包
        public bool GetEnabled()
        {
            return (Convert.ToBoolean(this.bits[enabledSection]));
        }

        public void SetEnabled(bool value)
        {
            this.bits[enabledSection] = (value ? 1 : 0);
        }

        //LinkCode::是[1]表示是鏈結封包
        public bool GetLinked()
        {
            return (Convert.ToBoolean(this.bits[linkSection]));
        }

        public void SetLinked(bool value)
        {
            this.bits[linkSection] = (value ? 1 : 0);
        }

        //FirstCode::是[1]表示控制此次封包中的最後封包要啟動封包編修
        public bool GetLocked()
        {
            return (Convert.ToBoolean(this.bits[lockedSection]));
        }

        public void SetLocked(bool value)
        {
            this.bits[lockedSection] = (value ? 1 : 0);
        }

        //Expand::封包擴充[8bit][256byte]
        public byte GetLevel()
        {
            return ((byte)(this.bits[levelSection]));
        }

        public void SetLevel(byte value)
        {
            // Level is two bits wide, so values above 3 lose their high bits; for example, 6 is
            // stored as 2.
            this.bits[levelSection] = (int)value;
        }

        //Resend::是[1]表示重送封包已全部重送說明是用url要求的，有時候重送封包也是一種特殊的url要求
        public bool GetRelay()
        {
            return (Convert.ToBoolean(this.bits[relaySection]));
        }

        public void SetRelay(bool value)
        {
            this.bits[relaySection] = (value ? 1 : 0);
        }

        /// <summary>
        /// The link bit (SetLinked) marks the last entry of a patrol circuit.
        /// </summary>
        public bool IsActive()
        {
            return GetLinked();
        }

        public RemoteMode GetRoute()
        {
            // Returns link as the low bit and locked as the high bit, so link set with locked
            // clear gives 1.
            return ((RemoteMode)(this.bits[routeSection]));
        }

        public Phase GetScope()
        {
            // Shares bits 5 and 6 with GetLevel, so this returns the same number cast to Phase.
            return ((Phase)(this.bits[scopeSection]));
        }

        //SrcCode::是來源主機代碼
        public UInt16 GetIdentifier()
        {
            return (Identifier);
        }

        public void SetIdentifier(UInt16 value)
        {
            Identifier = value;
        }

        //SrcLocate::是來源主機工作景位
        public byte GetCategory()
        {
            return (Category);
        }

        public void SetCategory(byte value)
        {
            Category = value;
        }

        //DestCode::是目的主機代碼
        public UInt16 GetLength()
        {
            return (Length);
        }

        public void SetLength(UInt16 value)
        {
            Length = value;
        }

        //DestLocate::是目的主機工作景位
        public byte GetPriority()
        {
            return (Priority);
        }

        public void SetPriority(byte value)
        {
            Priority = value;
        }

        //CurrentUnit::是目前封包號碼，起始號碼是1
        public byte GetTag()
        {
            return (Tag);
        }

        public void SetTag(byte value)
        {
            Tag = value;
        }

        //ResendLocate::是要重送封包的起始號碼[2byte]資料序號
        public UInt16 GetChecksum()
        {
            return (Checksum);
        }

        public void SetChecksum(UInt16 value)
        {
            Checksum = value;
        }
        #endregion
        #region Method
        public static implicit operator byte[](PackedHeader header)
        {
            // Produces ten bytes in field-offset order, with the two-byte fields in the running
            // platform's byte order.
            Int32 size = Marshal.SizeOf(header);    //marshal.sizeof傳回非託管到託明態的大小
            byte[] bytes = new byte[size];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(header, handle.AddrOfPinnedObject(), false);//將結構轉換到指標
            // The returned array is a separate snapshot, so later setter calls do not change it.
            handle.Free();
            return (bytes);
        }
        #endregion
    }
}

/*
 * Holds an ordered list of uint values as a data block whose element count is kept by the base
 * class. Write stores the list length as that count before calling base.Write. Reading pulls
 * exactly that many values from the stream through BinaryIo and replaces the old contents. The
 * checksum chains each value's bytes onto a seed supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using App.Monitoring;
using App.Usb;

namespace App.Protocol
{
    public class UintSequence : DataBlockBase
    {
        private List<uint> values;
        public UintSequence(MonitorCommand command)
            : base(command)
        {
            this.values = new List<uint>();
            this.values.Clear();
        }
        /// <summary>
        /// Without arguments the block uses MonitorCommand.Checksum as its command.
        /// </summary>
        public UintSequence()
            : this(MonitorCommand.Checksum)
        {
        }
        ~UintSequence()
        {
        }
        /// <summary>
        /// 리스트에 숫자를 추가
        /// </summary>
        public void Append(uint value)
        {
            this.values.Add(value);
        }
        /// <summary>
        /// 해당 위치의 리스트 값 반환
        /// </summary>
        public uint ItemAt(int index)
        {
            return this.values[index];
        }
        /// <summary>
        /// 특정항목을 삭제
        /// </summary>
        public void Remove(uint value)
        {
            // Removes only the first element equal to value rather than an index, and does nothing
            // if the value is absent.
            this.values.Remove(value);
        }
        /// <summary>
        /// 항목 개수 반환
        /// </summary>
        public int GetCount()
        {
            return this.values.Count;
        }
        /// <summary>
        /// 우선 전체를 Empty상태로 만들고 전체 항목을 지운다.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            values.RemoveRange(0, this.values.Count);
        }
        protected override bool Transfer(Stream stream, bool reading)
        {
            bool flag = true;
            uint zero = 0;

            try
            {
                if (reading)
                {
                    // Old contents are discarded so that after a read the list holds only values
                    // from the stream.
                    this.values.RemoveRange(0, this.values.Count);
                    // base.GetCount is the expected count, so a count of 3 means three 4-byte
                    // reads, and the loop stops at the first failed read.
                    for (int i = 0; i < base.GetCount() && flag != false; i++)
                    {
                        if (BinaryIo.Transfer(ref zero, stream, reading))
                        {
                            this.values.Add(zero);
                        }
                        else
                        {
                            flag = false;
                        }
                    }
                    // Success needs exactly the expected number of values, so reading 2 of 3
                    // returns false but leaves those 2 in the list.
                    flag = (this.values.Count == base.GetCount()) ? true : false;
                }
                else
                {
                    // Writing emits the values in list order and stops at the first failed write;
                    // no count is written here.
                    for (int i = 0; i < this.values.Count && flag != false; i++)
                    {
                        zero = this.values[i];
                        flag = BinaryIo.Transfer(ref zero, stream, reading);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during the transfer is reported as false instead of being thrown.
                flag = false;
            }

            return flag;
        }
        protected override ushort ComputeChecksum(ushort seed)
        {
            ushort num = seed;
            for (int i = 0; i < this.values.Count; i++)
            {
                // Each value adds its 4 bytes, in the machine byte order that BitConverter uses,
                // to the running checksum.
                num = Checksum.Compute(num, BitConverter.GetBytes(this.values[i]), Marshal.SizeOf(this.values[i].GetType()));
            }
            return num;
        }
        public override void Write()
        {
            // The count is stored before base.Write runs, and the ushort cast wraps past
            // 65535, so 65536 items are recorded as 0.
            this.SetCount((ushort)this.values.Count);
            base.Write();
        }
    }
}

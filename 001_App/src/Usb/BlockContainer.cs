using System.Collections.Generic;
using System.IO;
using App.Messages;
using App.Settings;

namespace App.Usb
{
    /// <summary>
    /// The header and the memory blocks of one collector download. Save writes the header, then
    /// each block (address, length, data) in the order received.
    /// </summary>
    public class BlockContainer
    {
        private DataHeader header;
        private List<DataBlock> blocks = new List<DataBlock>();

        public DataHeader GetHeader() { return this.header; }
        public void SetHeader(DataHeader value) { this.header = value; }
        public List<DataBlock> GetBlocks() { return this.blocks; }

        public void Save(Stream stream)
        {
            FrameWriter writer = new FrameWriter(stream);
            this.header.WriteTo(writer);
            foreach (DataBlock block in this.blocks)
            {
                block.WriteTo(writer);
            }
        }
    }
}

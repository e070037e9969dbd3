using App.Remote;

namespace App.Messages
{
    /// <summary>
    /// One memory block of a collector download: a 16-bit address, a 16-bit length, the data.
    /// </summary>
    public struct DataBlock
    {
        public uint Address;
        public byte[] Data;

        public void WriteTo(IRemoteSink sink)
        {
            sink.Write((ushort)this.Address);
            sink.Write((ushort)this.Data.Length);
            sink.Write(this.Data, this.Data.Length);
        }

        public void ReadFrom(IRemoteSink sink)
        {
            this.Address = sink.ReadUInt16();
            this.Data = sink.ReadBytes(sink.ReadUInt16());
        }
    }
}

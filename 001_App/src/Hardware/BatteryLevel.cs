using System;
using App.Protocol;
using App.Remote;
using App.Settings;

namespace App.Hardware
{
    /// <summary>
    /// Battery level of a reader, kept as the reader reports it (the code holds no scale to real
    /// volts). Load takes it from a download file, Update from a status read.
    /// </summary>
    public class BatteryLevel : IPacketComparable
    {
        private double volts;

        public double GetVolts() { return this.volts; }
        public void SetVolts(double value) { this.volts = value; }

        public void Load(int level, DataHeader header)
        {
            this.volts = level;
        }

        public void Update(byte level, DataHeader header)
        {
            this.volts = level;
        }

        public void WriteTo(IRemoteSink sink)
        {
            sink.Write((ushort)this.volts);
        }

        public void ReadFrom(IRemoteSink sink)
        {
            this.volts = sink.ReadUInt16();
        }

        public int CompareTo(object obj)
        {
            return this.volts.CompareTo(((BatteryLevel)obj).volts);
        }
    }
}

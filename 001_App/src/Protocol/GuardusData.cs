using System;
using System.IO;
using App.Devices;
using App.Hardware;
using App.Usb;

namespace App.Protocol
{
    /// <summary>
    /// Base of the download files (GuardusFile, Device) and the device image (DocumentFile): the content that the subclass transfers,
    /// then the download footer (DownloadFile). The layouts are not in the code and were chosen
    /// here: a marker word, then the parts through BinaryIo and RecordList.
    /// </summary>
    public abstract class GuardusData : IDataSource
    {
        private DownloadFile footer = new DownloadFile();

        public DownloadFile GetFooter() { return this.footer; }
        public void SetFooter(DownloadFile value) { this.footer = value; }

        /// <summary>
        /// Copies the content from the stream (reading = true) or to it; false when the stream
        /// holds no such file.
        /// </summary>
        protected abstract bool Transfer(Stream stream, bool reading);

        public bool Save(Stream stream)
        {
            try
            {
                if (!this.Transfer(stream, false))
                    return false;
                byte[] footerBytes = (byte[])this.footer;
                stream.Write(footerBytes, 0, footerBytes.Length);
                stream.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Load(Stream stream)
        {
            try
            {
                this.footer = new DownloadFile();
                if (!this.Transfer(stream, true))
                    return false;
                // The footer is optional: a file without one keeps an empty footer.
                if (stream.CanSeek && stream.Position < stream.Length)
                    this.footer.ReadFrom(stream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool LoadFile(string path)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    return this.Load(stream);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SaveFile(string path)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    return this.Save(stream);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Base of the items of those files, kept in RecordList blocks: the block checksum folds each
    /// item as Transfer writes it.
    /// </summary>
    public abstract class GuardusItem : IDeviceCommands
    {
        public abstract bool Transfer(Stream stream, bool reading);

        public ushort WriteTo(ushort seed)
        {
            MemoryStream buffer = new MemoryStream();
            this.Transfer(buffer, false);
            return Checksum.Compute(seed, buffer.GetBuffer(), (int)buffer.Length);
        }

        public void Reset() { }
        public void Finish() { }
        public bool MatchesId(uint id) { return false; }

        /// <summary>
        /// A serial as its 8 bytes.
        /// </summary>
        protected static bool Transfer(ref DeviceSerial serial, Stream stream, bool reading)
        {
            byte[] data = (byte[])serial;
            bool result = BinaryIo.Transfer(ref data, stream, reading);
            serial = (DeviceSerial)data;
            return result;
        }
    }
}

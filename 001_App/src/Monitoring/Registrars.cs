using System;
using System.IO;
using App.Commands;
using App.Devices;
using App.Files;
using App.Hardware;
using App.Messages;
using App.Remote;
using App.Settings;
using App.Usb;
using ApplicationConfig;

namespace App.Monitoring
{
    /// <summary>
    /// Downloads the reader an interface has found into a file under PathDownload: its memory,
    /// then the download footer (the reader's header, the interface, the time); then sets its
    /// clock and clears it as the config says. Completed gets the download's journal record and
    /// its code; nothing is done while the interface has no reader.
    /// </summary>
    public class InterfaceRegistrar
    {
        private const int Timeout = 1000;
        public EventHandler Completed;

        public void Register(IMonitor monitor)
        {
            ItemRecord item = monitor.Connection.Item;
            if (item.Status != IRemoteDevice.StateConnected)
            {
                return;
            }
            CollectorDevice journal = Journal(item);
            try
            {
                // The serial reader reads its memory in one transfer; the others block by block.
                IUsbDevice reader = monitor.Info();
                SerialReader pipe = reader as SerialReader;
                CConfigCommCenter config = AppContext.Get().CommCenter;
                DataHeader header = new DataHeader();
                byte[] data = new byte[reader.Buffer()];
                int length = data.Length;
                if (!reader.TryReadLicense(ref header, Timeout) || !(pipe != null ? pipe.TryReadBlob(ref data, out length, Timeout) : reader.LegacyReceiveBlock(0, ref data, 0, (ushort)length, Timeout)))
                {
                    throw new Exception();
                }
                journal.SetSerial(header.GetSerial());
                DownloadFile footer = new DownloadFile();
                footer.GuardusId = header;
                footer.InterfaceCode = (uint)item.Kind;
                footer.InterfaceDateTime = DateTime.Now;
                byte[] trailer = (byte[])footer;
                Array.Resize(ref data, length + trailer.Length);
                trailer.CopyTo(data, length);
                string path;
                if (ProtocolUtilities.SaveFile(data, data.Length, config.PathDownload, string.Empty, header.GetSerial().ToString(), out path))
                {
                    journal.SetEndpointName(Path.GetFileName(path));
                    journal.SetStatus(ReaderStatus.Finished);
                    if (config.SetGuardusClock)
                    {
                        reader.TrySetTimestamp(DateTime.Now, Flag.System, Timeout);
                    }
                    if (config.ClearGuardusData)
                    {
                        reader.LegacyAcknowledge(Timeout);
                    }
                }
            }
            catch (Exception)
            {
            }
            Raise(this.Completed, this, journal);
        }

        internal static CollectorDevice Journal(ItemRecord item)
        {
            CollectorDevice journal = new CollectorDevice();
            journal.Reset();
            journal.SetCode(EventRelay.NextCode());
            journal.SetKind(item.Kind);
            journal.SetNumericId(item.NumericId);
            journal.SetHostName(Environment.MachineName);
            journal.SetTimestamp(DateTime.Now);
            journal.SetStatus(ReaderStatus.Failed);
            return journal;
        }

        internal static void Raise(EventHandler handler, object sender, CollectorDevice journal)
        {
            if (handler != null)
            {
                handler(sender, new ValueEventArgs(new object[] { journal, journal.GetCode() }));
            }
        }
    }

    /// <summary>
    /// Takes the download off a collector drive: every file beside its marker file moves to
    /// PathDownload, or to PathUnlicenced when the registry holds no licence (identity) for the
    /// collector.
    /// </summary>
    public class CollectorRegistrar
    {
        public EventHandler Completed;

        public void Register(UsbKeyDevice device)
        {
            ItemRecord item = device.Connection.Item;
            if (item.Status != IRemoteDevice.StateConnected)
            {
                return;
            }
            CollectorDevice journal = InterfaceRegistrar.Journal(item);
            UsbKeyDevice.LicenseRecord record = device.GetLicenseRecord();
            string target = AppContext.Get().CommCenter.PathDownload;
            try
            {
                journal.SetSerial(record.GetKeyBlock());
            }
            catch (Exception)
            {
                target = AppContext.Get().CommCenter.PathUnlicenced;
            }
            try
            {
                Directory.CreateDirectory(target);
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(record.GetPath())))
                {
                    if (Path.GetFileName(file) != Path.GetFileName(record.GetPath()) && ProtocolUtilities.MoveFileUnique(file, Path.Combine(target, Path.GetFileName(file))))
                    {
                        journal.SetEndpointName(Path.GetFileName(file));
                        journal.SetStatus(ReaderStatus.Finished);
                    }
                }
            }
            catch (Exception)
            {
            }
            InterfaceRegistrar.Raise(this.Completed, this, journal);
        }
    }
}

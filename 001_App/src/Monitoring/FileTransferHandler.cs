using System;
using System.IO;
using System.Net.Sockets;
using App.Commands;
using App.Devices;
using App.Messages;
using App.Protocol;
using App.Remote;
using App.Usb;

namespace App.Monitoring
{
    /// <summary>
    /// A download interface on a TCP port whose peers send files in the FTP protocol type of the
    /// control frames: after Authentic, CreateFile (the file name), WriteData (its bytes, in as
    /// many frames as needed) and CloseFile, which saves the file under PathDownload; StateChanged
    /// then gets the download's journal record. This one takes the files of the GPS trackers.
    /// </summary>
    public class FileTransferHandler : ServerControllerBase
    {
        private const ushort CreateFile = 101;
        private const ushort WriteData = 102;
        private const ushort CloseFile = 103;

        public FileTransferHandler() : this(DeviceKind.PersonalTrackerGPS)
        {
        }

        protected FileTransferHandler(DeviceKind kind)
        {
            MessageHeader header = GetOptions();
            header.SetKind(kind);
            header.SetName(kind.ToString());
            header.SetFirmware(FirmwareVersion.Unknown);
            SetOptions(header);
            ItemRecord record = GetContext();
            record.Kind = kind;
            record.Name = record.Description = kind.ToString();
            record.Status = IRemoteDevice.StateOk;
            SetContext(record);
        }

        protected override void ClientAccepted(ref Socket socket)
        {
            RemoteEndpoint endpoint = new RemoteEndpoint(socket);
            endpoint.Delay(10000);
            Receiver receiver = new Receiver(this);
            receiver.SetConnection(endpoint);
            receiver.Start();
        }

        /// <summary>
        /// One peer's files; a reply's result code is 0 when the command was done.
        /// </summary>
        private class Receiver : Connection
        {
            private FileTransferHandler owner;
            private MemoryStream data;
            private string name;

            public Receiver(FileTransferHandler owner)
            {
                this.owner = owner;
            }

            public override bool ProcessCommand()
            {
                bool done = true;
                switch (this.CommandCode)
                {
                    case CreateFile:
                        this.name = Path.GetFileName(this.ReadString());
                        this.data = new MemoryStream();
                        break;
                    case WriteData:
                        byte[] bytes = this.ToArray();
                        done = this.data != null;
                        if (done)
                        {
                            this.data.Write(bytes, 0, bytes.Length);
                        }
                        break;
                    case CloseFile:
                        done = this.data != null && this.Save();
                        this.data = null;
                        break;
                    default:
                        return base.ProcessCommand();
                }
                this.SetResultCode(done ? (byte)0 : (byte)ProtocolError.Unknown);
                this.SendReply();
                return done;
            }

            private bool Save()
            {
                CollectorDevice journal = InterfaceRegistrar.Journal(this.owner.GetContext());
                string path;
                bool saved = ProtocolUtilities.SaveFile(this.data.ToArray(), (int)this.data.Length, AppContext.Get().CommCenter.PathDownload, string.Empty, this.name, out path);
                if (saved)
                {
                    journal.SetEndpointName(Path.GetFileName(path));
                    journal.SetStatus(ReaderStatus.Finished);
                }
                InterfaceRegistrar.Raise(this.owner.StateChanged, this.owner, journal);
                return saved;
            }
        }
    }
}

/*
 * Runs one GPRS collector transfer and reports progress through StatusChanged. RunSession wires a
 * GprsCollector to four callbacks and waits while the collector delivers a header (HandleHeader),
 * data blocks (HandleBlock) and status requests (FinishDownload), each of which saves the blocks
 * gathered so far as one file. End of transmission ends the wait. The callbacks share the block
 * container, progress tracker, file counter and result code, so a header must be stored before the
 * first block is recorded. If the connection is still ready after the wait, one stored file is
 * sent back to the device. ChannelLimits clamps size and retry values, and ActionDispatcher
 * answers or sends two request kinds.
 */
using System;
using System.IO;
using System.Threading;

using App.Commands;
using App.Devices;
using App.Hardware;
using App.Messages;
using App.Monitoring;
using App.Protocol;
using App.Remote;
using App.Resources2;
using App.Settings;

namespace App.Usb
{
    /// <summary>
    /// Each property setter clamps into a fixed range, but the constructor stores its arguments as
    /// given. Only values assigned through the properties are certain to be in range.
    /// </summary>
    public struct ChannelLimits
    {
        public ushort MaxSize
        {
            get
            {
                return maxSize;
            }
            set
            {
                // Clamps to 0x190..0xFA0 (400..4000): 100 becomes 400, 5000 becomes 4000, and 1000
                // is kept.
                maxSize = value < 0x0190 ? (ushort) 0x190 : ( value > 0x0FA0 ? (ushort) 0x0FA0 : value );
            }
        }
        public ushort MinSize
        {
            get
            {
                return minSize;
            }
            set
            {
                // Clamps to 0x0A..0x1F4 (10..500): 3 becomes 10 and 600 becomes 500.
                minSize = value < 0x0A ? (ushort) 0x0A : ( value > 0x01F4 ? (ushort) 0x01F4 : value );
            }
        }
        public ushort MaxRetries
        {
            get
            {
                return maxRetries;
            }
            set
            {
                // Caps at 0x1F4 (500), so an assignment of 600 stores 500.
                maxRetries = value < 0 ? (ushort) 0 : ( value > 0x01F4 ? (ushort) 0x01F4 : value );
            }
        }
        public ChannelLimits(ushort maxSize, ushort minSize, ushort maxRetries)
        {
            this.maxSize = maxSize;
            this.minSize = minSize;
            this.maxRetries = maxRetries;
        }

        private ushort maxSize;
        private ushort minSize;
        private ushort maxRetries;
    }//ChannelLimits

    public class ActionDispatcher : Connection
    {
        private const byte ProtocolVersion = 1;

        public UsbSpeed CurrentAction
        {
            get
            {
                return (UsbSpeed)CommandCode;
            }
            set
            {
                // Only the low byte of the action is kept, so a value of 0x0105 is stored as 0x05.
                this.CommandCode = (ushort) (byte) (ushort) value;
            }
        }

        /// <summary>
        /// Callers assign these providers. Each one supplies the result code sent back for one
        /// request kind.
        /// </summary>
        public delegate UsbErrorCode FirstResultProvider();
        public FirstResultProvider FirstProvider;

        public delegate UsbErrorCode SecondResultProvider();
        public SecondResultProvider SecondProvider;

        
        public ActionDispatcher()
            : base()
        {
            JobType = Sequence.ActionRequest;
            this.SetVersion(ProtocolVersion);
        }

        public bool TrySetAction(UsbSpeed action)
        {
            return this.SendCommand((ushort)action);
        }

        public void SetResult(UsbErrorCode value)
        {
            this.SetResultCode((byte)value);
        }

        public UsbErrorCode GetResult()
        {
            return (UsbErrorCode)GetResultCode();
        }

        /// <summary>
        /// Dispatches on the received command code: the two recognised requests are answered here
        /// and everything else goes to the base handler. It returns true on every branch, whatever
        /// the handler or base call does.
        /// </summary>
        public override bool ProcessCommand()
        {

            switch (CurrentAction)
            {
                case UsbSpeed.PasswordRequest:
                    HandleFirstAction();
                    break;

                case UsbSpeed.DateRequest:
                    HandleSecondAction();
                    break;

                default:
                    base.ProcessCommand();
                    break;
            }
            return true;
        }//ProcessCommand()

        /// <summary>
        /// An unset provider still produces a reply, carrying UnknownError, so the requester always
        /// gets an answer.
        /// </summary>
        private void HandleFirstAction()
        {
            if (FirstProvider != null)
                SetResult(FirstProvider());
            else
                SetResult(UsbErrorCode.UnknownError);
            SendReply();
        }

        private void HandleSecondAction()
        {
            if (SecondProvider != null)
                SetResult(SecondProvider());
            else
                SetResult(UsbErrorCode.UnknownError);
            SendReply();
        }

        /// <summary>
        /// Clears the buffer before sending so a stale result code is not read back. Short-circuit
        /// evaluation means the result is checked only after the send succeeds.
        /// </summary>
        public bool IsFirstActionSucceeded()
        {
            ResetBuffer();
            return TrySetAction(UsbSpeed.PasswordRequest) && GetResult() == UsbErrorCode.NoError;
        }

        public bool IsSecondActionSucceeded()
        {
            ResetBuffer();
            return TrySetAction(UsbSpeed.DateRequest) && GetResult() == UsbErrorCode.NoError;
        }
    }//ActionDispatcher

    internal class FileUploadSession : ScheduledSessionBase
    {
        public System.EventHandler StatusChanged;

        public void RaiseStatusChanged()
        {
            // Sends the tracker itself and its code. OnStatusChanged below puts caller data, such
            // as the device record, in the first slot instead.
            if (StatusChanged != null)
                StatusChanged(this, new ValueEventArgs(new object[] { this.GetStatus(), this.GetStatus().Code }));
        }

        public void OnStatusChanged(object data)
        {
            /// raising event
            if (StatusChanged != null)
                StatusChanged(this, new ValueEventArgs(new object[] { data, this.GetStatus().Code }));
        }

        #region Data

        private BlockContainer blocks;
        private RemoteEndpoint owner;
        /// <summary>
        /// Shared response code. HandleBlock and FinishDownload return it unchanged on success, so
        /// once a step sets Error, later calls keep reporting Error until HandleHeader or
        /// RunSession sets Ok again.
        /// </summary>
        private IChannelControl.ResponseCode result;

        private string filePath;
        private string secondaryPath;

        private string remotePath;

        private string remoteName;

        private bool secondaryEnabled;

        private GprsCollector.ResultCode transferResult;
        private SessionState sessionState;
        private ProgressTracker progress;
        private CollectorDevice device;

        private int fileCount;
        private string endpointName;
        /// <summary>
        /// Set by HandleEndOfTransmission to end RunSession's wait loop. Nothing in this class
        /// clears it, so a session object runs its loop once.
        /// </summary>
        private bool stopRequested;

        /// <summary>
        /// Progress scale: each saved file is worth 100 units, so RunSession sets Maximum to 50 ×
        /// 100 = 5000.
        /// </summary>
        private static readonly int MaxFiles = 50;
        private static readonly int ProgressPerFile = 100;

        #endregion Data

        [System.Runtime.CompilerServices.SpecialName]
        public RemoteEndpoint GetOwner()
        {
            return owner;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOwner(RemoteEndpoint value)
        {
            owner = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetSecondaryEnabled()
        {
            return secondaryEnabled;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSecondaryEnabled(bool value)
        {
            secondaryEnabled = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetRemoteName()
        {
            return remoteName;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetRemoteName(string value)
        {
            remoteName = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public GprsCollector.ResultCode GetTransferResult()
        {
            return transferResult;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTransferResult(GprsCollector.ResultCode value)
        {
            transferResult = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public SessionState GetSessionState()
        {
            return sessionState;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSessionState(SessionState value)
        {
            sessionState = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public ProgressTracker GetStatus()
        {
            return progress;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetStatus(ProgressTracker value)
        {
            progress = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetEndpointName()
        {
            return endpointName;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetEndpointName(string value)
        {
            endpointName = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetFilePath()
        {
            return filePath;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetFilePath(string value)
        {
            filePath = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSecondaryPath(string value)
        {
            secondaryPath = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetSecondaryPath()
        {
            return secondaryPath;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetRemotePath(string value)
        {
            remotePath = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetRemotePath()
        {
            return remotePath;
        }//GetRemotePath()

        /// <summary>
        /// Builds a fresh device record from the tracker and the current header's serial, so a
        /// header must already be stored. LogEvent later updates this same record.
        /// </summary>
        protected void RecordEvent()
        {
            device = default(CollectorDevice);
            device.Reset();
            device.SetCode( progress.Code );
            device.SetKind( progress.Kind );
            device.SetNumericId( progress.NumericId );
            device.SetHostName( progress.GetHostName );
            device.SetModem( ModemKind.Gprs );
            device.SetStatus( ReaderStatus.Downloading );
            device.SetSerial( blocks.GetHeader().GetSerial() );
            OnStatusChanged( device );
        }//RecordEvent()

        /// <summary>
        /// Updates the record built by RecordEvent rather than building a new one, so it keeps that
        /// file's code, serial and host fields. Progress is always set to 100.
        /// </summary>
        protected void LogEvent(ReaderStatus state, string message)
        {
            device.SetTimestamp(DateTime.Now);
            device.SetEndpointName(GetEndpointName());
            device.SetStatus(state);
            device.SetProgress(100);
            device.SetMessage(message);
            OnStatusChanged(device);
        }//LogEvent()

        /// <summary>
        /// Resets the file counter and progress before storing the header, and sets result to Ok
        /// only if every step succeeds.
        /// </summary>
        public IChannelControl.ResponseCode HandleHeader(object packet)
        {
            try
            {
                fileCount = 0;
                progress.Current = 0;
                progress.Status = IRemoteDevice.Downloading;

                /// raising event
                RaiseStatusChanged();

                blocks.SetHeader((DataHeader)packet);

                result = IChannelControl.ResponseCode.Ok;
            }
            catch (Exception)
            {
                result = IChannelControl.ResponseCode.Error;
            }

            return result;
        }//HandleHeader()

        public IChannelControl.ResponseCode HandleBlock(object data)
        {
            try
            {
                // The block list is empty after a save, so a first block with fileCount > 0 marks
                // the second or later file. That file gets a new event code. The first file uses
                // the code set in RunSession. Every file gets a new record.
                if (blocks.GetBlocks().Count == 0)
                {
                    if (fileCount > 0)
                        progress.Code = EventRelay.NextCode();
                    RecordEvent();
                }

                blocks.GetBlocks().Add((DataBlock)data);
                // Each block adds one unit. FinishDownload later overwrites the count with the
                // per-file total.
                progress.Current = progress.Current + 1;

                /// raising event
                RaiseStatusChanged();
            }
            catch (Exception)
            {
                result = IChannelControl.ResponseCode.Error;
            }

            return result;
        }//HandleBlock()

        public IChannelControl.ResponseCode FinishDownload(out GprsCollector.ResultCode status)
        {
            // The out status is copied from transferResult before the save, so a failed save does
            // not change it.
            status = transferResult;

            try
            {
                byte[] content;
                string savedFile;

                MemoryStream stream = new MemoryStream();
                blocks.Save((Stream)stream);
                // Clearing the list makes the next HandleBlock see an empty container and start a
                // new record with a new event code.
                blocks.GetBlocks().Clear();
                stream.Flush();
                content = stream.ToArray();
                stream.Close();

                bool encrypt = false;
                DataHeader header = blocks.GetHeader();
                // Files from any model other than CollectorGPRS are saved encrypted and with a
                // different file-type string. CollectorGPRS files are saved plain.
                if (header.GetModel() != GuardusModel.CollectorGPRS)
                    encrypt = true;

                ProtocolUtilities.SaveFileWithEncryption(content, content.Length, filePath, encrypt ? StringTable.GetString219() : StringTable.GprsFileType(), 
                    blocks.GetHeader().GetSerial().Format('F'), encrypt, out savedFile);

                fileCount++;
                // Progress jumps to the per-file total regardless of block count: after the second
                // file, Current is 2 × 100 = 200.
                progress.Current = fileCount * ProgressPerFile;

                /// raising event
                RaiseStatusChanged();

                LogEvent(ReaderStatus.Saved, Path.GetFileName(savedFile));
                // The copy under the remote name reuses the same bytes but is always written
                // unencrypted.
                if (GetSecondaryEnabled())
                {
                    ProtocolUtilities.SaveFileWithEncryption(content, content.Length, GetRemoteName(), StringTable.GprsFileType(), blocks.GetHeader().GetSerial().Format('F'), false, out savedFile);
                }
            }
            catch
            {
                result = IChannelControl.ResponseCode.Error;
            }

            return result;
        }//FinishDownload()

        public IChannelControl.ResponseCode HandleEndOfTransmission()
        {
            stopRequested = true;
            return IChannelControl.ResponseCode.Ok;
        }//HandleEndOfTransmission()

        /// <summary>
        /// The parent's socket must be set, because the tracker's name is built from its remote
        /// endpoint text.
        /// </summary>
        public FileUploadSession(RemoteEndpoint parent)
        {
            owner = parent;
            blocks = new BlockContainer();

            FileUploadSession session = this;
            ProgressTracker tracker = new ProgressTracker(DeviceKind.CollectorGPRSv2);
            tracker.Status = IRemoteDevice.Connecting;
            tracker.Name = parent.GetSocket().RemoteEndPoint.ToString();
            session.progress = tracker;
        }//.ctor()

        /// <summary>
        /// Sends one stored file back to the collector, and only for models other than
        /// CollectorGPRS. It uses the header received during this session.
        /// </summary>
        public void UploadPendingFile(GprsCollector collector)
        {
            if (blocks.GetHeader().GetModel() != GuardusModel.CollectorGPRS)
            {
                FileRecord record;
                string fileName;
                Stream stream;
                byte[] data;
                GprsCollector.ResultCode status;

                record = default(FileRecord);
                fileName = ProtocolUtilities.FindNewestValidFile(blocks.GetHeader(), GetSecondaryPath(), GetRemotePath(), false, ref record);

                if (fileName != null)
                {
                    stream = File.OpenRead(fileName);
                    // Only the bytes after the record's data offset are sent: a 1,000-byte file
                    // with offset 64 yields 936 bytes.
                    data = new byte[stream.Length - record.DataOffset()];
                    stream.Position = record.DataOffset();
                    stream.Read(data, 0, data.Length);
                    stream.Close();    

                    status = GprsCollector.ResultCode.Idle;
                    collector.WriteDataHeader(blocks.GetHeader());
                    collector.WriteData(0, data, 0, data.Length);
                    // The file is deleted only if the status read succeeds within the 30000
                    // timeout and reports Idle. Otherwise it stays on disk.
                    if (collector.ReadStatus(30000, ref status) && status == GprsCollector.ResultCode.Idle)
                    {
                        record.SetUploadTime(TimeConverter.ToUInt32(DateTime.Now));
                        if (record.GetArchiveName() != null)
                            record.SetArchiveName(ProtocolUtilities.BuildUniqueFilePath(GetSecondaryPath(), StringTable.GprsFileType(), blocks.GetHeader().GetSerial().Format('F'), StringTable.GetString196()));
                        System.IO.File.Delete(fileName);
                    }
                }

                // For these models, end of transmission is sent whether or not a file was found or
                // accepted.
                collector.SendEndOfTransmission();
            }
        }//UploadPendingFile()

        public void RunSession()
        {
            try
            {
                progress.Status = IRemoteDevice.Connecting;
                progress.Maximum = MaxFiles * ProgressPerFile;
                progress.Current = 0;
                // The first file uses this code. HandleBlock draws new codes for any later files.
                progress.Code = EventRelay.NextCode();

                /// raising event
                RaiseStatusChanged();

                // Setting Ok and Running before the collector starts means the first callbacks
                // return Ok and the wait loop can begin.
                result = IChannelControl.ResponseCode.Ok;
                SetSessionState(SessionState.Running);

                GprsCollector collector = new GprsCollector(owner);
                collector.OnDataBlock = new GprsCollector.DataBlockHandler(this.HandleHeader);
                collector.OnBlockRead = new GprsCollector.DataBlockHandler(this.HandleBlock);
                collector.OnStatusRequest = new GprsCollector.ResultHandler(this.FinishDownload);
                collector.OnEndOfTransmission = new GprsCollector.EndHandler(this.HandleEndOfTransmission);

                collector.Start();

                collector.AddTimedOutHandler(new EventHandler(this.OnTimedOut));

                // Polls once a second. The loop ends on end of transmission, when StopSession
                // changes the state, or when the connection is no longer ready.
                while (!stopRequested && GetSessionState() == SessionState.Running && collector.GetConnection().IsReady())
                {
                    Thread.Sleep(1000);
                }

                collector.Stop();

                // A connection that is no longer ready counts as failure. The throw skips the
                // upload and completion steps and lands in the catch that sets Failed.
                if (!collector.GetConnection().IsReady())
                {
                    throw new Exception();
                }
                else
                {
                    UploadPendingFile(collector);
                    progress.Current = progress.Maximum;
                    RaiseStatusChanged();
                    progress.Status = IRemoteDevice.Completed;
                    RaiseStatusChanged();

                    collector.GetConnection().Closed();

                    SetSessionState(SessionState.Completed);
                    RaiseStatusChanged();
                }
            }
            catch (Exception)
            {
                SetSessionState(SessionState.Failed);
            }
            // Runs after both success and failure, so the owner is closed however the session
            // ended.
            owner.Closed();
        }//RunSession()

        private void OnTimedOut(object sender, EventArgs e)
        {
            if (owner != null)
                owner.Closed();
        }//OnTimedOut()

        public void StopSession()
        {
            // Moving the state away from Running ends RunSession's loop within about a second. If
            // the connection is still ready then, RunSession goes on to the upload and sets
            // Completed, which replaces Stopped.
            SetSessionState(SessionState.Stopped);
            owner.Closed();
            progress.Status = IRemoteDevice.StateOk;
            RaiseStatusChanged();
        }//StopSession()
    }//FileUploadSession
}

/*
 * Implements both ends of a command-and-reply protocol on top of Connection. On the sending side,
 * each Request method resets the shared buffer, writes its arguments, sends a DownloadCommand code
 * through Execute, and treats the call as successful only when the reply status is CM_SUCCESS. On
 * the receiving side, ProcessCommand routes the incoming code to a Handle method. That method
 * reads the arguments back in the same order, asks the IDownloadSessionHost for a status, writes
 * any outputs after it, and calls SendReply. Each Handle method must therefore read exactly what
 * its Request counterpart wrote. ExchangeSerial is the one command answered from a stored serial
 * instead of the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using App.Messages;

using App.Usb;

using App.Settings;
using App.Hardware;
using App.Protocol;
using App.Resources2;

namespace App.Remote {
    public class DownloadSession : Connection {
        /// <summary>
        /// Passed to the base through SetVersion by the constructor that every other constructor
        /// chains to.
        /// </summary>
        const byte IC_VERSION = 1;
        /// <summary>
        /// Serial that HandleExchangeSerial hands out. It is stored by SetSerial and cleared after
        /// each time it is written.
        /// </summary>
        private DeviceSerial deviceSerial;
        /// <summary>
        /// Has no field of its own: it casts base.Handler both ways. A null handler reads back as
        /// null, which every host-backed handler checks. A handler that does not implement
        /// IDownloadSessionHost makes the getter throw InvalidCastException.
        /// </summary>
        public IDownloadSessionHost Host {
            get {
                return ((IDownloadSessionHost)(base.Handler));
            }
            set {
                base.Handler = (Connection.IConnectionHandler)value;
            }
        }
        protected DeviceSerial Serial {
            get {
                return deviceSerial;
            }
            set {
                deviceSerial = value;
            }
        }
        /// <summary>
        /// Casts the host to the base handler type so construction goes through the constructor
        /// that sets the job type and version.
        /// </summary>
        public DownloadSession(IDownloadSessionHost host)
            : this((Connection.IConnectionHandler)host) {
        }
        /// <summary>
        /// Every constructor ends here, so each session is marked Sequence.Live and carries
        /// IC_VERSION before any command is sent.
        /// </summary>
        public DownloadSession(Connection.IConnectionHandler handler)
            : base(handler) {
            base.JobType = Sequence.Live;
            base.SetVersion(IC_VERSION);
        }
        /// <summary>
        /// With no host, every handler except HandleExchangeSerial answers CM_NULL_EVENT until Host
        /// is assigned.
        /// </summary>
        public DownloadSession()
            : this((IDownloadSessionHost)null) {
        }
        /// <summary>
        /// Views the base command code as a DownloadCommand. The setter narrows to a byte; the
        /// defined codes, 201 to 226, all fit in one.
        /// </summary>
        protected DownloadCommand Command {
            get {
                return ((DownloadCommand)(base.CommandCode));
            }
            set {
                base.CommandCode = (byte)value;
            }
        }
        /// <summary>
        /// The status travels as the base result code. DownloadStatus is byte-based, so SetStatus
        /// and GetStatus round-trip it exactly.
        /// </summary>
        protected void SetStatus(DownloadStatus status) {
            this.SetResultCode(((byte)(status)));
        }
        protected DownloadStatus GetStatus() {
            return (DownloadStatus)(base.GetResultCode());
        }
        /// <summary>
        /// Returns whatever SendCommand returns. Request methods read GetStatus only after a true
        /// result and report false otherwise without looking at the status.
        /// </summary>
        public bool Execute(DownloadCommand command) {
            return (this.SendCommand(((ushort)(command))));
        }
        /// <summary>
        /// Field order enterprise, reader and server code, then the program, to-program and schedule
        /// times, is the request layout that HandleSend reads back.
        /// </summary>
        public bool RequestSend(FileRecord record) {
            // Every Request method clears the shared buffer first, so the outgoing payload holds
            // only this call's arguments.
            base.ResetBuffer();

            ((IRemoteSink)this).Write(record.GetEnterpriseCode());
            ((IRemoteSink)this).Write(record.GetReaderCode());
            ((IRemoteSink)this).Write(record.GetServerCode());

            ((IRemoteSink)this).Write(record.GetDateTimeProgram());
            ((IRemoteSink)this).Write(record.GetDateTimeToProgram());
            ((IRemoteSink)this).Write(record.GetDateTimeSchedule());

            // HandleSend reads three UInt16 values and then three UInt32 values, so the getters
            // must write those widths. Any status other than CM_SUCCESS, such as CM_RECUSED, makes
            // this return false.
            if (Execute(DownloadCommand.Send))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }
        /// <summary>
        /// Same layout as RequestSend but without the schedule time. HandleSendRaw reads exactly
        /// these five fields, so the two must change together.
        /// </summary>
        private bool RequestSendRaw(FileRecord record) {
            base.ResetBuffer();

            ((IRemoteSink)this).Write(record.GetEnterpriseCode());
            ((IRemoteSink)this).Write(record.GetReaderCode());
            ((IRemoteSink)this).Write(record.GetServerCode());

            ((IRemoteSink)this).Write(record.GetDateTimeProgram());
            ((IRemoteSink)this).Write(record.GetDateTimeToProgram());

            // The SendRaw code makes the receiver's ProcessCommand choose HandleSendRaw, which
            // expects the five-field layout.
            if (Execute(DownloadCommand.SendRaw))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }
        /// <summary>
        /// Pairs with HandleExchangeSerial, which answers CM_SUCCESS even when it has no valid
        /// serial to write, so the reply may carry only a status.
        /// </summary>
        public bool ExchangeSerial(ref DeviceSerial serial) {
            // Cleared first so the caller's struct holds nothing left over from an earlier call if
            // the exchange fails.
            serial.Clear();

            base.ResetBuffer();

            if (Execute(DownloadCommand.ExchangeSerial) && (this.GetStatus() == DownloadStatus.CM_SUCCESS)) {
                serial.ReadFrom(this);
            }

            // The result comes from the checksum, not the status. When the command fails, the
            // cleared serial is the one checked.
            return (serial.GetChecksum() == serial.ComputeChecksum());
        }

        /// <summary>
        /// The DeviceKind goes out as a ushort, and HandleConnect reads one UInt16 and casts it
        /// back.
        /// </summary>
        public bool RequestConnect(DeviceKind kind) {
            base.ResetBuffer();

            ((IRemoteSink)this).Write(((ushort)(kind)));

            if (Execute(DownloadCommand.Connect))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        /// <summary>
        /// Carries no payload in either direction. True means the host's CurrentId returned
        /// CM_SUCCESS.
        /// </summary>
        public bool RequestCurrentId() {
            base.ResetBuffer();

            if (Execute(DownloadCommand.CurrentId))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        public bool RequestStart2() {
            base.ResetBuffer();

            if (Execute(DownloadCommand.Start2))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        /// <summary>
        /// HandleStandby reads this value back with ReadUInt32 and passes it unchanged to the
        /// host's Standby.
        /// </summary>
        public bool RequestStandby(uint value) {
            base.ResetBuffer();

            ((IRemoteSink)this).Write(value);

            if (Execute(DownloadCommand.Standby))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        public bool RequestStop() {
            base.ResetBuffer();

            if (Execute(DownloadCommand.Stop))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        /// <summary>
        /// The header is converted to bytes and written with its marshalled size.
        /// HandleAuthenticate reads Marshal.SizeOf(typeof(RequestHeader)) bytes, so the struct
        /// layout must match on both ends.
        /// </summary>
        public bool RequestAuthenticate(RequestHeader header) {
            base.ResetBuffer();

            ((IRemoteSink)this).Write((byte[])header, Marshal.SizeOf(header));

            if (Execute(DownloadCommand.Authenticate))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        /// <summary>
        /// Status only: HandleGetActiveTasks writes nothing after the status, so no task data is
        /// read here.
        /// </summary>
        public bool RequestActiveTasks() {
            base.ResetBuffer();

            if (Execute(DownloadCommand.GetActiveTasks))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        public bool RequestDatabase() {
            base.ResetBuffer();

            if (Execute(DownloadCommand.Database))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        /// <summary>
        /// Unlike RequestIsPresent, no boolean follows the status. The caller learns the outcome
        /// only from whether the host returned CM_SUCCESS.
        /// </summary>
        public bool RequestIsRunning() {
            base.ResetBuffer();

            if (Execute(DownloadCommand.IsRunning))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        /// <summary>
        /// Reserved is narrowed to one byte on the wire, and HandleTransmit reads a single byte and
        /// casts it back, so only values 0 to 255 arrive intact.
        /// </summary>
        public bool RequestTransmit(Reserved value) {
            base.ResetBuffer();

            ((IRemoteSink)this).Write(((byte)(value)));

            if (Execute(DownloadCommand.Transmit))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        public bool RequestStopEvent() {
            base.ResetBuffer();

            if (Execute(DownloadCommand.StopEvent))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        public bool RequestBuildMutexSecurity() {
            base.ResetBuffer();

            if (Execute(DownloadCommand.BuildMutexSecurity))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        /// <summary>
        /// Status only, like the other argument-free requests; HandleIdentify writes no payload.
        /// </summary>
        public bool RequestIdentify() {
            base.ResetBuffer();

            if (Execute(DownloadCommand.Identify))
                return this.GetStatus() == DownloadStatus.CM_SUCCESS;
            else
                return false;
        }

        /// <summary>
        /// Returns false, with the header reset, if the exchange fails, the status is not
        /// CM_SUCCESS, or reading the header throws. The catch keeps a partly read header from
        /// reaching the caller.
        /// </summary>
        public bool RequestReadCard(ref DataHeader header) {
            bool result = true;

            try {
                // Reset before the exchange so every failure path leaves the header in its reset
                // state.
                header.Reset();

                base.ResetBuffer();

                if (Execute(DownloadCommand.ReadCard) && (this.GetStatus() == DownloadStatus.CM_SUCCESS)) {
                    // Reads what HandleReadCard wrote with header.WriteTo. That handler writes the
                    // header whatever status the host returned, but this side reads it only on
                    // success.
                    header.ReadFrom(this);
                }
                else {
                    result = false;
                }
            }
            catch (Exception exc) {
                result = false;
                header.Reset();
            }

            return result;
        }
        /// <summary>
        /// The list is cleared up front and again on any exception, so a false result never leaves
        /// a partial list. A non-success status leaves it empty.
        /// </summary>
        public bool RequestListFiles(ref List<SessionItem> items) {
            bool result = true;

            items.Clear();

            try {
                base.ResetBuffer();

                if (Execute(DownloadCommand.ListFiles) && (this.GetStatus() == DownloadStatus.CM_SUCCESS)) {
                    // The count is one byte, matching the byte HandleListFiles writes. A count of
                    // 3 makes the loop below read three model, revision and firmware records.
                    int count = ((IRemoteSink)this).ReadByte();

                    SessionItem item;

                    for (int i = 0; i < count; ++i) {
                        // A fresh value per pass. SessionItem is a struct, so Add stores a copy of
                        // it.
                        item = new SessionItem();

                        item.ReadFrom(this);

                        items.Add(item);
                    }
                }
                else {
                    result = false;
                }
            }
            catch (Exception exc) {
                result = false;
                items.Clear();
            }

            return result;
        }
        /// <summary>
        /// Throwing and catching turns a failed exchange, a non-success status and a failed
        /// ReadBoolean into the same result: false, with value still false.
        /// </summary>
        public bool RequestIsPresent(out bool value) {
            value = false;

            try {
                base.ResetBuffer();

                if (!Execute(DownloadCommand.IsPresent) || (this.GetStatus() != DownloadStatus.CM_SUCCESS)) {
                    throw new Exception(StringTable.GetString179());
                }

                // The boolean comes after the status in the reply, where HandleIsPresent writes
                // it.
                value = ((IRemoteSink)this).ReadBoolean();

                return true;
            }
            catch (Exception exc) {
                return false;
            }
        }
        /// <summary>
        /// Same shape as RequestIsPresent. A true return only means value holds the host's answer;
        /// value itself may be false.
        /// </summary>
        public bool RequestIsReady(out bool value) {
            value = false;

            try {
                base.ResetBuffer();

                if (!Execute(DownloadCommand.IsReady) || (this.GetStatus() != DownloadStatus.CM_SUCCESS)) {
                    throw new Exception(StringTable.GetString180());
                }

                value = ((IRemoteSink)this).ReadBoolean();

                return true;
            }
            catch (Exception exc) {
                return false;
            }
        }
        /// <summary>
        /// The pin goes out as a string and HandleTryCheckPin reads it with ReadString. A true
        /// return means the exchange succeeded, while whether the pin was accepted is in value.
        /// </summary>
        public bool RequestTryCheckPin(string pin, out bool value) {
            value = false;

            try {
                base.ResetBuffer();

                ((IRemoteSink)this).Write(pin);

                if (!Execute(DownloadCommand.TryCheckPin) || (this.GetStatus() != DownloadStatus.CM_SUCCESS)) {
                    throw new Exception(StringTable.GetString180());
                }

                value = ((IRemoteSink)this).ReadBoolean();

                return true;
            }
            catch (Exception exc) {
                return false;
            }
        }
        /// <summary>
        /// Sends the text and checks only the status; HandleLocalizeText writes nothing back.
        /// </summary>
        public bool RequestLocalizeText(string text) {
            try {
                base.ResetBuffer();

                ((IRemoteSink)this).Write(text);

                if (!Execute(DownloadCommand.LocalizeText) || (this.GetStatus() != DownloadStatus.CM_SUCCESS)) {
                    throw new Exception(StringTable.GetString180());
                }

                return true;
            }
            catch (Exception exc) {
                return false;
            }
        }
        /// <summary>
        /// Status only; a false result covers both a failed exchange and a non-success answer from
        /// the host.
        /// </summary>
        public bool RequestUnlock() {
            try {
                base.ResetBuffer();

                if (!Execute(DownloadCommand.Unlock) || (this.GetStatus() != DownloadStatus.CM_SUCCESS)) {
                    throw new Exception(StringTable.GetString181());
                }

                return true;
            }
            catch (Exception exc) {
                return false;
            }
        }
        /// <summary>
        /// value stays 0 on any failure, so callers must check the return before trusting a zero
        /// counter.
        /// </summary>
        public bool RequestReadCounter(out ushort value) {
            value = 0;

            try {
                base.ResetBuffer();

                if (!Execute(DownloadCommand.ReadCounter) || (this.GetStatus() != DownloadStatus.CM_SUCCESS)) {
                    throw new Exception(StringTable.GetString182());
                }

                value = ((IRemoteSink)this).ReadUInt16();

                return true;
            }
            catch (Exception exc) {
                return false;
            }
        }
        /// <summary>
        /// Reads the UInt16 HandleReadStatusWord writes after the status. value stays 0 when the
        /// status is not CM_SUCCESS.
        /// </summary>
        public bool RequestReadStatusWord(out ushort value) {
            value = 0;

            try {
                base.ResetBuffer();

                if (!Execute(DownloadCommand.ReadStatusWord) || (this.GetStatus() != DownloadStatus.CM_SUCCESS)) {
                    throw new Exception(StringTable.GetString183());
                }

                value = ((IRemoteSink)this).ReadUInt16();

                return true;
            }
            catch (Exception exc) {
                return false;
            }
        }
        /// <summary>
        /// Nothing is read back from the reply; only the status is checked, since HandleReadFlags
        /// writes no payload.
        /// </summary>
        public bool RequestReadFlags() {
            try {
                base.ResetBuffer();

                if (!Execute(DownloadCommand.ReadFlags) || (this.GetStatus() != DownloadStatus.CM_SUCCESS)) {
                    throw new Exception(StringTable.GetString184());
                }

                return true;
            }
            catch (Exception exc) {
                return false;
            }
        }
        /// <summary>
        /// Dispatches the incoming command code to its handler. Each handler calls SendReply as its
        /// last step, so an exception in one, such as a short read, makes this return false.
        /// Whether a reply went out then depends on how far the handler got.
        /// </summary>
        public override bool ProcessCommand() {
            bool result = true;

            try {
                switch (this.Command) {
                    case DownloadCommand.Connect:
                        HandleConnect();
                        break;
                    case DownloadCommand.CurrentId:
                        HandleCurrentId();
                        break;
                    case DownloadCommand.Start2:
                        HandleStart2();
                        break;
                    case DownloadCommand.Standby:
                        HandleStandby();
                        break;
                    case DownloadCommand.Stop:
                        HandleStop();
                        break;
                    case DownloadCommand.Authenticate:
                        HandleAuthenticate();
                        break;
                    case DownloadCommand.GetActiveTasks:
                        HandleGetActiveTasks();
                        break;
                    case DownloadCommand.Database:
                        HandleDatabase();
                        break;
                    case DownloadCommand.IsRunning:
                        HandleIsRunning();
                        break;
                    case DownloadCommand.Transmit:
                        HandleTransmit();
                        break;
                    case DownloadCommand.StopEvent:
                        HandleStopEvent();
                        break;
                    case DownloadCommand.BuildMutexSecurity:
                        HandleBuildMutexSecurity();
                        break;
                    case DownloadCommand.Identify:
                        HandleIdentify();
                        break;
                    case DownloadCommand.ReadCard:
                        HandleReadCard();
                        break;
                    case DownloadCommand.ListFiles:
                        HandleListFiles();
                        break;
                    case DownloadCommand.Send:
                        HandleSend();
                        break;
                    case DownloadCommand.SendRaw:
                        HandleSendRaw();
                        break;
                    case DownloadCommand.ExchangeSerial:
                        HandleExchangeSerial();
                        break;
                    case DownloadCommand.IsPresent:
                        HandleIsPresent();
                        break;
                    case DownloadCommand.IsReady:
                        HandleIsReady();
                        break;
                    case DownloadCommand.TryCheckPin:
                        HandleTryCheckPin();
                        break;
                    case DownloadCommand.LocalizeText:
                        HandleLocalizeText();
                        break;
                    case DownloadCommand.Unlock:
                        HandleUnlock();
                        break;
                    case DownloadCommand.ReadCounter:
                        HandleReadCounter();
                        break;
                    case DownloadCommand.ReadStatusWord:
                        HandleReadStatusWord();
                        break;
                    case DownloadCommand.ReadFlags:
                        HandleReadFlags();
                        break;
                    default:
                        // Codes not listed in DownloadCommand, such as 100 or 227, are left to the
                        // base Connection.
                        base.ProcessCommand();
                        break;
                }
            }
            catch (Exception exc) {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The pattern every host-backed handler follows: read the arguments, take the status from
        /// the host, write any outputs, then call SendReply once. Without a host, the arguments are
        /// not read and CM_NULL_EVENT is sent.
        /// </summary>
        protected void HandleConnect() {
            if (Host != null) {
                this.SetStatus(Host.Connect(((DeviceKind)(((IRemoteSink)this).ReadUInt16()))));
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        protected void HandleCurrentId() {
            if (Host != null) {
                this.SetStatus(Host.CurrentId());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }

        protected void HandleStart2() {
            if (Host != null) {
                this.SetStatus(Host.Start2());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// The uint must be read before the host call because it is the next item in the request
        /// buffer.
        /// </summary>
        protected void HandleStandby() {
            if (Host != null) {
                this.SetStatus(Host.Standby(((IRemoteSink)this).ReadUInt32()));
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        protected void HandleStop() {
            if (Host != null) {
                this.SetStatus(Host.Stop());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        protected void HandleAuthenticate() {
            // Computed before the host check but used only when a host exists. It must equal the
            // length RequestAuthenticate wrote.
            int size = Marshal.SizeOf(typeof(RequestHeader));

            if (Host != null) {
                // The (RequestHeader) cast converts the byte array returned by ReadBytes into the
                // header struct.
                this.SetStatus(Host.Authenticate((RequestHeader)((IRemoteSink)this).ReadBytes(size)));
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        protected void HandleGetActiveTasks() {
            if (Host != null) {
                this.SetStatus(Host.GetActiveTasks());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        protected void HandleDatabase() {
            if (Host != null) {
                this.SetStatus(Host.Database());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        protected void HandleIsRunning() {
            if (Host != null) {
                this.SetStatus(Host.IsRunning());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// Reads one byte, the width RequestTransmit writes, and casts it to Reserved before the
        /// host sees it.
        /// </summary>
        protected void HandleTransmit() {
            if (Host != null) {
                this.SetStatus(Host.Transmit((Reserved)(((IRemoteSink)this).ReadByte())));
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        protected void HandleStopEvent() {
            if (Host != null) {
                this.SetStatus(Host.StopEvent());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        protected void HandleBuildMutexSecurity() {
            if (Host != null) {
                this.SetStatus(Host.BuildMutexSecurity());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        protected void HandleIdentify() {
            if (Host != null) {
                this.SetStatus(Host.Identify());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// When a host exists, the header follows the status whatever the host answered. The
        /// requester reads it only on CM_SUCCESS.
        /// </summary>
        protected void HandleReadCard() {
            if (Host != null) {
                DataHeader header = new DataHeader();

                this.SetStatus(Host.ReadCard(ref header));

                header.WriteTo(this);
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// The host fills a new list through ref, then the count byte and each item are written
        /// after the status.
        /// </summary>
        protected void HandleListFiles() {
            if (Host != null) {
                List<SessionItem> items = new List<SessionItem>();

                this.SetStatus(Host.ListFiles(ref items));

                ((IRemoteSink)this).Write((byte)items.Count);

                // Items follow the count in list order, each written by SessionItem.WriteTo as a
                // model byte, a revision byte and a firmware version.
                foreach (SessionItem item in items) {
                    item.WriteTo(this);
                }
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// The three codes are read as UInt16 and the three times as UInt32. Reading one with the
        /// wrong width would shift every field after it.
        /// </summary>
        protected void HandleSend() {
            if (Host != null) {
                FileRecord record = new FileRecord();

                record.SetEnterpriseCode(((IRemoteSink)this).ReadUInt16());
                record.SetReaderCode(((IRemoteSink)this).ReadUInt16());
                record.SetServerCode(((IRemoteSink)this).ReadUInt16());

                record.SetDateTimeProgram(((IRemoteSink)this).ReadUInt32());
                record.SetDateTimeToProgram(((IRemoteSink)this).ReadUInt32());
                record.SetDateTimeSchedule(((IRemoteSink)this).ReadUInt32());

                this.SetStatus(Host.Send(record));
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// Reads exactly the five fields RequestSendRaw writes. The schedule time stays at its
        /// cleared value.
        /// </summary>
        protected void HandleSendRaw() {
            if (Host != null) {
                FileRecord record = new FileRecord();

                // HandleSend needs no Clear because it assigns all six fields.
                record.Clear();

                record.SetEnterpriseCode(((IRemoteSink)this).ReadUInt16());
                record.SetReaderCode(((IRemoteSink)this).ReadUInt16());
                record.SetServerCode(((IRemoteSink)this).ReadUInt16());

                record.SetDateTimeProgram(((IRemoteSink)this).ReadUInt32());
                record.SetDateTimeToProgram(((IRemoteSink)this).ReadUInt32());

                this.SetStatus(Host.SendRaw(record));
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// Served from the stored serial instead of the host, and always answers CM_SUCCESS. When
        /// IsValid is false, the reply holds only the status.
        /// </summary>
        protected void HandleExchangeSerial() {
            this.SetStatus(DownloadStatus.CM_SUCCESS);

            if (this.Serial.IsValid()) {
                // Writes the serial and then clears it. A later exchange sends the cleared serial
                // only if IsValid still accepts it.
                deviceSerial.WriteTo(this);
                deviceSerial.Clear();
            }

            base.SendReply();
        }
        /// <summary>
        /// The boolean is written after the status whatever the host answered; RequestIsPresent
        /// reads it only on CM_SUCCESS.
        /// </summary>
        protected void HandleIsPresent() {
            if (Host != null) {
                bool value;

                this.SetStatus(Host.IsPresent(out value));

                ((IRemoteSink)this).Write(value);
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// Mirrors HandleIsPresent: the status comes first, then the host's boolean, which
        /// RequestIsReady reads with ReadBoolean.
        /// </summary>
        protected void HandleIsReady() {
            if (Host != null) {
                bool value;

                this.SetStatus(Host.IsReady(out value));

                ((IRemoteSink)this).Write(value);
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// The pin string must be read before the host call because it is the next item in the
        /// request buffer.
        /// </summary>
        protected void HandleTryCheckPin() {
            if (Host != null) {
                bool value;

                string str = ((IRemoteSink)this).ReadString();

                this.SetStatus(Host.TryCheckPin(str, out value));

                ((IRemoteSink)this).Write(value);
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// Reads the string RequestLocalizeText wrote. Only the host's status goes back.
        /// </summary>
        protected void HandleLocalizeText() {
            if (Host != null) {
                string str = ((IRemoteSink)this).ReadString();

                this.SetStatus(Host.LocalizeText(str));
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }

        protected void HandleUnlock() {
            if (Host != null) {
                this.SetStatus(Host.Unlock());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }

        /// <summary>
        /// Writes the counter as a UInt16 after the status. The requester keeps 0 unless the status
        /// is CM_SUCCESS.
        /// </summary>
        public void HandleReadCounter() {
            if (Host != null) {
                ushort value;

                this.SetStatus(Host.ReadCounter(out value));

                ((IRemoteSink)this).Write(value);
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// Same layout as HandleReadCounter: the status, then one UInt16 from the host.
        /// </summary>
        public void HandleReadStatusWord() {
            if (Host != null) {
                ushort value;

                this.SetStatus(Host.ReadStatusWord(out value));

                ((IRemoteSink)this).Write(value);
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// Replies with the status alone, which is all RequestReadFlags checks.
        /// </summary>
        public void HandleReadFlags() {
            if (Host != null) {
                this.SetStatus(Host.ReadFlags());
            }
            else {
                this.SetStatus(DownloadStatus.CM_NULL_EVENT);
            }

            base.SendReply();
        }
        /// <summary>
        /// Must be called before an ExchangeSerial request arrives. HandleExchangeSerial reads this
        /// stored value directly and clears it after sending.
        /// </summary>
        public void SetSerial(DeviceSerial serial) {
            this.Serial = serial;
        }
        /// <summary>
        /// One entry of the ListFiles reply. Pack = 1 matters only where the struct is marshalled;
        /// the wire format comes from WriteTo and ReadFrom, field by field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SessionItem : IPacketComparable, IComparable {
            private GuardusModel model;
            private byte revision;
            private FirmwareVersion firmware;
            public GuardusModel Model {
                get {
                    return (this.model);
                }
                set {
                    this.model = value;
                }
            }
            public byte Revision {
                get {
                    return (this.revision);
                }
                set {
                    this.revision = value;
                }
            }
            public FirmwareVersion Firmware {
                get {
                    return (this.firmware);
                }
                set {
                    this.firmware = value;
                }
            }
            public override string ToString() {
                string result = "";

                // Joins labels from StringTable with the three fields. The revision is formatted
                // with a format string also taken from StringTable.
                result = StringTable.GetString185() + Model.ToString() + StringTable.GetString186() + Revision.ToString(StringTable.GetString152()) + StringTable.GetString187() + firmware.ToString();

                return result;
            }
            /// <summary>
            /// XOR of the three field hashes. Model 1 with revision 2 and model 2 with revision 1
            /// give the same value when the firmware matches, and CompareTo then treats them as
            /// equal.
            /// </summary>
            public override int GetHashCode() {
                int result = this.model.GetHashCode();

                result ^= this.revision.GetHashCode();
                result ^= this.firmware.GetHashCode();

                return result;
            }
            /// <summary>
            /// Orders SessionItems by hash value only. For any other object, int.CompareTo(object)
            /// applies, which returns 1 for null and throws ArgumentException for a non-int.
            /// </summary>
            public int CompareTo(object other) {
                if (other is SessionItem)
                    return this.GetHashCode().CompareTo(((SessionItem)other).GetHashCode());

                return this.GetHashCode().CompareTo(other);
            }
            public void WriteTo(IRemoteSink sink) {
                // Model is narrowed to a byte and ReadFrom casts it back. The three writes must
                // stay in the same order as the three reads in ReadFrom.
                sink.Write((byte)Model);
                sink.Write(Revision);
                sink.Write(Firmware);
            }
            public void ReadFrom(IRemoteSink sink) {
                Model = ((GuardusModel)(sink.ReadByte()));
                Revision = sink.ReadByte();
                Firmware = sink.ReadVersion();
            }
        }
        /// <summary>
        /// The application side of the protocol. Each method receives the decoded request arguments
        /// and returns the reply status, while its out and ref parameters supply the payload the
        /// handler writes after the status.
        /// </summary>
        public interface IDownloadSessionHost : Connection.IConnectionHandler {
            DownloadStatus Connect(DeviceKind kind);
            DownloadStatus CurrentId();
            DownloadStatus Start2();
            DownloadStatus Standby(uint value);
            DownloadStatus Stop();
            DownloadStatus Authenticate(RequestHeader header);
            DownloadStatus GetActiveTasks();
            DownloadStatus Database();
            DownloadStatus IsRunning();
            DownloadStatus Transmit(Reserved value);
            DownloadStatus ListFiles(ref List<SessionItem> items);
            DownloadStatus StopEvent();
            DownloadStatus BuildMutexSecurity();
            DownloadStatus Identify();
            DownloadStatus ReadCard(ref DataHeader header);
            DownloadStatus Send(FileRecord record);
            DownloadStatus SendRaw(FileRecord record);
            DownloadStatus IsPresent(out bool value);
            DownloadStatus IsReady(out bool value);
            DownloadStatus TryCheckPin(string pin, out bool value);
            DownloadStatus LocalizeText(string text);
            DownloadStatus Unlock();
            DownloadStatus ReadCounter(out ushort value);
            DownloadStatus ReadStatusWord(out ushort value);
            DownloadStatus ReadFlags();
        }
        /// <summary>
        /// Codes sent by Execute and matched by ProcessCommand. Changing a value changes the wire
        /// code that both peers must agree on.
        /// </summary>
        public enum DownloadCommand : ushort {
            Send = 201,
            SendRaw = 202,
            ExchangeSerial = 203,
            Connect = 204,
            CurrentId = 205,
            Start2 = 206,
            Standby = 207,
            Stop = 208,
            Authenticate = 209,
            GetActiveTasks = 210,
            Database = 211,
            IsRunning = 212,
            Transmit = 213,
            StopEvent = 214,
            BuildMutexSecurity = 215,
            Identify = 216,
            ReadCard = 217,
            ListFiles = 218,
            IsPresent = 219,
            IsReady = 220,
            TryCheckPin = 221,
            LocalizeText = 222,
            Unlock = 223,
            ReadCounter = 224,
            ReadStatusWord = 225,
            ReadFlags = 226,
        }
        /// <summary>
        /// Only CM_SUCCESS makes a Request method return true. Every other value, including the
        /// CM_NULL_EVENT sent when no host is set, gives false.
        /// </summary>
        public enum DownloadStatus : byte {
            [Description("Sem erro.")]
            CM_SUCCESS = 0,
            [Description("Erro, Guardus já foi Programado.")]
            CM_RECUSED = 1,
            [Description("Guardus não encontrado.")]
            CM_NOT_FOUND = 2,
            [Description("Erro executando o comando.")]
            CM_ERROR_EXECUTE_COMMAND = 128,
            [Description("Interface de download não encontrada.")]
            CM_INTERFACE_NOT_FOUND = 129,
            [Description("Evento nulo ou inválido.")]
            CM_NULL_EVENT = 131,
            [Description("Erro fechando interface de download.")]
            CM_ERROR_CLOSING = 132,
            [Description("Erro abrindo interface de download.")]
            CM_ERROR_OPENING = 132,
            [Description("Erro identificando Guardus.")]
            CM_ERROR_IC_IDENTIFICACAO = 133,
            [Description("Ocupado com outro processamento")]
            CM_BUSY = 133,
            [Description("Ocupado com outro processamento")]
            sm_BUSY = 134,
            [Description("Erro desconhecido.")]
            CM_INVALID = 255,
            // The names the comm center's host answers with.
            Ready = CM_SUCCESS,
            /// <summary>
            /// These aliases share values with the CM_ names. UpToDate equals CM_RECUSED, so a host
            /// returning UpToDate makes RequestSend return false.
            /// </summary>
            UpToDate = CM_RECUSED,
            Failed = CM_ERROR_EXECUTE_COMMAND,
            Unknown = CM_INVALID,
        }
    }
}

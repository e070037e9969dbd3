/*
 * Moves typed records between this program and a remote peer in framed batches, in both
 * directions. Incoming, ProcessCommand sends one command code to ReceiveMessages, which reads a
 * frame count and a header per frame, builds a one-item Message<T> for the frame's kind and hands
 * it to the matching IRequestHandler overload, then reports the first nonzero result with
 * SendReply. Outgoing, Enqueue and EnqueueMessage tag a message with its frame kind and add it to
 * a shared list under a lock. A worker thread started by Start runs Run, which takes messages
 * through NextMessage and writes them with Transmit, retrying on failure. Message.CompareTo
 * supplies the match test that NextMessage uses to drop a queued message when a later one matches
 * it, and HandlerAdapter lets the older per-type delegate properties stand in for a handler
 * object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using App.Devices;
using App.Resources2;
using App.Commands;
using App.Monitoring;
using App.Protocol;
using App.Messages;
using App.Settings;
using App.Remote;
using App.Hardware;
namespace App.Devices
{
    /// <summary>
    /// Gives 0 when two messages match and -1 otherwise. It never returns a positive value, so it
    /// tells match from no match rather than an order.
    /// </summary>
    public class MessageComparer : IComparer<Message<IPacketComparable>>
    {
        public int Compare(Message<IPacketComparable> first, Message<IPacketComparable> second)
        {
            int result = 0;
            // Header fields are checked first, in this order: source, sequence, kind, then item
            // count. Any difference gives -1 without looking at the items.
            if(first.Source != second.Source)
            {
                result = -1;
            }
            else if(first.Sequence != second.Sequence)
            {
                result = -1;
            }
            else if(first.Kind != second.Kind)
            {
                result = -1;
            }
            else if(first.Count != second.Count)
            {
                result = -1;
            }
            else if((byte)first.Kind == 0)
            {
                // Items are checked only for kind 0. Each item of first must compare at or below
                // the item at the same index in second. For example, per-item results 0, -1, 0
                // keep result at 0, while a 1 at index 1 sets -1 and ends the loop.
                for(int index = 0; index < (int)first.Count && result == 0; index++)
                {
                    result = (first.Items[index].CompareTo(second.Items[index]) <= 0) ? 0 : -1;
                }
                // Even when every item passes, a first message created later than second gives -1.
                if(result == 0 && first.Timestamp > second.Timestamp)
                {
                    result = -1;
                }
            }
            // A nonzero kind whose header fields all match arrives here as 0, and its items are
            // never compared.
            return result;
        }
    }
    /// <summary>
    /// Pairs a header (source, sequence, kind) with a list of items and the local time the object
    /// was built. Session fills one of these per incoming frame and per outgoing request.
    /// </summary>
    public class Message<T> : IComparable where T : IPacketComparable
    {
        ConnectionMode source;
        ushort sequence;
        FrameType kind;
        List<T> items;
        DateTime timestamp;
        /// <summary>
        /// Items.Count is cast to byte, so the value wraps past 255. For example, 256 items read as
        /// 0 and 300 read as 44, and every loop bounded by Count sees that wrapped value.
        /// </summary>
        public Byte Count
        {
            get
            {
                return (byte)Items.Count;
            }
        }
        public ConnectionMode Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
            }
        }
        public UInt16 Sequence
        {
            get
            {
                return sequence;
            }
            set
            {
                sequence = value;
            }
        }
        public FrameType Kind
        {
            get
            {
                return kind;
            }
            set
            {
                kind = value;
            }
        }
        public List<T> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }
        public DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
            }
        }
        /// <summary>
        /// Items starts empty rather than null. Timestamp is the local time of construction, not
        /// the time the message is queued or sent.
        /// </summary>
        public Message()
        {
            items = new List<T>();
            timestamp = DateTime.Now;
        }
        /// <summary>
        /// Builds the header text from StringTable pieces and appends one formatted entry per item,
        /// numbered by index. Any exception, for example from an item's ToString, becomes the
        /// returned text and is not rethrown.
        /// </summary>
        public override String ToString()
        {
            String text;
            try
            {
                text = StringTable.Ge() + this.Source.ToString() + StringTable.GF() +
                this.Kind.ToString() + StringTable.Gf() + this.Sequence.ToString();
                for(int index = 0; index < this.Count; index++)
                {
                    text += String.Format(StringTable.GG(), index.ToString(StringTable.GetString233()),
                        this.Items[index].ToString());
                }
            }
            catch(Exception ex)
            {
                text = ex.Message;
            }
            return text;
        }
        /// <summary>
        /// Walks this message's items against the same index in other. It returns -1 if any item
        /// compares exactly -1, and otherwise returns how many items compared exactly 1. For
        /// example, per-item results 1, 0, 1 give 2, and 1, -1, 1 give -1.
        /// </summary>
        public int CompareItems(List<T> other)
        {
            int result = 0;
            try
            {
                // Once result is -1 the loop ends, so later items are never compared.
                for(int index = 0; index < this.Count && result >= 0; index++)
                {
                    T item = this.Items[index];
                    // Only the exact values -1 and 1 count here. A CompareTo that returns 0, 2 or
                    // -5 leaves result unchanged.
                    switch(item.CompareTo(other[index]))
                    {
                        case -1:
                        result = -1;
                        break;
                        case 1:
                        result++;
                        break;
                    }
                }
            }
            catch(Exception)
            {
                // This also covers other being shorter than this message, because other[index]
                // then throws, and other being null.
                result = -1;
            }
            return result;
        }
        /// <summary>
        /// Returns -1 for any header mismatch. For matching headers it returns the CompareItems
        /// count when kind is 0, and otherwise returns 0 or -1. NextMessage treats any result of 0
        /// or more as a match.
        /// </summary>
        public int CompareTo(Object obj)
        {
            int result = 0;
            Message<T> other = (Message<T>)obj;
            try
            {
                // A null obj passes the cast above but fails this test, so it gives -1.
                // NextMessage relies on this once it has cleared its candidate.
                if(!(obj is Message<T>))
                {
                    result = -1;
                }
                else if(this.Source != other.Source)
                {
                    result = -1;
                }
                else if(this.Sequence != other.Sequence)
                {
                    result = -1;
                }
                else if(this.Kind != other.Kind)
                {
                    result = -1;
                }
                else if(this.Count != other.Count)
                {
                    result = -1;
                }
                else if((byte)this.Kind == 0)
                {
                    // For kind 0 the result can be above 0. For example, two of three items
                    // comparing as 1 returns 2, and NextMessage still counts that as a match.
                    result = this.CompareItems(other.items);
                }
                else if(this.CompareItems(other.items) != 0)
                {
                    result = -1;
                }
            }
            catch(Exception)
            {
                result = -1;
            }
            return result;
        }
    }
}
namespace App.Usb
{
    /// <summary>
    /// Connection subclass that decodes incoming frames for an IRequestHandler and sends queued
    /// outgoing messages from its own worker thread. Incoming traffic arrives through
    /// ProcessCommand, and outgoing traffic needs Start to be called first.
    /// </summary>
    public class Session : Connection
    {
        const byte DefaultFlag = 1;
        /// <summary>
        /// Read by Run at the top of each pass. It is cleared by Stop, or by Run itself when
        /// Connectivity reports no link after a failed send.
        /// </summary>
        bool running = false;
        /// <summary>
        /// Outgoing messages in arrival order. EnqueueMessage appends to it under a lock on the
        /// list itself, and NextMessage removes entries from the front.
        /// </summary>
        List<Message<IPacketComparable>> queue = null;
        /// <summary>
        /// Replaced on every Start. Reconnect stops the old thread only when this is non-null.
        /// </summary>
        Thread worker;
        /// <summary>
        /// Stamped as the Source of every message built by Enqueue. Messages passed straight to
        /// EnqueueMessage keep their own Source.
        /// </summary>
        ConnectionMode address = ConnectionMode.None;
        MessageComparer comparer = null;
        [Obsolete]
        public delegate ErrorCode ItemRecordHandler(Message<ItemRecord> message);
        [Obsolete]
        public ItemRecordHandler OnItemRecord
        {
            set
            {
                // The first of these obsolete setters to run wraps whatever handler is in place in
                // a HandlerAdapter. The old handler is kept only for session-changed and
                // session-closed notices. Later setters find the adapter already there and just
                // store their delegate on it.
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnItemRecord = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode ProgressTrackerHandler(Message<ProgressTracker> message);
        [Obsolete]
        public ProgressTrackerHandler OnProgressTracker
        {
            set
            {
                // Same wrapping rule as OnItemRecord. Once wrapped, every incoming frame type is
                // routed to its delegate, so a type whose delegate is never set has no receiver.
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnProgressTracker = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode LogEntryHandler(Message<LogEntry> message);
        [Obsolete]
        public LogEntryHandler OnLogEntry
        {
            set
            {
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnLogEntry = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode PayloadHandler(Message<PayloadAx> message);
        [Obsolete]
        public PayloadHandler OnPayload
        {
            set
            {
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnPayload = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode StateRecordHandler(Message<StateRecord> message);
        [Obsolete]
        public StateRecordHandler OnStateRecord
        {
            set
            {
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnStateRecord = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode CollectorDeviceHandler(Message<CollectorDevice> message);
        [Obsolete]
        public CollectorDeviceHandler OnCollectorDevice
        {
            set
            {
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnCollectorDevice = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode CommandRecordHandler(Message<CommandRecord> message);
        [Obsolete]
        public CommandRecordHandler OnCommandRecord
        {
            set
            {
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnCommandRecord = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode SettingsRecordHandler(Message<SettingsRecord> message);
        [Obsolete]
        public SettingsRecordHandler OnSettingsRecord
        {
            set
            {
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnSettingsRecord = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode BatteryLevelHandler(Message<BatteryLevel> message);
        [Obsolete]
        public BatteryLevelHandler OnBatteryLevel
        {
            set
            {
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnBatteryLevel = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode DataHeaderHandler(Message<DataHeader> message);
        [Obsolete]
        public DataHeaderHandler OnDataHeader
        {
            set
            {
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnDataHeader = value;
            }
        }
        [Obsolete]
        public delegate ErrorCode SettingsBlockHandler(Message<SettingsBlock> message);
        [Obsolete]
        public SettingsBlockHandler OnSettingsBlock
        {
            set
            {
                if(this.handler is HandlerAdapter == false)
                {
                    this.handler = new HandlerAdapter(this.handler);
                }
                ((HandlerAdapter)this.handler).OnSettingsBlock = value;
            }
        }
        public ConnectionMode Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }
        /// <summary>
        /// Views the base class's ushort CommandCode as a PortSpeed, which is the value
        /// ProcessCommand switches on.
        /// </summary>
        public PortSpeed Command
        {
            get
            {
                return (PortSpeed)this.CommandCode;
            }
            set
            {
                this.CommandCode = (ushort)value;
            }
        }
        /// <summary>
        /// The getter casts whatever base.Handler holds to IRequestHandler. This includes the
        /// HandlerAdapter that the obsolete setters install.
        /// </summary>
        public IRequestHandler Handler
        {
            get
            {
                return (IRequestHandler)base.Handler;
            }
            set
            {
                base.Handler = (IConnectionHandler)value;
            }
        }
        /// <summary>
        /// A null handler is allowed. Frames then get ErrorCode.InvalidHandle until a handler is set.
        /// </summary>
        public Session(IRequestHandler handler) : base((IConnectionHandler)handler)
        {
            // The constructor does not start the worker thread. Messages queued before Start is
            // called stay in the queue until then.
            comparer = new MessageComparer();
            this.JobType = (Sequence)2;
            this.SetVersion(DefaultFlag);
            queue = new List<Message<IPacketComparable>>();
            address = ConnectionMode.None;
        }
        public Session() : this(null)
        {
        }
        public bool SendCommand(PortSpeed command)
        {
            return base.SendCommand((ushort)command);
        }
        /// <summary>
        /// The code goes through ushort and then byte, so only its low 8 bits are kept. For
        /// example, a value of 0x0105 is stored as 0x05, and LastResult would then read back 5.
        /// </summary>
        public void ApplyResult(ErrorCode result)
        {
            this.SetResultCode((byte)(ushort)result);
        }
        public ErrorCode LastResult()
        {
            return (ErrorCode)this.GetResultCode();
        }
        /// <summary>
        /// Full reads a batch of incoming frames and Low restarts the worker. Any other command
        /// goes to the base class. An exception from any branch, including one a dispatcher lets
        /// through, turns into a false return.
        /// </summary>
        public override bool ProcessCommand()
        {
            bool success = true;
            try
            {
                switch(this.Command)
                {
                    case PortSpeed.Full:
                    this.ReceiveMessages();
                    break;
                    case PortSpeed.Low:
                    this.Reconnect();
                    break;
                    default:
                    base.ProcessCommand();
                    break;
                }
            }
            catch
            {
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Reads a count byte and then that many frames, handing each to its typed dispatcher. It
        /// stops at the first frame whose result is nonzero and reports that result back before
        /// SendReply().
        /// </summary>
        void ReceiveMessages()
        {
            // A count of 0 reads no frames and replies with ErrorCode.None.
            byte count = ((IRemoteSink)this).ReadByte();
            ErrorCode result = ErrorCode.None;
            // The loop runs only while every frame so far has returned 0. For example, with a
            // count of 3 and an error from the second frame, the third frame's bytes are never
            // read.
            for(int index = 0; index < count && (ushort)result == 0; index++)
            {
                ((IRemoteSink)this).ReadUInt16();
                // The UInt16 read just before this is discarded. Frames use the same layout that
                // Transmit writes: length, source byte, sequence, kind byte, then the item body.
                ConnectionMode source = (ConnectionMode)((IRemoteSink)this).ReadByte();
                ushort sequence = ((IRemoteSink)this).ReadUInt16();
                FrameType kind = (FrameType)((IRemoteSink)this).ReadByte();
                // This mapping from kind to item type mirrors GetFrameType, so each type that is
                // sent arrives at the dispatcher for the same type.
                switch(kind)
                {
                    case FrameType.Data:
                    result = this.DispatchProgress(source, sequence, kind);
                    break;
                    case FrameType.Ack:
                    result = this.DispatchItem(source, sequence, kind);
                    break;
                    case FrameType.Nak:
                    result = this.DispatchLog(source, sequence, kind);
                    break;
                    case FrameType.Command:
                    result = this.DispatchPayload(source, sequence, kind);
                    break;
                    case FrameType.Response:
                    result = this.DispatchState(source, sequence, kind);
                    break;
                    case FrameType.Status:
                    result = this.DispatchCollector(source, sequence, kind);
                    break;
                    case FrameType.Event:
                    result = this.DispatchCommandRecord(source, sequence, kind);
                    break;
                    case FrameType.Config:
                    result = this.DispatchSettings(source, sequence, kind);
                    break;
                    case FrameType.Firmware:
                    result = this.DispatchBattery(source, sequence, kind);
                    break;
                    case FrameType.Time:
                    result = this.DispatchHeader(source, sequence, kind);
                    break;
                    case FrameType.Ping:
                    result = this.DispatchSettingsBlock(source, sequence, kind);
                    break;
                    default:
                    // An unknown kind gives ErrorCode.InvalidEventCode, which ends the loop. The frame's body is
                    // not consumed.
                    result = this.UnknownFrame();
                    break;
                }
            }
            // The result stored here is the one from the frame that stopped the loop, or None if
            // every frame succeeded. SendReply comes after it so the peer sees that code.
            this.ApplyResult(result);
            this.SendReply();
        }
        /// <summary>
        /// With no handler, ErrorCode.InvalidHandle is returned and the frame body is not read. Exceptions from
        /// the reader or the handler are not caught here and leave through ProcessCommand(), which returns
        /// false.
        /// </summary>
        ErrorCode DispatchProgress(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            if(this.Handler != null)
            {
                // The Dispatch overload is chosen at compile time from the Message<T> type built
                // here. Each dispatcher therefore reaches exactly one IRequestHandler method.
                Message<ProgressTracker> message = new Message<ProgressTracker>();
                message.Source = source;
                message.Kind = kind;
                message.Sequence = (UInt16)sequence;
                ProgressTracker item = new ProgressTracker();
                // The item reads its own body, using this session as the reader. The stream
                // position after the body is where the next frame header starts.
                item.ReadFrom(this);
                message.Items.Add(item);
                // If the handler is a HandlerAdapter whose delegate for this type was never set,
                // invoking it throws NullReferenceException. In this dispatcher that exception
                // leaves through ProcessCommand.
                result = this.Handler.Dispatch(this, message);
            }
            else
            {
                result = ErrorCode.InvalidHandle;
            }
            return result;
        }
        ErrorCode DispatchItem(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            if(this.Handler != null)
            {
                Message<ItemRecord> message = new Message<ItemRecord>();
                message.Source = source;
                message.Kind = kind;
                message.Sequence = (UInt16)sequence;
                ItemRecord item = new ItemRecord();
                item.ReadFrom(this);
                message.Items.Add(item);
                result = this.Handler.Dispatch(this, message);
            }
            else
            {
                result = ErrorCode.InvalidHandle;
            }
            return result;
        }
        ErrorCode DispatchLog(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            if(this.Handler != null)
            {
                Message<LogEntry> message = new Message<LogEntry>();
                message.Source = source;
                message.Kind = kind;
                message.Sequence = (UInt16)sequence;
                LogEntry item = new LogEntry();
                item.ReadFrom(this);
                message.Items.Add(item);
                result = this.Handler.Dispatch(this, message);
            }
            else
            {
                result = ErrorCode.InvalidHandle;
            }
            return result;
        }
        ErrorCode DispatchPayload(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            if(this.Handler != null)
            {
                Message<PayloadAx> message = new Message<PayloadAx>();
                message.Source = source;
                message.Kind = kind;
                message.Sequence = (UInt16)sequence;
                PayloadAx item = new PayloadAx();
                item.ReadFrom(this);
                message.Items.Add(item);
                result = this.Handler.Dispatch(this, message);
            }
            else
            {
                result = ErrorCode.InvalidHandle;
            }
            return result;
        }
        ErrorCode DispatchState(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            if(this.Handler != null)
            {
                Message<StateRecord> message = new Message<StateRecord>();
                message.Source = source;
                message.Kind = kind;
                message.Sequence = (UInt16)sequence;
                StateRecord item = new StateRecord();
                byte size = (byte)Marshal.SizeOf(typeof(DeviceSerial));
                // The item reads its own body from this session, in the same way as in
                // DispatchProgress.
                item.ReadFrom(this);
                message.Items.Add(item);
                result = this.Handler.Dispatch(this, message);
            }
            else
            {
                result = ErrorCode.InvalidHandle;
            }
            return result;
        }
        /// <summary>
        /// Unlike the dispatchers above, this one turns any exception into ErrorCode.Unknown.
        /// </summary>
        ErrorCode DispatchCollector(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            try
            {
                if(this.Handler != null)
                {
                    Message<CollectorDevice> message = new Message<CollectorDevice>();
                    message.Source = source;
                    message.Kind = kind;
                    message.Sequence = (UInt16)sequence;
                    CollectorDevice item = new CollectorDevice();
                    item.ReadFrom(this);
                    message.Items.Add(item);
                    result = this.Handler.Dispatch(this, message);
                }
                else
                {
                    result = ErrorCode.InvalidHandle;
                }
            }
            catch(Exception)
            {
                // Reader and handler exceptions end up here, including a missing adapter delegate.
                // ErrorCode.Unknown is nonzero, so ReceiveMessages stops the batch and replies
                // with it.
                result = ErrorCode.Unknown;
            }
            return result;
        }
        ErrorCode DispatchCommandRecord(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            try
            {
                if(this.Handler != null)
                {
                    Message<CommandRecord> message = new Message<CommandRecord>();
                    message.Source = source;
                    message.Kind = kind;
                    message.Sequence = (UInt16)sequence;
                    CommandRecord item = new CommandRecord();
                    item.ReadFrom(this);
                    message.Items.Add(item);
                    result = this.Handler.Dispatch(this, message);
                }
                else
                {
                    result = ErrorCode.InvalidHandle;
                }
            }
            catch(Exception)
            {
                result = ErrorCode.Unknown;
            }
            return result;
        }
        ErrorCode DispatchSettings(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            try
            {
                if(this.Handler != null)
                {
                    Message<SettingsRecord> message = new Message<SettingsRecord>();
                    message.Source = source;
                    message.Kind = kind;
                    message.Sequence = (UInt16)sequence;
                    SettingsRecord item = new SettingsRecord();
                    item.ReadFrom(this);
                    message.Items.Add(item);
                    result = this.Handler.Dispatch(this, message);
                }
                else
                {
                    result = ErrorCode.InvalidHandle;
                }
            }
            catch(Exception)
            {
                result = ErrorCode.Unknown;
            }
            return result;
        }
        ErrorCode DispatchBattery(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            try
            {
                if(this.Handler != null)
                {
                    Message<BatteryLevel> message = new Message<BatteryLevel>();
                    message.Source = source;
                    message.Kind = kind;
                    message.Sequence = (UInt16)sequence;
                    BatteryLevel item = new BatteryLevel();
                    item.ReadFrom(this);
                    message.Items.Add(item);
                    result = this.Handler.Dispatch(this, message);
                }
                else
                {
                    result = ErrorCode.InvalidHandle;
                }
            }
            catch(Exception)
            {
                result = ErrorCode.Unknown;
            }
            return result;
        }
        ErrorCode DispatchHeader(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            try
            {
                if(this.Handler != null)
                {
                    Message<DataHeader> message = new Message<DataHeader>();
                    message.Source = source;
                    message.Kind = kind;
                    message.Sequence = (UInt16)sequence;
                    DataHeader item = new DataHeader();
                    byte size = (byte)Marshal.SizeOf(typeof(DataHeader));
                    item.ReadFrom(this);
                    message.Items.Add(item);
                    // The Dispatch overload for DataHeader is chosen here by the message's
                    // compile-time type.
                    result = this.Handler.Dispatch(this, message);
                }
                else
                {
                    result = ErrorCode.InvalidHandle;
                }
            }
            catch(Exception)
            {
                result = ErrorCode.Unknown;
            }
            return result;
        }
        ErrorCode DispatchSettingsBlock(ConnectionMode source, UInt16 sequence, FrameType kind)
        {
            ErrorCode result;
            try
            {
                if(this.Handler != null)
                {
                    Message<SettingsBlock> message = new Message<SettingsBlock>();
                    message.Source = source;
                    message.Kind = kind;
                    message.Sequence = (UInt16)sequence;
                    SettingsBlock item = new SettingsBlock();
                    item.ReadFrom(this);
                    message.Items.Add(item);
                    result = this.Handler.Dispatch(this, message);
                }
                else
                {
                    result = ErrorCode.InvalidHandle;
                }
            }
            catch(Exception)
            {
                result = ErrorCode.Unknown;
            }
            return result;
        }
        /// <summary>
        /// Reached for any kind byte not listed in ReceiveMessages, including values outside the
        /// FrameType members.
        /// </summary>
        ErrorCode UnknownFrame()
        {
            return ErrorCode.InvalidEventCode;
        }
        /// <summary>
        /// Marks the link, reports a zero result, waits 1 second, stops the previous worker and
        /// then starts a fresh worker thread.
        /// </summary>
        void Reconnect()
        {
            // The zero result and the reply go out before the one-second pause and the worker
            // restart. The peer therefore gets its answer without waiting for the new thread.
            this.stopListening = true;
            this.ApplyResult((ErrorCode)0);
            this.SendReply();
            Thread.Sleep(1000);
            // Stop uses worker without a null check. This guard covers a Reconnect that arrives
            // before Start has ever run.
            if(this.worker != null)
            {
                this.Stop();
            }
            this.Start();
        }
        /// <summary>
        /// Wraps a single item in a message stamped with Address and the given sequence. The kind
        /// is left for EnqueueMessage to derive from the item.
        /// </summary>
        public bool Enqueue(IPacketComparable item, UInt16 sequence)
        {
            Message<IPacketComparable> message = new Message<IPacketComparable>();
            message.Source = this.Address;
            message.Sequence = (UInt16)sequence;
            message.Items.Add(item);
            return this.EnqueueMessage(message);
        }
        /// <summary>
        /// Returns false, leaving the queue untouched, if Items is empty, if the first item maps to
        /// FrameType.Unknown, or if the items are not all of one type.
        /// </summary>
        public bool EnqueueMessage(Message<IPacketComparable> message)
        {
            bool success;
            try
            {
                // An empty Items list throws here and is caught, giving false.
                message.Kind = GetFrameType(message.Items[0]);
                if(message.Kind == FrameType.Unknown)
                {
                    throw new Exception(StringTable.Gg());
                }
                for(int index = 1; index < message.Count; index++)
                {
                    // Types must be exactly equal, not just related. A subclass item next to its
                    // base-class item is rejected even though GetFrameType would map both to the
                    // same kind.
                    if(message.Items[index - 1].GetType() != message.Items[index].GetType())
                    {
                        throw new Exception(StringTable.GH());
                    }
                }
                // The lock is on the list itself, the same object NextMessage locks while it
                // removes the front entry.
                lock(this.queue)
                {
                    this.queue.Add(message);
                }
                success = true;
            }
            catch(Exception)
            {
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Maps an item's runtime type to its frame kind. Types are tested in order with "is", so a
        /// type that derives from two of these would take the first match. FrameType.Unknown marks "no
        /// match".
        /// </summary>
        FrameType GetFrameType(object item)
        {
            FrameType kind;
            if(item is ProgressTracker)
            {
                kind = FrameType.Data;
            }
            else if(item is ItemRecord)
            {
                kind = FrameType.Ack;
            }
            else if(item is LogEntry)
            {
                kind = FrameType.Nak;
            }
            else if(item is PayloadAx)
            {
                kind = FrameType.Command;
            }
            else if(item is StateRecord)
            {
                kind = FrameType.Response;
            }
            else if(item is CollectorDevice)
            {
                kind = FrameType.Status;
            }
            else if(item is CommandRecord)
            {
                kind = FrameType.Event;
            }
            else if(item is SettingsRecord)
            {
                kind = FrameType.Config;
            }
            else if(item is BatteryLevel)
            {
                kind = FrameType.Firmware;
            }
            else if(item is DataHeader)
            {
                kind = FrameType.Time;
            }
            else if(item is SettingsBlock)
            {
                kind = FrameType.Ping;
            }
            else
            {
                kind = FrameType.Unknown;
            }
            return kind;
        }
        /// <summary>
        /// Writes every item as its own frame into the outgoing buffer, then sends the buffer with
        /// command 502. The result is true only if the command goes through and the device answers
        /// ErrorCode.None.
        /// </summary>
        bool Transmit(Message<IPacketComparable> message)
        {
            bool success = true;
            try
            {
                uint start, end;
                ushort lengthPlaceholder = 0;
                // Clears the outgoing buffer so each call starts a fresh batch, with the item
                // count written first.
                this.ResetBuffer();
                ((IRemoteSink)this).Write((byte)message.Count);
                for(int index = 0; index < message.Count; index++)
                {
                    ((IRemoteSink)this).Write(lengthPlaceholder);
                    // start is taken right after the 2-byte placeholder, so start - 2 is where the
                    // placeholder sits. For example, if GetLength() is 5 at this point, start is 15, the
                    // placeholder is at 13, and a frame that ends at 27 gets a length of 12.
                    start = 10U + this.GetLength();
                    ((IRemoteSink)this).Write((byte)message.Source);
                    ((IRemoteSink)this).Write((UInt16)message.Sequence);
                    ((IRemoteSink)this).Write((byte)message.Kind);
                    // The item writes its own body after the 4-byte header of source, sequence and
                    // kind.
                    message.Items[index].WriteTo(this);
                    end = 10U + this.GetLength();
                    // The stored length covers the 4 header bytes plus the body, not the 2-byte
                    // length field itself. For example, an 8-byte body gives a length of 12.
                    base.WriteAt((UInt16)(end - start), (start - 2));
                }
                // The device's reply code is read through LastResult only after the command has
                // gone through.
                if(this.SendCommand((PortSpeed)502))
                {
                    success = this.LastResult() == ErrorCode.None;
                }
                else
                {
                    success = false;
                }
            }
            catch(Exception)
            {
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Reports the session as alive on every call without checking the link.
        /// </summary>
        public override bool KeepAlive()
        {
            return true;
        }
        /// <summary>
        /// Resets the outgoing buffer and sends command 501. The result is true only if the device
        /// answers ErrorCode.None.
        /// </summary>
        public bool Synchronize()
        {
            this.ResetBuffer();
            bool success;
            if(this.SendCommand((PortSpeed)501))
            {
                success = (this.LastResult() == ErrorCode.None);
            }
            else
            {
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Worker loop. It holds at most one pending message and retries it after a 10 ms pause
        /// until it succeeds or has failed five times. It then pulls the next message, and after
        /// each 500 ms idle pause it checks Connectivity every tenth time. Any exception, including
        /// the one thrown for a lost link, ends the thread through the empty catch.
        /// </summary>
        void Run()
        {
            Message<IPacketComparable> pending = null;
            byte retries = 0;
            byte idleCount = 0;
            try
            {
                while(this.running)
                {
                    if(pending != null)
                    {
                        // On success the slot is cleared and the retry count reset. The same pass
                        // then fetches the next message without waiting.
                        if(this.Transmit(pending) && (ushort)this.LastResult() == 0)
                        {
                            pending = null;
                            retries = 0;
                        }
                        else
                        {
                            // A failed send ends the loop at the next check if Connectivity
                            // reports no link, even with retries left.
                            this.running = Connectivity.IsAvailable();
                            // This is a post-increment, so the comparison sees the count from
                            // before this failure. retries starts again for the next message.
                            if(retries++ > 3)
                            {
                                pending = null;
                                retries = 0;
                            }
                        }
                        Thread.Sleep(10);
                    }
                    if(pending == null)
                    {
                        // This runs both after a success and when nothing was pending, so an empty
                        // queue leads straight to the idle branch below.
                        pending = this.NextMessage();
                    }
                    if(pending == null)
                    {
                        Thread.Sleep(500);
                        // The first idle pass checks Connectivity, and then every tenth pass after
                        // it, which is about every five seconds. idleCount is a byte, so after it
                        // wraps from 255 to 0 one gap is six passes instead of ten.
                        if(idleCount++ % 10 == 0 && !Connectivity.IsAvailable())
                        {
                            // The thrown message text comes from StringTable. The exception only
                            // serves to leave the loop, since the catch below ignores it.
                            throw new Exception(StringTable.Gh());
                        }
                    }
                }
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// Takes messages from the front of the queue and drops each one that a message still
        /// queued behind it matches through CompareTo. It returns the first survivor, or null if
        /// the queue empties. For example, with a queue of A (seq 5), B (seq 6) and A2 (seq 5,
        /// equal items), A is dropped because A2 matches it, B is returned, and A2 stays queued.
        /// </summary>
        Message<IPacketComparable> NextMessage()
        {
            Message<IPacketComparable> message = null;
            int index = 0;
            try
            {
                while(queue.Count > 0)
                {
                    lock(queue)
                    {
                        message = queue[0];
                        queue.RemoveAt(0);
                    }
                    // Each later message is compared against the candidate, not the other way
                    // round, so the newest matching copy is the one that survives.
                    for(index = 0; index < queue.Count; index++)
                    {
                        if(queue[index].CompareTo(message) >= 0)
                        {
                            // Once the candidate is null, every later CompareTo call gets null and
                            // returns -1. The candidate therefore stays dropped for the rest of
                            // this scan.
                            message = null;
                        }
                    }
                    if(message != null)
                    {
                        break;
                    }
                }
            }
            catch(Exception)
            {
                message = null;
            }
            return message;
        }
        /// <summary>
        /// Builds a new thread on every call and sets running before it starts, so Run's first
        /// check already sees true. The return value reflects IsAlive right after the thread
        /// starts.
        /// </summary>
        public bool Start()
        {
            this.running = true;
            this.worker = new Thread(this.Run);
            this.worker.Start();
            return this.worker.IsAlive;
        }
        /// <summary>
        /// Needs Start to have been called, because worker is used without a null check. It clears
        /// running, waits up to one second for Run to notice, and then aborts the thread. Run
        /// checks the flag only between its sleeps and sends.
        /// </summary>
        public void Stop()
        {
            this.running = false;
            if(!this.worker.Join(1000))
            {
                this.worker.Abort();
            }
        }
        /// <summary>
        /// Turns IRequestHandler calls into calls on per-type delegates. Only the session-changed
        /// and session-closed notices are passed on to the wrapped handler.
        /// </summary>
        [Obsolete]
        internal class HandlerAdapter : IRequestHandler
        {
            /// <summary>
            /// The handler that was in place before wrapping. It may be null, and only the two
            /// notices below use it.
            /// </summary>
            IConnectionHandler inner;
            [Obsolete]
            public ItemRecordHandler OnItemRecord;
            [Obsolete]
            public ProgressTrackerHandler OnProgressTracker;
            [Obsolete]
            public LogEntryHandler OnLogEntry;
            [Obsolete]
            public PayloadHandler OnPayload;
            [Obsolete]
            public StateRecordHandler OnStateRecord;
            [Obsolete]
            public CollectorDeviceHandler OnCollectorDevice;
            [Obsolete]
            public CommandRecordHandler OnCommandRecord;
            [Obsolete]
            public SettingsRecordHandler OnSettingsRecord;
            [Obsolete]
            public BatteryLevelHandler OnBatteryLevel;
            [Obsolete]
            public DataHeaderHandler OnDataHeader;
            [Obsolete]
            public SettingsBlockHandler OnSettingsBlock;
            public HandlerAdapter(IConnectionHandler handler)
            {
                inner = handler;
            }
            /// <summary>
            /// The sender argument is dropped and only the message reaches the delegate. A null
            /// delegate here throws NullReferenceException to the calling dispatcher.
            /// </summary>
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<ItemRecord> message)
            {
                return OnItemRecord(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<ProgressTracker> message)
            {
                return OnProgressTracker(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<LogEntry> message)
            {
                return OnLogEntry(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<PayloadAx> message)
            {
                return OnPayload(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<StateRecord> message)
            {
                return OnStateRecord(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<CollectorDevice> message)
            {
                return OnCollectorDevice(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<CommandRecord> message)
            {
                return OnCommandRecord(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<SettingsRecord> message)
            {
                return OnSettingsRecord(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<BatteryLevel> message)
            {
                return OnBatteryLevel(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<DataHeader> message)
            {
                return OnDataHeader(message);
            }
            ErrorCode IRequestHandler.Dispatch(Object sender, Message<SettingsBlock> message)
            {
                return OnSettingsBlock(message);
            }
            /// <summary>
            /// These notices are skipped silently when there was no earlier handler to forward them
            /// to.
            /// </summary>
            void IConnectionHandler.HandleSessionChanged(Object state)
            {
                if(inner != null)
                {
                    inner.HandleSessionChanged(state);
                }
            }
            void IConnectionHandler.HandleSessionClosed(Object state)
            {
                if(inner != null)
                {
                    inner.HandleSessionClosed(state);
                }
            }
        }
        /// <summary>
        /// Has one Dispatch overload per item type that ReceiveMessages can decode. Each
        /// dispatcher's returned ErrorCode becomes the reply code when it is nonzero.
        /// </summary>
        public interface IRequestHandler : IConnectionHandler
        {
            ErrorCode Dispatch(Object sender, Message<ItemRecord> message);
            ErrorCode Dispatch(Object sender, Message<ProgressTracker> message);
            ErrorCode Dispatch(Object sender, Message<LogEntry> message);
            ErrorCode Dispatch(Object sender, Message<PayloadAx> message);
            ErrorCode Dispatch(Object sender, Message<StateRecord> message);
            ErrorCode Dispatch(Object sender, Message<CollectorDevice> message);
            ErrorCode Dispatch(Object sender, Message<CommandRecord> message);
            ErrorCode Dispatch(Object sender, Message<SettingsRecord> message);
            ErrorCode Dispatch(Object sender, Message<BatteryLevel> message);
            ErrorCode Dispatch(Object sender, Message<DataHeader> message);
            ErrorCode Dispatch(Object sender, Message<SettingsBlock> message);
        }
    }
}

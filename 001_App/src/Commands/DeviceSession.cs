/*
 * Runs a framed request/response protocol over a CommandPacket connection, as an abstract base for
 * device sessions. Run polls ReceiveFrame, which collects bytes up to a 193 terminator into the
 * receive buffer. Run then stores the frame's command and sequence bytes and passes control to the
 * subclass's HandleCommand. Outgoing frames are built in the send buffer by SendPacket or
 * SendPacketWithArgs, with a header of last command, sequence flag and command byte.
 * TryExchangeChecked sends one frame and checks the echoed bytes of the reply to set the session
 * state. Both directions share the sequence counter, last command, state and receive buffers, so
 * replies carry the header of the frame just received.
 */
using System;
using System.Collections.Generic;
namespace App.Commands
{
	public abstract class DeviceSession : global::App.Usb.ReaderBase
	{
		/// <summary>
		/// Several names share a value: Ok and Acknowledged are both 0, Retry is 1, Pending 2,
		/// Step3 3, and Failed and Aborted are both 255, so they compare equal. TryExchangeChecked
		/// sets Timeout, NotSynced, BadSequence, BadChecksum and Failed itself; otherwise the state
		/// is the raw status byte of the reply.
		/// </summary>
		public enum SessionStatus : byte
		{
			Ok,
			Acknowledged = 0,
			Retry,
			Pending = 2,
			Step3,
			Step4 = 4,
			Step5,
			Step6 = 6,
			Timeout = 249,
			Rejected = 250,
			NotSynced = 251,
			BadSequence = 252,
			BadChecksum = 253,
			Reserved = 254,
			Failed = 255,
			Aborted = 255
		}

		/// <summary>
		/// Raised once by Run when no valid frame has arrived for 120 seconds; handlers are added
		/// and removed through the compare-and-swap methods below.
		/// </summary>
		private EventHandler timedOut;

		/// <summary>
		/// Full 8-bit counter; NextSequence returns and SetSequence stores only the low 4 bits,
		/// while GetSequenceFlag sends the whole byte.
		/// </summary>
		private byte sequence;

		private global::App.Monitoring.MessageBuffer sendBuffer;

		private global::App.Monitoring.MessageBuffer receiveBuffer;

		protected global::App.Usb.CommandPacket connection;

		/// <summary>
		/// Raw SessionStatus byte from the last exchange; TryExchangeChecked treats only 0 as
		/// success.
		/// </summary>
		protected byte state;

		/// <summary>
		/// Command byte of the most recently received frame, echoed as the first header byte of
		/// every outgoing packet.
		/// </summary>
		private byte lastCommand;

		/// <summary>
		/// Collects the bytes of a frame in progress, possibly across several ReceiveFrame calls;
		/// it grows in 256-byte steps and also supplies the payload for SendPacket.
		/// </summary>
		protected byte[] receivedBytes;

		/// <summary>
		/// Count of bytes collected for the current frame; reset to 0 only when a terminator is
		/// seen.
		/// </summary>
		private int receivedLength;

		/// <summary>
		/// Called by Run after the command and sequence bytes have been read from the receive
		/// buffer, so the subclass reads from the payload onward.
		/// </summary>
		protected abstract void HandleCommand();

		public void AddTimedOutHandler(EventHandler handler)
		{
			// If another thread changes timedOut between the read and the exchange, the combine is
			// redone on the new delegate, so no concurrent add or remove is lost.
			EventHandler eventHandler = this.timedOut;
			EventHandler previous;
			do
			{
				previous = eventHandler;
				EventHandler value = (EventHandler)System.Delegate.Combine(previous, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.timedOut, value, previous);
			}
			while (eventHandler != previous);
		}

		public void RemoveTimedOutHandler(EventHandler handler)
		{
			// Same retry loop as AddTimedOutHandler, removing instead of combining.
			EventHandler eventHandler = this.timedOut;
			EventHandler previous;
			do
			{
				previous = eventHandler;
				EventHandler value = (EventHandler)System.Delegate.Remove(previous, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.timedOut, value, previous);
			}
			while (eventHandler != previous);
		}

		protected byte NextSequence()
		{
			// Increments the stored byte and returns its low nibble, so the outgoing sequence runs
			// 1 to 15 and then 0: from 15 the counter becomes 16 and 0 is returned.
			return (byte)((this.sequence = (byte)(this.sequence + 1)) & 15);
		}

		protected byte GetSequenceFlag()
		{
			// Sets bit 7 on the stored byte without masking it, so a counter of 16 after
			// NextSequence yields 144, not 128.
			return (byte)(this.sequence | 128);
		}

		protected void SetSequence(byte value)
		{
			// Keeps only the low nibble; a received 0x93 is stored as 3.
			this.sequence = (byte)(value & 15);
		}

		protected global::App.Monitoring.MessageBuffer GetSendBuffer()
		{
			return this.sendBuffer;
		}

		protected global::App.Monitoring.MessageBuffer GetReceiveBuffer()
		{
			return this.receiveBuffer;
		}

		protected byte GetLastCommand()
		{
			return this.lastCommand;
		}

		protected void SetLastCommand(byte value)
		{
			this.lastCommand = value;
		}

		public global::App.Usb.CommandPacket GetConnection()
		{
			return this.connection;
		}

		public void SetConnection(global::App.Usb.CommandPacket value)
		{
			this.connection = value;
		}

		public DeviceSession.SessionStatus GetState()
		{
			return (DeviceSession.SessionStatus)this.state;
		}

		public void SetState(DeviceSession.SessionStatus value)
		{
			this.state = (byte)value;
		}

		public DeviceSession(global::App.Usb.CommandPacket connection)
		{
			this.sequence = 0;
			this.receiveBuffer = new global::App.Monitoring.MessageBuffer();
			this.sendBuffer = new global::App.Monitoring.MessageBuffer();
			// Initial capacity only; ReceiveFrame enlarges the array when a frame is longer.
			this.receivedBytes = new byte[256];
			this.connection = connection;
		}

        protected override void Run()
        {
            // Any exception ends the session loop without notice.
            try
            {
                System.DateTime deadline;
                // Idle deadline of 120 seconds, extended each time a frame validates.
                System.DateTime now = DateTime.Now;
                deadline = now.AddSeconds((double)120);
                while (!this.stopRequested && this.GetConnection().IsReady())
                {
                    // A frame counts only when ReceiveFrame finished one (terminator seen) and the
                    // receive buffer validates it; partial or invalid input falls to the idle
                    // branch.
                    if (this.ReceiveFrame() > 0 && this.receiveBuffer.Validate())
                    {
                        deadline = DateTime.Now.AddSeconds((double)120);
                        // Order matters: the first two bytes are consumed here, leaving the
                        // receive buffer positioned for HandleCommand.
                        this.SetLastCommand(this.receiveBuffer.ReadByte());
                        this.SetSequence(this.receiveBuffer.ReadByte());
                        this.HandleCommand();
                    }
                    else
                    {
                        if (DateTime.Now > deadline)
                        {
                            // Handlers get null EventArgs; setting stopRequested afterwards ends
                            // the loop at the next check.
                            if (this.timedOut != null)
                            {
                                this.timedOut(this, null);
                            }
                            this.stopRequested = true;
                        }
                        // Sleeps only when nothing was received, so back-to-back frames are
                        // handled without delay.
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

		private int ReceiveFrame()
		{
			// Returns the frame length including the terminator byte 193, or 0 when no complete
			// frame is ready; bytes read so far stay in receivedBytes for the next call.
			byte value = 0;
			int result = 0;
			System.DateTime deadline = DateTime.MinValue;
			try
			{
				while (this.GetConnection().TryReadByte(ref value))
				{
					// Grows by 256 whenever full, so a 300-byte frame leaves a 512-byte array.
					if (this.receivedBytes.Length <= this.receivedLength)
					{
						System.Array.Resize<byte>(ref this.receivedBytes, this.receivedBytes.Length + 256);
					}
					this.receivedBytes[this.receivedLength++] = value;
					if (value == 193)
					{
						// The whole array is handed over, and SetByteCount limits it to this
						// frame's bytes, terminator included.
						this.GetReceiveBuffer().ReplaceContent(this.receivedBytes);
						this.GetReceiveBuffer().SetByteCount(this.receivedLength);
						result = this.receivedLength;
						this.receivedLength = 0;
						break;
					}
					// The inter-byte deadline starts at the first non-terminator byte and uses the
					// connection's read timeout; once it has passed, reading stops and the partial
					// frame is kept.
					if (deadline == DateTime.MinValue)
					{
						deadline = DateTime.Now.AddMilliseconds((double)this.GetConnection().ReceiveFrame().GetReadTimeout());
					}
					else
					{
						if (DateTime.Now <= deadline)
						{
							continue;
						}
						break;
					}
				}
			}
			catch (Exception)
			{
				// On error only the receive buffer is reset; receivedLength keeps its count.
				this.GetReceiveBuffer().BeginFrame();
			}
			return result;
		}

		protected bool TryExchange(int timeout)
		{
			// No minimum reply length; TryExchangeRetry instead uses a fixed 250 ms timeout and
			// only reads expectedLength.
			return this.TryExchangeWithTimeout(0, timeout);
		}

		protected bool TryExchangeRetry(ref int expectedLength)
		{
			return this.TryExchangeWithTimeout(expectedLength, 250);
		}

		protected bool TryExchangeWithTimeout(int expectedLength, int timeout)
		{
			return this.TryExchangeChecked(expectedLength, timeout, true);
		}

		protected bool TryExchangeChecked(int expectedLength, int timeout, bool expectReply)
		{
			try
			{
				// Delay is called with the timeout before the frame is written.
				this.GetConnection().Delay(timeout);
				if (this.GetConnection().WriteBytes(this.GetSendBuffer().ReadAll(), 0, this.GetSendBuffer().GetByteCount()))
				{
					if (expectReply)
					{
						// The reply's first byte must equal index 1 of the sent frame, and the low
						// nibble of its second byte must equal index 2; the third byte becomes the
						// state.
						if (this.ReceiveFrame() > 0 && this.GetReceiveBuffer().Validate())
						{
							if (this.GetSendBuffer().ReadAll()[1] != this.GetReceiveBuffer().ReadByte())
							{
								this.SetState(DeviceSession.SessionStatus.BadChecksum);
							}
							else
							{
								if (this.GetSendBuffer().ReadAll()[2] != (this.GetReceiveBuffer().ReadByte() & 15))
								{
									this.SetState(DeviceSession.SessionStatus.BadSequence);
								}
								else
								{
									this.SetState((DeviceSession.SessionStatus)this.GetReceiveBuffer().ReadByte());
								}
							}
						}
						else
						{
							// Validate is called again on the receive buffer before the state is
							// set to NotSynced.
							this.GetReceiveBuffer().Validate();
							this.SetState(DeviceSession.SessionStatus.NotSynced);
						}
					}
					else
					{
						// With expectReply false, a successful write alone yields Ok.
						this.SetState(DeviceSession.SessionStatus.Ok);
					}
				}
				else
				{
					// A failed write becomes an exception, so the catch below sets Failed.
					throw new Exception(global::App.Resources2.StringTable.Ji());
				}
			}
			catch (Exception)
			{
				this.SetState(DeviceSession.SessionStatus.Failed);
			}
			// The code subtracts 3 from the received byte count before comparing; with
			// expectedLength 4 and 6 bytes received, 3 < 4 turns Ok into Timeout.
			if (expectedLength > 0 && this.GetState() == DeviceSession.SessionStatus.Ok && this.GetReceiveBuffer().GetByteCount() - 3 < expectedLength)
			{
				this.SetState(DeviceSession.SessionStatus.Timeout);
			}
			// Only Ok, or its alias Acknowledged, counts as success.
			return this.GetState() == DeviceSession.SessionStatus.Ok;
		}

		protected void SendCommand(byte command)
		{
			this.SendPacketWithArgs(command, null);
		}

		protected void SendPacket(byte command, int length)
		{
			try
			{
				// Header order is last received command, sequence flag, then this command; the
				// payload is the first length bytes of receivedBytes, and no reply is awaited.
				this.GetSendBuffer().BeginFrame();
				((global::App.Usb.FrameWriter)this.GetSendBuffer()).Write(this.GetLastCommand());
				((global::App.Usb.FrameWriter)this.GetSendBuffer()).Write(this.GetSequenceFlag());
				((global::App.Usb.FrameWriter)this.GetSendBuffer()).Write(command);
				if (length > 0)
				{
					this.GetSendBuffer().Write(this.receivedBytes, 0, length);
				}
				this.GetSendBuffer().EndFrame();
				// The write result is ignored and any exception is swallowed, so the caller gets
				// no signal of a failed send.
				this.GetConnection().WriteBytes(this.GetSendBuffer().ReadAll(), 0, this.GetSendBuffer().GetByteCount());
			}
			catch (Exception)
			{
			}
		}

		protected void SendPacketWithArgs(byte command, object[] args)
		{
			try
			{
				this.GetSendBuffer().BeginFrame();
				((global::App.Usb.FrameWriter)this.GetSendBuffer()).Write(this.GetLastCommand());
				((global::App.Usb.FrameWriter)this.GetSendBuffer()).Write(this.GetSequenceFlag());
				((global::App.Usb.FrameWriter)this.GetSendBuffer()).Write(command);
				// Arguments are serialized by WriteObjects between the header and EndFrame.
				this.GetSendBuffer().WriteObjects(args);
				this.GetSendBuffer().EndFrame();
				this.GetConnection().WriteBytes(this.GetSendBuffer().ReadAll(), 0, this.GetSendBuffer().GetByteCount());
			}
			catch (Exception)
			{
			}
		}
	}
}

/*
 * Drives a command/response device over the link returned by Link(). Each command resets the
 * shared commandBuffer, writes an opcode byte and its arguments, and appends a checksum.
 * ExecuteCommand then sends the frame and reads the reply into the shared responseBuffer, which
 * callers read from the start, beginning with a status byte. Block reads and writes first send an
 * address with opcode 3. They then move data in chunks capped by GetActiveCode or Timeout, retry
 * after failures, and report progress through responseReceived. Run polls the same link and
 * response buffer for frames sent without a request and stores their first byte as the state.
 */
using System;
using System.IO;
using System.Threading;
using App.Commands;
using App.Hardware;
using App.Messages;
using App.Monitoring;
using App.Protocol;
using App.Resources2;
using App.Settings;

namespace App.Usb {
public abstract class IReader : ReaderBase, IUsbDevice
{
	/// <summary>
	/// Invoked by ReportProgress with the expected reply length just before each command is sent.
	/// </summary>
	public IReader.ProgressHandler Progress;

	/// <summary>
	/// Holds one handler; RegisterHandler replaces it rather than adding to it. Block transfers
	/// raise it with the progress tracker and its code.
	/// </summary>
	protected EventHandler responseReceived;

	/// <summary>
	/// Only read and written through ReadPendingValue and WritePendingValue; nothing else in this
	/// class uses it.
	/// </summary>
	private UsbCallback pendingValue;

	/// <summary>
	/// Outgoing frame buffer. Every command method resets it first, so a frame never carries bytes
	/// from an earlier command.
	/// </summary>
	private FrameWriter commandBuffer;

	/// <summary>
	/// Filled by ReceiveResponse or ReadAvailable. Callers consume it in order with ReadByte,
	/// ReadUInt16 or ReadUInt32, so the reads must follow the reply's byte layout.
	/// </summary>
	private FrameWriter responseBuffer;

	private CommandPacket link;

	/// <summary>
	/// Raw staging area of 256 bytes. Incoming bytes land here and are then copied into
	/// responseBuffer.
	/// </summary>
	private byte[] receiveBuffer;

	/// <summary>
	/// Set by Run from the first byte of each valid frame that arrives without a request.
	/// </summary>
	private SensorCode state;

	/// <summary>
	/// Returned by Buffer(); assigned once in the static constructor and not changed elsewhere in
	/// this class.
	/// </summary>
	protected static ushort DefaultTimeoutMs;

	static IReader()
	{
		DefaultTimeoutMs = 32760;
	}

	public UsbCallback ReadPendingValue()
	{
		return this.pendingValue;
	}

	public void WritePendingValue(UsbCallback value)
	{
		this.pendingValue = value;
	}

	public abstract bool LegacyNotifyCode(Priority priority, uint code, int timeout);

	public abstract bool LegacyNotify(Priority priority, Reserved reserved, int timeout);

	public abstract bool LegacyGetFlag(out bool flag, int timeout);

	public abstract bool TryReadLicense(ref DataHeader header, int timeout);

	public abstract bool LegacyDispatch(string name, int timeout);

	public abstract bool LegacyGetFlagByName(string name, out bool flag, int timeout);

	public abstract bool LegacyGetFlagAlt(out bool flag, int timeout);

	public abstract bool LegacySetWord(ref ushort value, int timeout);

	public abstract bool LegacySetWordAlt(ref ushort value, int timeout);

	public abstract bool LegacyAcknowledge(int timeout);

	protected FrameWriter CommandBuffer()
	{
		return this.commandBuffer;
	}

	protected FrameWriter ResponseBuffer()
	{
		return this.responseBuffer;
	}

	public CommandPacket Link()
	{
		return this.link;
	}

	public int Timeout()
	{
		// Largest payload for one WriteChunk: the link's Handle() minus 4, capped at 28. Handle 64
		// gives 28; Handle 20 gives 16.
		return Math.Min(28, this.Link().Handle() - 4);
	}

	public int GetActiveCode()
	{
		// Largest payload for one ReadChunk: Baud() minus 4, capped at 240. ReadChunk expects
		// length + 4 reply bytes, so Baud 64 allows 60 data bytes.
		return Math.Min(240, this.Link().Baud() - 4);
	}

	public uint Buffer()
	{
		return IReader.DefaultTimeoutMs;
	}

	public uint LegacyByteCount()
	{
		return (uint)0;
	}

	public uint Timeout2()
	{
		// Always 2, because LegacyByteCount returns 0.
		return this.LegacyByteCount() + (uint)2;
	}

	public void RegisterHandler(EventHandler eventHandler)
	{
		this.responseReceived = eventHandler;
	}

	public SensorCode State()
	{
		return this.state;
	}

	public void SetState(SensorCode value)
	{
		this.state = value;
	}

	public IReader(CommandPacket packet)
	{
		this.commandBuffer = new FrameWriter();
		this.responseBuffer = new FrameWriter();
		this.link = packet;
		this.receiveBuffer = new byte[256];
	}

	~IReader()
	{
	}

	protected void RaiseResponseReceived(object value, ushort code)
	{
		if (this.responseReceived != null)
		{
			// Subscribers get a two-element array holding the value and the boxed ushort code, in
			// that order.
			this.responseReceived(this, new ValueEventArgs(new object[2] { value, code }));
		}
	}

	public virtual bool ReadPageParams(ref DeviceSerial serial, int timeout)
	{
		// The serial is cleared before the read, so on failure the caller is left with a cleared
		// value rather than stale data.
		serial.Clear();
		bool result = true;
		byte[] array = new byte[8];
		// Reads 8 bytes from device address 4 through the chunked, retrying block read.
		if (this.LegacyReceiveBlock(4u, ref array, 0, (ushort)array.Length, timeout))
		{
			serial = (DeviceSerial)array;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public virtual bool ReadByte(ref byte value, int timeout)
	{
		bool result = true;
		byte[] array = new byte[1];
		// Reads a single byte from device address 13 through the same block read.
		if (this.LegacyReceiveBlock(13u, ref array, 0, (ushort)array.Length, timeout))
		{
			value = array[0];
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool LegacyExchangeBytes(byte[] request, int offset, int length, ref byte[] response, int responseOffset, int responseLength, int timeout)
	{
		bool result = true;
		// The request bytes are copied as given and no checksum is appended, so the caller must
		// supply a complete frame.
		this.CommandBuffer().Reset();
		this.CommandBuffer().Write(request, length);
		if (this.ExecuteCommand(responseLength, timeout))
		{
			// Copies exactly responseLength bytes from the start of the reply into response at
			// responseOffset.
			Array.Copy(this.ResponseBuffer().ReadAll(), 0, response, responseOffset, responseLength);
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool TryInitializeDevice(ChannelFlags flags, int timeout)
	{
		Level level;
		// Primary maps to High, Secondary to Medium and Tertiary to Low; None and any other value
		// send Level.None.
		switch (flags)
		{
		case ChannelFlags.Primary:
			level = Level.High;
			break;
		case ChannelFlags.Secondary:
			level = Level.Medium;
			break;
		case ChannelFlags.Tertiary:
			level = Level.Low;
			break;
		case ChannelFlags.None:
		default:
			level = Level.None;
			break;
		}
		return this.SetFlowMode(level, timeout);
	}

	public bool SetFlowMode(Level level, int timeout)
	{
		this.commandBuffer.Reset();
		// Opcode 0, followed by the level byte.
		this.commandBuffer.Write((byte)0);
		this.commandBuffer.Write((byte)level);
		this.commandBuffer.AppendChecksum();
		bool result;
		if (this.ExecuteCommand(2, timeout))
		{
			byte status = this.ResponseBuffer().ReadByte();
			// Succeeds only when the first reply byte is 26 and the second is anything but 16.
			result = ((status == 26) ? (this.ResponseBuffer().ReadByte() != 16) : false);
		}
		else
		{
			result = false;
		}
		return result;
	}

	protected override void Run()
	{
		try
		{
			// Runs until a stop is requested or the link reports not ready. Any exception ends the
			// loop silently.
			while (!this.stopRequested && this.Link().IsReady())
			{
				// Validate is only consulted when at least one byte arrived, so an empty read
				// sleeps instead of parsing.
				if (this.ReadAvailable() > 0 && this.ResponseBuffer().Validate())
				{
					this.SetState((SensorCode)this.ResponseBuffer().ReadByte());
					this.Flush();
				}
				else
				{
					// Sleeps 100 ms between polls when no valid frame is waiting.
					Thread.Sleep(100);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	private int ReadAvailable()
	{
		int count = 0;
		try
		{
			// Drains every byte the link will give without blocking. The count is the number of
			// bytes stored into receiveBuffer.
			while (this.Link().TryReadByte(ref this.receiveBuffer[count]))
			{
				count++;
			}
			// The response buffer is replaced even when zero bytes arrived, so it then holds an
			// empty frame.
			this.responseBuffer.Reset();
			this.responseBuffer.Write(this.receiveBuffer, count);
			return count;
		}
		catch (Exception)
		{
			// Any exception, including an index past the 256-byte buffer, reports zero bytes.
			return 0;
		}
	}

	private int ReceiveResponse(int length)
	{
		int count = 0;
		try
		{
			// ReadBytes may return fewer than length bytes. The caller compares the count against
			// the length it needs.
			count = this.Link().ReadBytes(this.receiveBuffer, 0, length);
			this.responseBuffer.Reset();
			this.responseBuffer.Write(this.receiveBuffer, count);
			return count;
		}
		catch (Exception)
		{
			return 0;
		}
	}

	private void ReportProgress(int value)
	{
		if (this.Progress != null)
		{
			this.Progress(value);
		}
	}

	protected virtual bool ExecuteCommand(int responseLength, int timeout)
	{
		bool result = false;
		try
		{
			// The timeout is handed to the link's Delay before sending, not used as a read limit
			// here.
			this.Link().Delay(timeout);
			this.ReportProgress(responseLength);
			// Success needs all three in order: the whole frame written, at least responseLength
			// bytes received, and a passing Validate. Short-circuiting means no read happens after
			// a failed write.
			if (this.Link().WriteBytes(this.commandBuffer.ReadAll(), 0, this.commandBuffer.GetByteCount()) && this.ReceiveResponse(responseLength) >= responseLength && this.responseBuffer.Validate())
			{
				result = true;
			}
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	public bool LegacyReceiveBlock(uint address, ref byte[] data, int offset, ushort length, int timeout)
	{
		ProgressTracker tracker = default(ProgressTracker);
		// Uses a default tracker for transfers that take no progress tracker.
		return this.LegacyReceiveBlockWithState(address, ref data, offset, length, timeout, ref tracker);
	}

	public bool LegacyReceiveBlockWithState(uint address, ref byte[] data, int offset, ushort length, int timeout, ref ProgressTracker tracker)
	{
		// Despite the write-style callee name, this copies bytes from the device into data.
		return this.WriteBlockRetry(address, ref data, offset, length, timeout, ref tracker);
	}

	private bool ReadChunk(int length, int timeout)
	{
		// The block loop already caps chunks at GetActiveCode, so this throw is reached only
		// through a direct oversize call. The block loop's catch turns it into failure.
		if (length > this.GetActiveCode())
		{
			throw new Exception(StringTable.CachedString736());
		}
		this.commandBuffer.Reset();
		// Opcode 1, followed by the number of bytes wanted.
		this.commandBuffer.Write((byte)1);
		this.commandBuffer.Write((byte)length);
		this.commandBuffer.AppendChecksum();
		bool result;
		if (this.ExecuteCommand(length + 4, timeout))
		{
			byte status = this.ResponseBuffer().ReadByte();
			// Success needs status 26 and an echoed length equal to the request. The data bytes
			// follow those two in responseBuffer.
			result = ((status == 26) ? (this.ResponseBuffer().ReadByte() == length) : false);
		}
		else
		{
			result = false;
		}
		return result;
	}

	protected bool WriteByCode(ResponseCode code, ref byte[] data, ushort length, int timeout)
	{
		// Reads from the address given by the enum's numeric value into data starting at index 0.
		return this.LegacyReceiveBlock((uint)code, ref data, 0, length, timeout);
	}

	public bool WriteAt(uint address, ref byte[] data, ushort length, int timeout)
	{
		// Same block read as WriteByCode, with a caller-supplied address and offset 0.
		return this.LegacyReceiveBlock(address, ref data, 0, length, timeout);
	}

	public bool WriteBlockRetry(uint address, ref byte[] data, int offset, ushort length, int timeout, ref ProgressTracker tracker)
	{
		ushort done = 0;
		byte retries = 0;
		bool addressed = false;
		// Starting at -5 makes the first successful chunk report at any percent of 0 or more.
		// After that, reports come every 5 points and at 100.
		int lastPercent = -5;
		try
		{
			// Retries count consecutive failed attempts. Three in a row end the loop, and
			// the call then succeeds only if every byte arrived.
			while (done < length && retries < 3)
			{
				// The first pass always skips this branch and sends the address first. A failed
				// chunk clears addressed, so the address is resent before the next attempt.
				if (addressed)
				{
					// Example with length 500 and a chunk limit of 240: the chunks are 240, 240
					// and 20. The address advances with each chunk, so a resend resumes where the
					// read stopped.
					byte chunk = (byte)Math.Min(this.GetActiveCode(), length - done);
					if (this.ReadChunk(chunk, timeout))
					{
						Array.Copy(this.ResponseBuffer().ReadBytes(chunk), 0, data, offset + done, chunk);
						done += (ushort)chunk;
						address += (uint)chunk;
						retries = 0;
						if (!tracker.IsInvalid())
						{
							tracker.Increment();
							if (tracker.Percent >= lastPercent + 5 || tracker.Percent == 100)
							{
								this.RaiseResponseReceived(tracker, tracker.Code);
								lastPercent = tracker.Percent;
							}
						}
					}
					else
					{
						addressed = false;
						retries++;
					}
				}
				if (!addressed)
				{
					addressed = this.SendAddress(address, timeout);
					Thread.Sleep(50);
					if (!addressed)
					{
						retries++;
					}
				}
			}
		}
		catch (Exception)
		{
			// An exception discards progress, so the call fails unless length was 0. A zero length
			// never enters the loop and returns true.
			done = 0;
		}
		return done == length;
	}

	public bool LegacySendBlock(uint address, byte[] data, int offset, ushort length, int timeout)
	{
		ProgressTracker tracker = default(ProgressTracker);
		return this.LegacySendBlockWithState(address, data, offset, length, timeout, ref tracker);
	}

	public bool LegacySendBlockWithState(uint address, byte[] data, int offset, ushort length, int timeout, ref ProgressTracker tracker)
	{
		// The address is narrowed to 16 bits, so 0x12345 becomes 0x2345.
		return this.WriteArrayRetry((ushort)address, data, offset, length, timeout, ref tracker);
	}

	private bool WriteChunk(byte[] data, ushort offset, ushort length, int timeout)
	{
		if (length > this.Timeout())
		{
			throw new Exception(StringTable.CachedString736());
		}
		this.commandBuffer.Reset();
		// Opcode 2, then the length and the payload bytes. The reply is a single status byte that
		// must be 26.
		this.commandBuffer.Write((byte)2);
		this.commandBuffer.Write((byte)length);
		this.commandBuffer.WriteRange(data, offset, length);
		this.commandBuffer.AppendChecksum();
		bool result;
		if (this.ExecuteCommand(1, timeout))
		{
			byte status = this.ResponseBuffer().ReadByte();
			result = (status == 26);
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool WriteStream(ushort address, Stream stream, ushort length, int timeout)
	{
		bool result;
		try
		{
			byte[] array = new byte[(int)length];
			int read = 0;
			int count;
			// Loops because Stream.Read may return fewer bytes than asked. A read of 0 means the
			// stream ended early.
			while (read < length && (count = stream.Read(array, read, length - read)) > 0)
			{
				read += count;
			}
			// Nothing is sent unless exactly length bytes were read.
			result = read == length && this.LegacySendBlock((uint)address, array, 0, length, timeout);
		}
		catch (Exception)
		{
			result = false;
		}
		return result;
	}

	public bool WriteArrayAt(ushort address, byte[] data, ushort length, int timeout)
	{
		return this.LegacySendBlock((uint)address, data, 0, length, timeout);
	}

	public bool WriteArrayRetry(ushort address, byte[] data, int offset, ushort length, int timeout, ref ProgressTracker tracker)
	{
		ushort done = 0;
		byte retries = 0;
		bool addressed = false;
		int lastPercent = -5;
		// Besides the 5-point steps, a report is also forced once at least a second has passed
		// since the last one.
		DateTime nextReport = DateTime.Now;
		try
		{
			while (done < length && retries < 3)
			{
				if (addressed)
				{
					// Example with length 100 and Timeout() of 28: the chunks are 28, 28, 28 and
					// 16.
					byte chunk = (byte)Math.Min(this.Timeout(), length - done);
					if (this.WriteChunk(data, (ushort)(offset + done), chunk, timeout))
					{
						done += (ushort)chunk;
						retries = 0;
						if (!tracker.IsInvalid())
						{
							tracker.Increment();
							if (tracker.Percent >= lastPercent + 5 || DateTime.Now >= nextReport || tracker.Percent == 100)
							{
								this.RaiseResponseReceived(tracker, tracker.Code);
								lastPercent = tracker.Percent;
								nextReport = DateTime.Now.AddSeconds(1.0);
							}
						}
					}
					else
					{
						addressed = false;
						retries++;
					}
				}
				if (!addressed)
				{
					// The resend address is recomputed as the start address plus the bytes already
					// written, so retries resume at the failed chunk.
					addressed = this.SendAddress((uint)(address + done), timeout);
					Thread.Sleep(50);
					if (!addressed)
					{
						retries++;
					}
				}
			}
		}
		catch (Exception)
		{
			done = 0;
		}
		return done == length;
	}

	public bool SendAddress(uint address, int timeout)
	{
		this.commandBuffer.Reset();
		// Opcode 3, then the address as written by FrameWriter's uint overload, then the checksum.
		// A single status byte of 26 means success.
		this.commandBuffer.Write((byte)3);
		this.commandBuffer.Write(address);
		this.commandBuffer.AppendChecksum();
		bool result;
		if (this.ExecuteCommand(1, timeout))
		{
			byte status = this.ResponseBuffer().ReadByte();
			result = (status == 26);
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool PlaySequence(bool flag, ChannelLimits[] sequence, int index, int timeout)
	{
		Offset mode;
		byte count = 1;
		// Profiles are matched by array reference, not by contents, so an equal copy of a profile
		// falls through to the last branch.
		if (sequence == MotionProfiles.HomeSteps)
		{
			mode = Offset.Repeated;
		}
		else if (sequence == MotionProfiles.SlowStart)
		{
			mode = Offset.Long;
		}
		else if (sequence == MotionProfiles.ForwardSteps)
		{
			mode = Offset.Short;
			count = 4;
		}
		else if (sequence == MotionProfiles.PauseSteps)
		{
			mode = Offset.Repeated;
			count = 3;
		}
		else if (sequence == MotionProfiles.CurveSteps)
		{
			mode = Offset.Continuous;
		}
		else if (sequence == MotionProfiles.CombinedSteps)
		{
			// CombinedSteps first sends Long with count 1; the return value reflects only the
			// second, Repeated, command.
			this.SetChannelModeWithCount(Offset.Long, (byte)1, timeout);
			mode = Offset.Repeated;
		}
		else
		{
			mode = Offset.Repeated;
			// For an unknown sequence the count is its length truncated to a byte.
			count = (byte)sequence.LongLength;
		}
		return this.SetChannelModeWithCount(mode, count, timeout);
	}

	public bool SetChannelMode(Offset mode, int timeout)
	{
		return this.SetChannelModeWithCount(mode, (byte)1, timeout);
	}

	public bool SetChannelModeWithCount(Offset mode, byte count, int timeout)
	{
		bool result;
		// Packs the mode into the low nibble and the count into the high nibble. Count 3 gives
		// 0x30 | (mode & 0xF); counts above 15 lose their high bits in the byte cast.
		byte code = (byte)((byte)mode & 0xF | count << 4);
		int delay;
		// Post-command wait in ms. Repeated with count 3 gives 274*3-235 = 587. Grouped with count
		// 4 gives 672+1096+765 = 2533.
		switch (mode)
		{
		case Offset.Short:
			delay = 480;
			break;
		case Offset.Long:
			delay = 672;
			break;
		case Offset.Grouped:
			delay = 672 + 274 * count + (count - 1) / 3 * 765;
			break;
		case Offset.Repeated:
			delay = 274 * count - 235;
			break;
		case Offset.Sustained:
		case Offset.Alternating:
		case Offset.Continuous:
			delay = 4000;
			break;
		default:
			delay = 500;
			break;
		}
		this.commandBuffer.Reset();
		this.commandBuffer.Write((byte)4);
		this.commandBuffer.Write(code);
		this.commandBuffer.AppendChecksum();
		if (this.ExecuteCommand(2, timeout))
		{
			byte status = this.ResponseBuffer().ReadByte();
			result = (status == 26);
		}
		else
		{
			result = false;
		}
		if (result)
		{
			// The wait happens only after an accepted command, so failures return at once.
			Thread.Sleep(delay);
		}
		return result;
	}

	public bool WriteCommandBytes(byte[] data, byte offset, byte length, int timeout)
	{
		this.commandBuffer.Reset();
		// Opcode 5, then length, offset and the data bytes. Both reply bytes must equal 26.
		this.commandBuffer.Write((byte)5);
		this.commandBuffer.Write(length);
		this.commandBuffer.Write(offset);
		this.commandBuffer.WriteArray(data);
		this.commandBuffer.AppendChecksum();
		bool result;
		if (this.ExecuteCommand(2, timeout))
		{
			result = this.ResponseBuffer().ReadByte() == 26 && this.ResponseBuffer().ReadByte() == 26;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool LegacySendFrame(ushort address, byte[] data, byte offset, int length, int timeout)
	{
		bool result = true;
		if (this.SendAddress(address, timeout))
		{
			// Sends the address once, then writes pieces of at most 255 bytes. A length of 600
			// goes as 255, 255 and 90, and the first failed piece stops the loop.
			while (result && length > 0)
			{
				byte chunk = (byte)Math.Min(255, length);
				length -= chunk;
				result = this.WriteCommandBytes(data, offset, chunk, timeout);
				offset += chunk;
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool WriteCommandBytesAlt(byte[] data, byte offset, byte length, int timeout)
	{
		this.commandBuffer.Reset();
		// Same frame as WriteCommandBytes with opcode 6, but the second reply byte must be 23.
		this.commandBuffer.Write((byte)6);
		this.commandBuffer.Write(length);
		this.commandBuffer.Write(offset);
		this.commandBuffer.WriteArray(data);
		this.commandBuffer.AppendChecksum();
		bool result;
		if (this.ExecuteCommand(2, timeout))
		{
			result = this.ResponseBuffer().ReadByte() == 26 && this.ResponseBuffer().ReadByte() == 23;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool LegacySendFrameAlt(ushort address, byte[] data, byte offset, int length, int timeout)
	{
		bool result = true;
		if (this.SendAddress(address, timeout))
		{
			while (result && length > 0)
			{
				byte chunk = (byte)Math.Min(255, length);
				length -= chunk;
				result = this.WriteCommandBytesAlt(data, offset, chunk, timeout);
				offset += chunk;
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	public virtual bool TrySetTimestamp(DateTime dateTime, Flag flag, int timeout)
	{
		// The flag argument is ignored; only the time is sent.
		return this.SetClock(dateTime, timeout);
	}

	public virtual bool SetClock(DateTime dateTime, int timeout)
	{
		this.commandBuffer.Reset();
		// Opcode 7, then six BCD bytes in order: second, minute, hour, day, month, and the year
		// minus 1900.
		this.commandBuffer.Write((byte)7);
		this.commandBuffer.Write(ProtocolUtilities.ToBcd((byte)dateTime.Second));
		this.commandBuffer.Write(ProtocolUtilities.ToBcd((byte)dateTime.Minute));
		this.commandBuffer.Write(ProtocolUtilities.ToBcd((byte)dateTime.Hour));
		this.commandBuffer.Write(ProtocolUtilities.ToBcd((byte)dateTime.Day));
		this.commandBuffer.Write(ProtocolUtilities.ToBcd((byte)dateTime.Month));
		this.commandBuffer.Write(ProtocolUtilities.ToBcd((byte)(dateTime.Year - 1900)));
		this.commandBuffer.AppendChecksum();
		bool result;
		if (this.ExecuteCommand(1, timeout))
		{
			byte status = this.ResponseBuffer().ReadByte();
			result = (status == 26);
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool TryReadDate(ref DateTime dateTime, int timeout)
	{
		return this.ReadClockValue(ref dateTime, timeout);
	}

	public bool ReadCounter(ref uint value, int timeout)
	{
		bool result = true;
		this.commandBuffer.Reset();
		this.commandBuffer.Write((byte)8);
		this.commandBuffer.AppendChecksum();
		// Opcode 8 expects 7 reply bytes. After status 26, the next four bytes are read as a uint
		// counter.
		if (this.ExecuteCommand(7, timeout) && this.ResponseBuffer().ReadByte() == 26)
		{
			value = this.ResponseBuffer().ReadUInt32();
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool ReadClockValue(ref DateTime dateTime, int timeout)
	{
		bool result = true;
		uint value = 0u;
		if (this.ReadCounter(ref value, timeout))
		{
			// The device counter is turned into a DateTime by TimeConverter.
			dateTime = TimeConverter.ToDateTime(value);
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool TryPing(int timeout)
	{
		this.commandBuffer.Reset();
		// Opcode 9 with no payload; success is a single status byte of 26.
		this.commandBuffer.Write((byte)9);
		this.commandBuffer.AppendChecksum();
		bool result;
		if (this.ExecuteCommand(1, timeout))
		{
			byte status = this.ResponseBuffer().ReadByte();
			result = (status == 26);
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool LegacyReadStatus(ref BatteryLevel level, int timeout)
	{
		bool result = true;
		byte status = 0;
		DataHeader header = default(DataHeader);
		// Both the abstract header read and the status byte read must succeed before the level is
		// updated.
		if (this.TryReadLicense(ref header, timeout) && this.ReadStatusByte(ref status, timeout))
		{
			level.Update(status, header);
		}
		else
		{
			result = false;
		}
		return result;
	}

	protected bool ReadStatusByte(ref byte value, int timeout)
	{
		bool result = true;
		this.CommandBuffer().Reset();
		this.CommandBuffer().Write((byte)17);
		this.CommandBuffer().AppendChecksum();
		// Opcode 17 expects 4 bytes with status 26. Any failure falls back to opcode 10 rather
		// than failing outright.
		if (this.ExecuteCommand(4, timeout) && this.ResponseBuffer().ReadByte() == 26)
		{
			value = this.ResponseBuffer().ReadByte();
		}
		else
		{
			result = this.ReadStatusFallback(ref value, timeout);
		}
		return result;
	}

	protected bool ReadStatusFallback(ref byte value, int timeout)
	{
		bool result = true;
		this.commandBuffer.Reset();
		this.commandBuffer.Write((byte)10);
		this.commandBuffer.AppendChecksum();
		// Opcode 10 expects 6 bytes. Two leading 26 bytes precede a ushort that MapToLevel
		// converts to the level byte.
		if (this.ExecuteCommand(6, timeout) && this.ResponseBuffer().ReadByte() == 26 && this.ResponseBuffer().ReadByte() == 26)
		{
			value = ProtocolUtilities.MapToLevel(this.ResponseBuffer().ReadUInt16());
		}
		else
		{
			result = false;
		}
		return result;
	}

	protected bool ClearDevice(ushort address, int timeout)
	{
		this.commandBuffer.Reset();
		// Opcode 11 with no payload.
		this.commandBuffer.Write((byte)11);
		this.commandBuffer.AppendChecksum();
		bool result;
		if (this.ExecuteCommand(1, timeout) && this.ResponseBuffer().ReadByte() == 26)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	public void SendIdle()
	{
		// Writes a single unframed byte 16 with no checksum and reads no reply.
		this.Link().WriteByte((byte)16);
	}

	protected void Flush()
	{
		try
		{
			this.State();
		}
		catch (Exception)
		{
		}
	}

	public delegate void ProgressHandler(int value);

	/// <summary>
	/// Numeric values are used as device addresses by WriteByCode. Several members share a value
	/// (Address04 to Address06 are all 2), so mapping a number back to a name is ambiguous.
	/// </summary>
	protected enum ResponseCode : int
	{
		Address01 = 40,
		Address02 = 254,
		Address03 = 256,
		Address04 = 2,
		Address05 = 2,
		Address06 = 2,
		Address07 = 4,
		Address08 = 5,
		Address09 = 11,
		Address10 = 12,
		Address11 = 13,
		Address12 = 14,
		Address13 = 18,
		Address14 = 19,
		Address15 = 23,
		Address16 = 24,
		Address17 = 28,
		Address18 = 30,
		Address19 = 31,
		Address20 = 33,
		Address21 = 35,
		Address22 = 39,
		Address23 = 40,
		Address24 = 41,
		Address25 = 45,
		Address26 = 47,
		Address27 = 51,
		Address28 = 55,
		Address29 = 57,
		Address30 = 77,
		Address31 = 79,
		Address32 = 83,
		Address33 = 87,
		Address34 = 88,
		Address35 = 77,
		Address36 = 78,
		Address37 = 79,
		Address38 = 80,
		Address39 = 80,
		Address40 = 81,
		Address41 = 85,
		Address42 = 87,
		Address43 = 91,
		Address44 = 95,
		Address45 = 97,
		Address46 = 101,
		Address47 = 102,
		Address48 = 103,
		Address49 = 105,
		Address50 = 106,
		Address51 = 107,
		Address52 = 111,
		Address53 = 112,
		Address54 = 114,
		Address55 = 115,
		Address56 = 116,
		Address57 = 118,
		Address58 = 122,
		Address59 = 123,
		Address60 = 127,
		Address61 = 131,
		Address62 = 135,
		Address63 = 139,
		Address64 = 143
	}
}
}

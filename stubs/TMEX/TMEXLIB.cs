// Stand-in for TMEX (TMEXLIB, the 1-Wire driver API of IBFS32.DLL) and the bus behind it, with one
// simulated M8000 reader on that bus: a ROM id, a clock, a model byte and its records. The reader answers
// the bytes and bits that M8000.cs sends for each command. No port or hardware is touched.
using System;
using System.Collections.Generic;

public static class TMEXLIB
{
	/// <summary>The reader on the bus; null takes it off the bus.</summary>
	public static M8000Reader Reader = new M8000Reader();
	static int sesion, ultima;

	public class M8000Reader
	{
		public byte[] Rom = { 0x24, 0x31, 0x80, 0x5A, 0x0D, 0x00, 0x00, 0x00 };
		public byte Model = 6;	// low nibble 6: M8000
		public List<byte[]> Records = new List<byte[]>();
		public uint Clock = 1606811400;	// seconds since 1970 at SetAt: 2020-12-01 08:30:00
		public DateTime SetAt = DateTime.Now;
		List<byte> frame = new List<byte>();
		Queue<int> salida = new Queue<int>();
		int entra, bits;

		public M8000Reader()
		{
			Rom[7] = Crc8(Rom, 7, 0);
			// Three records of 24 bytes: the ROM id of the button read, then the time, low byte first.
			for (int k = 1; k <= 3; k++)
			{
				byte[] r = new byte[24], tag = { 0x01, (byte)(16 * k), 0x2B, 0x7C, 0x05, 0x00, 0x00, 0 };
				tag[7] = Crc8(tag, 7, 0);
				tag.CopyTo(r, 0);
				BitConverter.GetBytes(Clock - 3600u * (uint)(4 - k)).CopyTo(r, 8);
				Records.Add(r);
			}
		}

		public uint Now { get { return Clock + (uint)(DateTime.Now - SetAt).TotalSeconds; } }

		internal void Reset() { frame.Clear(); salida.Clear(); entra = bits = 0; }

		// One time slot: while the reader has bits to send it pulls the line low for a 0; otherwise it
		// takes the bit in, and every 5 bytes (command and 4 bytes) are one command.
		internal int Bit(int b)
		{
			if (salida.Count > 0)
				return b & salida.Dequeue();
			entra |= b << bits;
			if (++bits == 8)
			{
				frame.Add((byte)entra);
				entra = bits = 0;
				if (frame.Count == 5) { Command(); frame.Clear(); }
			}
			return b;
		}

		void Command()
		{
			byte c = frame[0];
			var o = new List<byte> { 0x55 };
			if (c == 0xF2)
			{
				uint t = Now;
				int add = Records.Count * 24;
				o.AddRange(new byte[] { (byte)(t >> 24), (byte)(t >> 16), (byte)(t >> 8), (byte)t,
					(byte)add, (byte)(add >> 8), (byte)Records.Count, (byte)(Records.Count >> 8), 0, Model });
			}
			else if (c == 0xF3)
			{
				Clock = (uint)(frame[1] << 24 | frame[2] << 16 | frame[3] << 8 | frame[4]);
				SetAt = DateTime.Now;
			}
			else if (c == 0xF4)
				Records.Clear();
			else if (c == 0xF9 || c == 0xFB)
			{
				o.Add((byte)Records.Count);
				o.Add((byte)(Records.Count >> 8));
				// 0xF9 goes on with the records, each after an acknowledge byte.
				if (c == 0xF9)
					foreach (byte[] r in Records) { o.Add(0x55); o.AddRange(r); }
			}
			else
				return;
			foreach (byte b in o)
				for (int k = 0; k < 8; k++)
					salida.Enqueue(b >> k & 1);
		}
	}

	/// <summary>1-Wire CRC-8 (Dallas/Maxim, x^8+x^5+x^4+1), bits taken LSB first.</summary>
	static unsafe byte Crc8(byte* p, int n, int crc)
	{
		for (int i = 0; i < n; i++)
		{
			crc ^= p[i];
			for (int k = 0; k < 8; k++)
				crc = (crc & 1) == 1 ? (crc >> 1) ^ 0x8C : crc >> 1;
		}
		return (byte)crc;
	}

	static unsafe byte Crc8(byte[] b, int n, int crc)
	{
		fixed (byte* p = b) return Crc8(p, n, crc);
	}

	static bool Valida(int h) { return h > 0 && h == sesion; }

	public static int TMExtendedStartSession(short PortNum, short PortType, IntPtr Reserved)
	{
		return sesion = ++ultima;
	}

	public static short TMSetup(int h) { return (short)(Valida(h) ? 1 : 0); }

	/// <summary>Resets the bus and finds the first device; its ROM goes into the state buffer.</summary>
	public static unsafe short TMFirst(int h, ref byte StateBuf)
	{
		if (!Valida(h) || Reader == null)
			return 0;
		Reader.Reset();
		fixed (byte* p = &StateBuf)
			for (int i = 0; i < 8; i++)
				p[i] = Reader.Rom[i];
		return 1;
	}

	/// <summary>Copies the current ROM of the state buffer into 8 words.</summary>
	public static unsafe short TMRom(int h, ref byte StateBuf, ref short ROM)
	{
		if (!Valida(h))
			return -1;
		fixed (byte* s = &StateBuf)
		fixed (short* r = &ROM)
			for (int i = 0; i < 8; i++)
				r[i] = s[i];
		return 1;
	}

	/// <summary>Sends one bit and returns the bit seen on the bus (1 when the bus is empty).</summary>
	public static short TMTouchBit(int h, short OutBit)
	{
		if (!Valida(h))
			return -1;
		return (short)(Reader == null ? OutBit & 1 : Reader.Bit(OutBit & 1));
	}

	/// <summary>Sends one byte LSB first and returns the byte seen on the bus (255 is a read).</summary>
	public static short TMTouchByte(int h, short OutByte)
	{
		if (!Valida(h))
			return -1;
		int r = 0;
		for (int k = 0; k < 8; k++)
			r |= TMTouchBit(h, (short)(OutByte >> k & 1)) << k;
		return (short)r;
	}

	/// <summary>Touches each byte of the buffer in turn, replacing it with the byte read.</summary>
	public static unsafe short TMBlockStream(int h, ref byte TranBuf, short Len)
	{
		if (!Valida(h))
			return -1;
		fixed (byte* p = &TranBuf)
			for (int i = 0; i < Len; i++)
				p[i] = (byte)TMTouchByte(h, p[i]);
		return Len;
	}

	/// <summary>CRC over Len bytes from Seed; CrcType 0 is the 8-bit CRC, the only one asked for.</summary>
	public static unsafe short TMCRC(short Len, ref byte Buffer, short Seed, short CrcType)
	{
		fixed (byte* p = &Buffer)
			return Crc8(p, Len, Seed);
	}

	public static short TMClose(int h) { return (short)(Valida(h) ? 1 : 0); }

	public static short TMEndSession(int h)
	{
		if (!Valida(h))
			return 0;
		sesion = 0;
		return 1;
	}
}

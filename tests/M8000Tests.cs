// M8000 class (004) on the TMEX stand-in: one test per method that drives the reader, then the CRC
// and the date conversions.
using System;
using Xunit;

public class M8000Tests
{
	// A fresh reader on the bus and a session handed over in SHandle, as the calling program does.
	static M8000.M8000 Abrir()
	{
		// Reader is static, so every test puts a fresh simulated reader on the bus.
		TMEXLIB.Reader = new TMEXLIB.M8000Reader();
		return new M8000.M8000 { SHandle = (short)TMEXLIB.TMExtendedStartSession(0, 6, IntPtr.Zero) };
	}

	// Bytes as hex, last byte first, the way the class joins them.
	static string Hex(byte[] b)
	{
		// Reversed on a clone, so the reader's own ROM bytes are left untouched.
		var r = (byte[])b.Clone();
		Array.Reverse(r);
		return BitConverter.ToString(r).Replace("-", "");
	}

	[Fact]
	public void LeerBoton_ReadsSerial_AndFindsNoneOffTheBus()
	{
		var m = Abrir();
		Assert.Equal(1, m.M8000_LeerBoton());
		Assert.Equal(Hex(TMEXLIB.Reader.Rom), m.Serial);
		Assert.Equal("Serial M6000", m.Letrero);
		// With no reader on the bus the search fails and Serial is reset to "".
		TMEXLIB.Reader = null;
		Assert.Equal(0, m.M8000_LeerBoton());
		Assert.Equal("", m.Serial);
	}

	[Fact]
	public void SoloCantidadRegistros_CountsRecorders_Only()
	{
		var m = Abrir();
		Assert.Equal(1, m.M8000_SoloCantidadRegistros());
		Assert.Equal(3, Convert.ToInt32(m.CantRegistros));
		// A different family byte makes the device not a recorder.
		TMEXLIB.Reader.Rom[0] = 0x0C;
		Assert.Equal(0, m.M8000_SoloCantidadRegistros());
		Assert.Equal("It is not a Recorder", m.Letrero);
	}

	[Fact]
	public void DateTime_ReadsClockAddressCountAndModel()
	{
		var m = Abrir();
		Assert.Equal(1, m.M8000_DateTime());
		uint t = BitConverter.ToUInt32(m.Timebuf, 0);
		// The clock read back lies between the reader's set clock and the time of reading.
		Assert.InRange(t, TMEXLIB.Reader.Clock, TMEXLIB.Reader.Now);
		Assert.Equal(72, m.AddRegistros);
		Assert.Equal(3, Convert.ToInt32(m.CantRegistros));
		Assert.Equal("M8000", m.Modelo);
		Assert.Equal("Normal", m.Battery);
		// Msg2 ends with the clock value as 8 hex digits.
		Assert.EndsWith(t.ToString("X8"), (string)m.Msg2);
	}

	[Theory]
	[InlineData(0x17, 0x24, "T8000")]
	[InlineData(0x01, 0x24, "M 6000 RB")]
	[InlineData(0x01, 0x04, "M 6000 R")]
	[InlineData(0x09, 0x04, "M 6000")]
	public void DateTime_ModelFromLowNibble_BSuffixForFamily24(byte model, byte family, string modelo)
	{
		var m = Abrir();
		TMEXLIB.Reader.Model = model;
		TMEXLIB.Reader.Rom[0] = family;
		m.M8000_DateTime();
		Assert.Equal(modelo, m.Modelo);
	}

	[Fact]
	public void CantidadRegistros_ThenDescargaRegistros_DownloadsEachRecord()
	{
		var m = Abrir();
		m.M8000_DateTime();
		Assert.Equal(1, m.M8000_CantidadRegistros());
		Assert.Equal(3, Convert.ToInt32(m.CantRegistros));
		// One DescargaRegistros call per record; a call past the last record returns 0.
		foreach (byte[] r in TMEXLIB.Reader.Records)
		{
			Assert.Equal(1, m.M8000_DescargaRegistros());
			Assert.Equal(Hex(r), m.TSNDateTime);
		}
		Assert.Equal(0, m.M8000_DescargaRegistros());
		Assert.Equal("Error # 1", m.Letrero);

		// other models send 12-byte records
		m = Abrir();
		TMEXLIB.Reader.Model = 3;
		var corto = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
		TMEXLIB.Reader.Records.Clear();
		TMEXLIB.Reader.Records.Add(corto);
		m.M8000_DateTime();
		m.M8000_CantidadRegistros();
		m.M8000_DescargaRegistros();
		Assert.Equal(Hex(corto), m.TSNDateTime);
	}

	[Fact]
	public void ProgramaFechaHora_SetsClockToLocalSecondsSince1970()
	{
		var m = Abrir();
		Assert.Equal(1, m.M8000_ProgramaFechaHora());
		// The clock is seconds since 1970 counted from local time, not UTC.
		Assert.Equal((uint)((DateTime)m.DateTimeStr - new DateTime(1970, 1, 1)).TotalSeconds, TMEXLIB.Reader.Clock);
		Assert.Equal("Date and Time Programmed\"", m.Letrero);
	}

	[Fact]
	public void BorrarRegistros_ErasesRecords()
	{
		var m = Abrir();
		Assert.Equal(1, m.M8000_BorrarRegistros());
		Assert.Empty(TMEXLIB.Reader.Records);
		m.M8000_SoloCantidadRegistros();
		Assert.Equal(0, Convert.ToInt32(m.CantRegistros));
	}

	[Fact]
	public void LiberarPuerto_EndsSession()
	{
		var m = Abrir();
		short h = m.SHandle;
		Assert.Equal(1, m.M8000_LiberarPuerto());
		// A released port leaves SHandle at -1.
		Assert.Equal(-1, m.SHandle);
		// Putting the old handle back does not help, because its session has ended.
		m.SHandle = h;
		Assert.Equal(0, m.M8000_LeerBoton());
	}

	[Fact]
	public void CRC_Is1WireCrc8OverFirst16HexDigits()
	{
		var m = new M8000.M8000();
		// ROM 02 1C B8 01 00 00 00 with its CRC A2, written last byte first
		Assert.Equal(0, m.M8000_CRC("A200000001B81C02"));
		// Digits past the first 16 are ignored.
		Assert.Equal(0, m.M8000_CRC("A200000001B81C02FF"));
		Assert.NotEqual(0, m.M8000_CRC("A300000001B81C02"));
		string s = "1F";
		// StrToHex consumes its string by ref: "1F" gives 31 and leaves "".
		Assert.Equal(31, Convert.ToInt32(m.StrToHex(ref s)));
		Assert.Equal("", s);
	}

	[Theory]
	[InlineData(1606811400, "201201083000")]
	[InlineData(1582977600, "200229120000")]
	[InlineData(1608336000, "201219000000")]
	[InlineData(1608336001, "700101000000")]	// after the cut-off: read as zero
	public void ConvertStrSecToDateTime_DecodesDeviceSeconds(long seg, string fecha)
	{
		var m = new M8000.M8000();
		decimal s = seg;
		Assert.Equal(fecha, m.ConvertStrSecToDateTime(ref s));
		// Ano is the year in four digits, and Seg is the last two digits of the date string.
		Assert.Equal("20" + fecha.Substring(0, 2), m.Ano);
		Assert.Equal(fecha.Substring(10), m.Seg);
	}
}

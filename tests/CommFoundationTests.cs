/*
 * Exercises the communication layer's building blocks one fact at a time: GPS sentence parsing,
 * saving and encrypting data files, FrameWriter round trips guarded by a CRC-16, the CRC-16 and
 * 1-Wire CRC-8 rules themselves, BCD and device-time conversion, ProgressTracker ordering and the
 * CP210x lookup. The tests share no state except the temporary folder in Dir, which only the
 * data-file test uses and clears first.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using App.Commands;
using App.Devices;
using App.Hardware;
using App.Protocol;
using App.Remote;
using App.Settings;
using App.Usb;

// Comm.dll foundation: NMEA parsing, data files, FrameWriter records and the CRC, BCD and time
// rules under them.
public class CommFoundationTests
{
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "CommFoundationTests");

    [Fact]
    public void RmcStyleAndGgaSentencesParseIntoTheirFix()
    {
        // Latitude 4807.038 is degrees then minutes, so 48 + 7.038/60 = 48.1173; longitude
        // 01131.000 gives 11 + 31/60 = 11.5167.
        var fix = new GpsFix("$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W,A,X*6A");
        Assert.Equal(48.1173, fix.Position().Latitude, 4);
        Assert.Equal(11.5167, fix.Position().Longitude, 4);
        // Speed arrives in knots and is converted: 22.4 × 1.852 = 41.4848 km/h.
        Assert.Equal(41.4848, fix.SpeedKmh(), 4);
        Assert.Equal(84.4, fix.CourseDegrees(), 4);

        var gga = new ParsedRecord("$GPGGA,123519,3345.000,S,07030.000,W,1,08,0.9,545.4,M,46.9,M,,*47");
        // South and west turn the values negative: 3345.000 S is −(33 + 45/60) = −33.75, and
        // 07030.000 W is −70.5.
        Assert.Equal(-33.75, gga.Position().Latitude, 4);
        Assert.Equal(-70.5, gga.Position().Longitude, 4);
        Assert.Equal(new TimeSpan(12, 35, 19), gga.Timestamp().TimeOfDay);
        // Status, Weight and MaxValue return the GGA satellite count (08), the altitude (545.4)
        // and the geoid separation (46.9), whatever their names say.
        Assert.Equal(8, gga.Status());
        Assert.Equal(545.4, gga.Weight(), 4);
        Assert.Equal(46.9, gga.MaxValue(), 4);
    }

    [Fact]
    public void DataFileIsSaved_SavedEncrypted_AndDecryptedBack()
    {
        // Clearing the folder first means SaveFile must create it, and no file from an earlier run
        // is read back.
        if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
        byte[] data = Encoding.ASCII.GetBytes("download data of a reader, more than one block long");
        string plain, secret;
        Assert.True(ProtocolUtilities.SaveFile(data, data.Length, Dir, "P", "plain", out plain));
        Assert.Equal(data, File.ReadAllBytes(plain));

        Assert.True(ProtocolUtilities.SaveFileWithEncryption(data, data.Length, Dir, "P", "secret", true, out secret));
        byte[] stored = File.ReadAllBytes(secret);
        // The encrypted file is a 48-byte prefix plus the data padded to whole 16-byte blocks with
        // at least one byte added: the 51-byte text gives 51/16 + 1 = 4 blocks, so 32 + 16 + 64 =
        // 112 bytes.
        Assert.Equal(32 + 16 + (data.Length / 16 + 1) * 16, stored.Length);
        // The bytes after the prefix must differ from the plain text, so the data really was
        // transformed before DecryptFileInPlace restores it.
        Assert.False(stored.Skip(48).Take(data.Length).SequenceEqual(data));
        Assert.True(ProtocolUtilities.DecryptFileInPlace(secret));
        Assert.Equal(data, File.ReadAllBytes(secret));
    }

    [Fact]
    public void DeviceSerialAndDataHeaderWriteToAFrameWriterAndReadBackEqual_UnderItsCrc16()
    {
        var serial = new DeviceSerial();
        serial.SetFamily(0x81);
        serial.SetSerialNumber(0x0000123456789AUL);
        // The check byte is set from ComputeChecksum so the serial is self-consistent and must
        // compare equal after reading.
        serial.SetChecksum(serial.ComputeChecksum());
        var header = new DataHeader();
        header.SetModel(GuardusModel.CollectorGPRS);
        header.SetHardwareVersion(3);
        header.SetFirmwareVersion(new FirmwareVersion(2, 5));
        header.SetBootloader(new FirmwareVersion(1, 0, 4, 7));
        header.SetRegion(0x55);
        header.SetRecordCount(1200);
        header.SetSerial(serial);

        var writer = new FrameWriter();
        serial.WriteTo(writer);
        header.WriteTo(writer);
        writer.Write(new DateTime(2020, 5, 17, 8, 30, 15));
        // 90061.5 s is 1 day, 1 h, 1 min and 1.5 s, so both the day part and the fractional second
        // must survive the round trip.
        writer.Write(TimeSpan.FromSeconds(90061.5));
        writer.Write(0x0102030405060708UL);
        // AppendChecksum closes the frame with the CRC that Validate checks on the reading side,
        // where values come back in write order.
        writer.AppendChecksum();

        var reader = new FrameWriter(new MemoryStream(writer.ToArray()));
        Assert.True(reader.Validate());
        DeviceSerial serialBack = new DeviceSerial();
        DataHeader headerBack = new DataHeader();
        serialBack.ReadFrom(reader);
        headerBack.ReadFrom(reader);
        Assert.Equal(serial, serialBack);
        Assert.Equal(header, headerBack);
        Assert.Equal(new DateTime(2020, 5, 17, 8, 30, 15), reader.ReadDateTime());
        Assert.Equal(TimeSpan.FromSeconds(90061.5), reader.ReadTimeSpan());
        Assert.Equal(0x0102030405060708UL, reader.ReadUInt64());
        // The serial's text form converts back into an equal serial through the explicit string
        // conversion.
        Assert.Equal(serial, (DeviceSerial)serial.ToString());

        byte[] damaged = writer.ToArray();
        // Flipping a single bit in byte 5 must make Validate fail.
        damaged[5] ^= 0x10;
        Assert.False(new FrameWriter(new MemoryStream(damaged)).Validate());
    }

    [Fact]
    public void Crc16IsOneRuleWithASeed()
    {
        byte[] check = Encoding.ASCII.GetBytes("123456789");
        // 123456789 is the usual CRC check input; the string helper and the byte Checksum started
        // from its Seed agree on 0xBB3D.
        Assert.Equal(0xBB3D, ValueHelper.ComputeCrc16("123456789"));
        Assert.Equal(0xBB3D, Checksum.Compute(Checksum.Seed, check, 9));
        // The CRC can be resumed: the result over the first 4 bytes, fed as the seed for the
        // remaining 5, equals one pass over all 9 from seed 0x881.
        Assert.Equal(Checksum.Compute(Checksum.Compute(0x881, check, 4), check.Skip(4).ToArray(), 5), Checksum.Compute(0x881, check, 9));
    }

    [Fact]
    public void Crc8IsTheOneWireCheckOfSerialsAndIdentifiers()
    {
        // The example ROM of the 1-Wire CRC: family 02, serial 0x0001B81C, check byte A2.
        var serial = (DeviceSerial)new byte[] { 0x02, 0x1C, 0xB8, 0x01, 0x00, 0x00, 0x00, 0xA2 };
        Assert.Equal(0xA2, serial.ComputeChecksum());
        Assert.True(serial.IsValid());
        // Running the CRC-8 over all 8 bytes, check byte included, yields 0 when the check byte is
        // right.
        Assert.Equal(0, CRC.CCRC8.Calc(0, (byte[])serial, 8));
        // Changing the serial without recomputing the check byte makes it invalid, and so does
        // clearing it.
        serial.SetSerialNumber(0x0001B81D);
        Assert.False(serial.IsValid());
        serial.Clear();
        Assert.False(serial.IsValid());

        var address = new MacAddress();
        // Seven octets without a check byte: the MacAddress computes the same 0xA2, and converting
        // it to a DeviceSerial carries that byte along.
        address.LoadOctets(new byte[] { 0x02, 0x1C, 0xB8, 0x01, 0x00, 0x00, 0x00 });
        Assert.Equal(0xA2, address.GetComputedChecksum());
        Assert.Equal(0xA2, ((DeviceSerial)address).GetChecksum());
    }

    [Fact]
    public void BcdAndDeviceTimeConversions()
    {
        // BCD puts each decimal digit in its own nibble: 42 becomes 0x42 and 9 becomes 0x09.
        Assert.Equal(0x42, ProtocolUtilities.ToBcd(42));
        Assert.Equal(0x09, ProtocolUtilities.ToBcd(9));
        // ToUInt32 counts whole seconds from its zero point; this time lies one day and 1 h 1 min
        // 1 s past it, so 86400 + 3661.
        Assert.Equal(86400u + 3661u, TimeConverter.ToUInt32(new DateTime(1970, 1, 2, 1, 1, 1)));
        Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40), TimeConverter.ToDateTime(1000000000));

        var version = new FirmwareVersion(3, 12);
        var time = new DateTime(2030, 1, 31, 23, 59, 58);
        // A timestamp encoded for one firmware version decodes back only under that version;
        // decoding it as 3.13 gives another time, so the encoding depends on the version.
        Assert.Equal(time, ProtocolUtilities.DecodeTimestamp(ProtocolUtilities.EncodeTimestamp(time, version), version));
        Assert.NotEqual(time, ProtocolUtilities.DecodeTimestamp(ProtocolUtilities.EncodeTimestamp(time, version), new FirmwareVersion(3, 13)));
    }

    // A session drops a queued record that a later one compares at or above: progress orders by
    // percent first, and the elapsed time only breaks a tie.
    [Fact]
    public void ProgressTrackersOrderByPercentBeforeElapsedTime()
    {
        // slow stands at 10 % after a minute and fast at 50 % after a second; the percent decides,
        // so slow ranks lower despite its longer elapsed time.
        var slow = new ProgressTracker { Maximum = 100, Current = 10, Elapsed = TimeSpan.FromMinutes(1) };
        var fast = new ProgressTracker { Maximum = 100, Current = 50, Elapsed = TimeSpan.FromSeconds(1) };
        Assert.True(slow < fast);
        Assert.False(slow > fast);
        Assert.Equal(1, fast.CompareTo(slow));
    }

    [Fact]
    public void Cp210xLookupWithoutTheDriverFindsNoAdapter()
    {
        // With no CP210x driver present, the device count is 0, opening fails and the serial reads
        // as 0.
        var device = new Cp210xDevice();
        Assert.Equal(0u, device.DeviceCount());
        Assert.False(device.OpenAnyDevice());
        Assert.Equal(0UL, device.SerialNumber());
    }
}

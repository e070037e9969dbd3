using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;
using App.Files;
using App.Monitoring;
using App.Usb;

// Compression: StreamCompressor's zlib files and the inflate port under them (InflateReader).
public class CompressionTests
{
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "CompressionTests");

    // Text with repeats (dynamic Huffman blocks, back references) and noise (literals).
    static byte[] Sample()
    {
        var random = new Random(7);
        return Enumerable.Range(0, 200000).Select(k => k % 3000 < 2000 ? (byte)("guard tour round "[k % 17]) : (byte)random.Next(256)).ToArray();
    }

    // zlib data as another deflater writes it: header 78 9C, raw deflate, Adler-32 big-endian.
    static byte[] ZlibOf(byte[] data)
    {
        var zlib = new MemoryStream();
        zlib.Write(new byte[] { 0x78, 0x9C }, 0, 2);
        using (var deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
            deflate.Write(data, 0, data.Length);
        uint a = 1, b = 0;
        foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
        zlib.Write(BitConverter.GetBytes(b << 16 | a).Reverse().ToArray(), 0, 4);
        return zlib.ToArray();
    }

    static byte[] Inflate(byte[] zlib)
    {
        var reader = new InflateReader(new MemoryStream(zlib));
        var output = new MemoryStream();
        var buffer = new byte[1000];
        for (int n; (n = reader.ReadInflated(buffer, 0, buffer.Length)) > 0; )
            output.Write(buffer, 0, n);
        return output.ToArray();
    }

    [Fact]
    public void FileCompressedAndDecompressedGivesTheSameBytes()
    {
        Directory.CreateDirectory(Dir);
        string plain = Path.Combine(Dir, "plain.bin"), packed = Path.Combine(Dir, "packed.z"), back = Path.Combine(Dir, "back.bin");
        File.WriteAllBytes(plain, Sample());
        Assert.True(StreamCompressor.CompressFileDefault(plain, packed));
        Assert.True(new FileInfo(packed).Length < new FileInfo(plain).Length);
        Assert.True(StreamCompressor.CompressFile(packed, back));
        Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(back));
        Assert.Equal(File.ReadAllBytes(plain), StreamCompressor.Compress(File.ReadAllBytes(packed)));
    }

    [Fact]
    public void ZlibDataOfAnotherDeflaterInflatesThroughInflateReader()
    {
        byte[] data = Sample();
        Assert.Equal(data, Inflate(ZlibOf(data)));
        // Skipping passes over inflated bytes, not over the compressed ones under them.
        var skipping = new InflateReader(new MemoryStream(ZlibOf(data)));
        Assert.Equal(100, skipping.SkipBytes(100));
        Assert.Equal(data[100], skipping.Read());
        // Noise does not compress: it comes in stored blocks, the other path of the block decoder.
        new Random(7).NextBytes(data);
        Assert.Equal(data, Inflate(ZlibOf(data)));
    }

    [Fact]
    public void DamagedStreamRaisesInflateException()
    {
        byte[] zlib = ZlibOf(Sample());
        byte[] badCheck = (byte[])zlib.Clone();
        badCheck[badCheck.Length - 1] ^= 1;
        Assert.Throws<InflateException>(() => Inflate(badCheck));
        byte[] badBlock = (byte[])zlib.Clone();
        badBlock[2] |= 6;   // block type 3
        Assert.EndsWith("invalid block type", Assert.Throws<InflateException>(() => Inflate(badBlock)).Message);
        Assert.Null(StreamCompressor.Compress(badCheck));
    }
}

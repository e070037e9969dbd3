using System;
using App.Messages;

namespace App.Settings
{
    /// <summary>
    /// Block decoder of the inflate port (Monitoring/InflateState.cs): stored, fixed and dynamic
    /// Huffman blocks into a sliding window that is handed out to next_out, with the Adler-32 of
    /// the output when a check function is given. It stops wherever input or output runs out and
    /// goes on at the next call; bits are taken from the input only as a code needs them.
    /// </summary>
    internal sealed class InflateBlocks
    {
        /// <summary>
        /// Result codes in zlib's numbering; BufferError means no progress was made.
        /// </summary>
        private const int Ok = 0;
        private const int StreamEnd = 1;
        private const int DataError = -3;
        private const int BufferError = -5;

        /// <summary>
        /// Decoder states. They are kept across calls, so decoding resumes where input or output
        /// ran out.
        /// </summary>
        private const int Type = 0;
        private const int Lens = 1;
        private const int Stored = 2;
        private const int Table = 3;
        private const int BitLengths = 4;
        private const int CodeLengths = 5;
        private const int Codes = 6;
        private const int Dry = 7;
        private const int Done = 8;
        private const int Bad = 9;

        /// <summary>
        /// Base match length for length codes 257 to 285, indexed by code minus 257, with extra
        /// bits added. Code 265 has base 11 and one extra bit, giving 11 or 12.
        /// </summary>
        private static readonly int[] LengthBase = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
        /// <summary>
        /// Base distance by distance code; code 29 has base 24577 and 13 extra bits, reaching
        /// 32768.
        /// </summary>
        private static readonly int[] DistanceBase = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
        /// <summary>
        /// Code-length code lengths arrive in this symbol order.
        /// </summary>
        private static readonly byte[] Order = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

        private readonly byte[] window;
        private readonly object checkfn;
        private long check;
        private int mode;
        private int last;
        private int left;
        // bytes written to the window (at most its size), bytes not yet handed out, next write index
        private int have;
        private int pending;
        private int write;
        private int copyLength;
        private int copyDistance;
        private long bits;
        private int bitCount;
        private int lengthCount;
        private int distanceCount;
        private int codeCount;
        private int index;
        /// <summary>
        /// Literal/length lengths are followed by distance lengths in one array, so a repeat may
        /// cross from one into the other. The fixed code fills 318 of them.
        /// </summary>
        private readonly byte[] lengths = new byte[320];
        private readonly short[] lengthCounts = new short[16];
        private readonly short[] lengthSymbols = new short[288];
        private readonly short[] distanceCounts = new short[16];
        private readonly short[] distanceSymbols = new short[30];

        /// <summary>
        /// w must be a power of two: positions wrap with w - 1 as a mask.
        /// </summary>
        internal InflateBlocks(ZStream z, object checkfn, int w)
        {
            this.window = new byte[w];
            this.checkfn = checkfn;
            this.Reset(z, null);
        }

        /// <summary>
        /// Reset: gives the check value of the output so far in c[0].
        /// </summary>
        internal void Reset(ZStream z, long[] c)
        {
            if (c != null)
            {
                c[0] = this.check;
            }
            this.mode = Type;
            this.bits = 0L;
            this.bitCount = this.have = this.pending = this.write = this.copyLength = 0;
            if (this.checkfn != null)
            {
                // The running check restarts, and z.adler follows it.
                z.adler = this.check = z.adler32.Compute(0L, null, 0, 0);
            }
        }

        /// <summary>
        /// Free.
        /// </summary>
        internal void Free(ZStream z)
        {
            this.Reset(z, null);
        }

        /// <summary>
        /// Preset dictionary: n bytes from start become the window's history.
        /// </summary>
        internal void SetDictionary(byte[] d, int start, int n)
        {
            // pending is left alone: the dictionary is history that distances may reach, never
            // output. n must be below the window size.
            Array.Copy(d, start, this.window, 0, n);
            this.write = this.have = n;
        }

        /// <summary>
        /// Sync point: 1 when waiting for the lengths of a stored block.
        /// </summary>
        internal int SyncPoint()
        {
            return this.mode == Lens ? 1 : 0;
        }

        /// <summary>
        /// Decodes as far as input and output go. r is the result so far (-5 while nothing moved).
        /// </summary>
        internal int Process(ZStream z, int r)
        {
            int mask = this.window.Length - 1;
            for (;;)
            {
                // A window full of unhanded-out bytes must go out before more is decoded, or
                // decoding would overwrite them. With no output room, return.
                if (this.pending == this.window.Length)
                {
                    r = this.Flush(z, r);
                    if (this.pending == this.window.Length)
                    {
                        return r;
                    }
                }
                // Bits looked at but not yet taken in this step. A step takes its bits only once
                // the whole symbol and its extra bits are in; otherwise it returns and is redone
                // from the start on the next call.
                int at = 0;
                switch (this.mode)
                {
                case Type:
                    if (!this.Need(z, ref r, 3))
                    {
                        return this.Flush(z, r);
                    }
                    this.last = this.Take(1);
                    switch (this.Take(2))
                    {
                    case 0:
                        // Stored blocks start on a byte boundary, so this drops bitCount mod 8
                        // bits and leaves whole bytes.
                        this.Take(this.bitCount & 7);
                        this.mode = Lens;
                        break;
                    case 1:
                        // Fixed code: symbols 0-143 have length 8, 144-255 length 9, 256-279
                        // length 7 and 280-287 length 8. Then come 30 distance lengths of 5 at
                        // 288.
                        for (int k = 0; k < 318; k++)
                        {
                            this.lengths[k] = (byte)(k < 144 ? 8 : k < 256 ? 9 : k < 280 ? 7 : k < 288 ? 8 : 5);
                        }
                        Build(this.lengths, 0, 288, this.lengthCounts, this.lengthSymbols);
                        // The fixed distance code uses 30 of the 32 five-bit codes, so Build
                        // reports it incomplete, and the result is not needed.
                        Build(this.lengths, 288, 30, this.distanceCounts, this.distanceSymbols);
                        this.mode = Codes;
                        break;
                    case 2:
                        this.mode = Table;
                        break;
                    default:
                        return this.Fail(z, r, "invalid block type");
                    }
                    break;
                case Lens:
                    if (!this.Need(z, ref r, 32))
                    {
                        return this.Flush(z, r);
                    }
                    this.left = this.Take(16);
                    // The second 16 bits must be the one's complement of the first.
                    if (this.left != (~this.Take(16) & 0xFFFF))
                    {
                        return this.Fail(z, r, "invalid stored block lengths");
                    }
                    this.mode = this.left != 0 ? Stored : this.End();
                    break;
                case Stored:
                    if (z.availIn == 0)
                    {
                        return this.Flush(z, r);
                    }
                    // Bounded by the block, the input, free window space and the room before the
                    // window end; a wrap is copied on the next turn.
                    int n = Math.Min(Math.Min(this.left, z.availIn), Math.Min(this.window.Length - this.pending, this.window.Length - this.write));
                    Array.Copy(z.nextIn, z.nextInIndex, this.window, this.write, n);
                    z.nextInIndex += n;
                    z.availIn -= n;
                    z.totalIn += n;
                    r = Ok;
                    this.Wrote(n);
                    if ((this.left -= n) == 0)
                    {
                        this.mode = this.End();
                    }
                    break;
                case Table:
                    if (!this.Need(z, ref r, 14))
                    {
                        return this.Flush(z, r);
                    }
                    // There are 257-288 literal/length lengths, 1-32 distance lengths and 4-19
                    // code-length lengths. Counts over 286 or 30 are invalid.
                    this.lengthCount = this.Take(5) + 257;
                    this.distanceCount = this.Take(5) + 1;
                    this.codeCount = this.Take(4) + 4;
                    if (this.lengthCount > 286 || this.distanceCount > 30)
                    {
                        return this.Fail(z, r, "too many length or distance symbols");
                    }
                    // Lengths that are not sent must be 0.
                    Array.Clear(this.lengths, 0, 19);
                    this.index = 0;
                    this.mode = BitLengths;
                    break;
                case BitLengths:
                    // index persists, so a call that runs out resumes at the next length.
                    for (; this.index < this.codeCount; this.index++)
                    {
                        if (!this.Need(z, ref r, 3))
                        {
                            return this.Flush(z, r);
                        }
                        this.lengths[Order[this.index]] = (byte)this.Take(3);
                    }
                    // The code-length code must be complete; an incomplete one is refused.
                    if (Build(this.lengths, 0, 19, this.lengthCounts, this.lengthSymbols) != 0)
                    {
                        return this.Fail(z, r, "invalid code lengths set");
                    }
                    this.index = 0;
                    this.mode = CodeLengths;
                    break;
                case CodeLengths:
                    while (this.index < this.lengthCount + this.distanceCount)
                    {
                        at = 0;
                        int symbol = this.Decode(z, ref r, ref at, this.lengthCounts, this.lengthSymbols);
                        // Repeat codes take extra bits. 16 copies the previous length 3-6 times (2
                        // bits), 17 gives 3-10 zeros (3 bits) and 18 gives 11-138 zeros (7 bits).
                        // Symbol 18 with extra 5 gives 16 zeros.
                        int repeat = symbol < 16 ? 0 : this.Peek(z, ref r, ref at, symbol == 16 ? 2 : symbol == 17 ? 3 : 7);
                        // Out of input on the symbol or its extra bits, and nothing is taken yet.
                        // This is tested before the invalid case because -1 is also below 0.
                        if (symbol == -1 || repeat < 0)
                        {
                            return this.Flush(z, r);
                        }
                        if (symbol < 0)
                        {
                            return this.Fail(z, r, "invalid code lengths set");
                        }
                        repeat = symbol < 16 ? 1 : repeat + (symbol == 18 ? 11 : 3);
                        // A repeat may not run past the total, and 16 needs a length before it.
                        if (this.index + repeat > this.lengthCount + this.distanceCount || (symbol == 16 && this.index == 0))
                        {
                            return this.Fail(z, r, "invalid bit length repeat");
                        }
                        this.Take(at);
                        byte value = (byte)(symbol < 16 ? symbol : symbol == 16 ? this.lengths[this.index - 1] : 0);
                        while (repeat-- > 0)
                        {
                            this.lengths[this.index++] = value;
                        }
                    }
                    // Only over-subscribed codes fail here; incomplete ones pass.
                    if (Build(this.lengths, 0, this.lengthCount, this.lengthCounts, this.lengthSymbols) < 0 || Build(this.lengths, this.lengthCount, this.distanceCount, this.distanceCounts, this.distanceSymbols) < 0)
                    {
                        return this.Fail(z, r, "invalid literal/lengths or distances set");
                    }
                    this.mode = Codes;
                    break;
                case Codes:
                    // A match copy goes on until it is done or the window is full of pending
                    // bytes, then resumes after a flush.
                    if (this.copyLength > 0)
                    {
                        for (; this.copyLength > 0 && this.pending < this.window.Length; this.copyLength--)
                        {
                            // copyDistance never exceeds have, which keeps the source on written
                            // bytes. A distance shorter than the length repeats bytes just
                            // written: distance 1 with length 5 repeats the last byte five times.
                            this.window[this.write] = this.window[(this.write - this.copyDistance) & mask];
                            this.Wrote(1);
                        }
                        break;
                    }
                    int code = this.Decode(z, ref r, ref at, this.lengthCounts, this.lengthSymbols);
                    if (code == -1)
                    {
                        return this.Flush(z, r);
                    }
                    // 286 and 287 have fixed lengths but are not valid codes.
                    if (code < 0 || code > 285)
                    {
                        return this.Fail(z, r, "invalid literal/length code");
                    }
                    if (code < 256)
                    {
                        this.Take(at);
                        this.window[this.write] = (byte)code;
                        this.Wrote(1);
                        break;
                    }
                    if (code == 256)
                    {
                        this.Take(at);
                        this.mode = this.End();
                        break;
                    }
                    code -= 257;
                    // Extra length bits are none for the first 8 codes and for 285, else (code -
                    // 4) >> 2. Code 8, which is symbol 265, has 1.
                    int length = this.Peek(z, ref r, ref at, code < 8 || code == 28 ? 0 : (code - 4) >> 2);
                    int distanceCode = length < 0 ? -1 : this.Decode(z, ref r, ref at, this.distanceCounts, this.distanceSymbols);
                    int distance = distanceCode < 0 ? -1 : this.Peek(z, ref r, ref at, distanceCode < 4 ? 0 : (distanceCode - 2) >> 1);
                    // -2 marks an invalid distance code. It is tested before the running-out case,
                    // where distance is negative.
                    if (distanceCode < -1)
                    {
                        return this.Fail(z, r, "invalid distance code");
                    }
                    if (distance < 0)
                    {
                        return this.Flush(z, r);
                    }
                    this.copyDistance = distance + DistanceBase[distanceCode];
                    // have covers the dictionary and everything decoded, capped at the window
                    // size.
                    if (this.copyDistance > this.have)
                    {
                        return this.Fail(z, r, "invalid distance too far back");
                    }
                    this.Take(at);
                    // The copy itself runs on the next turn of the loop.
                    this.copyLength = length + LengthBase[code];
                    break;
                case Dry:
                    r = this.Flush(z, r);
                    // The end is reported only after every decoded byte has gone out.
                    if (this.pending != 0)
                    {
                        return r;
                    }
                    this.mode = Done;
                    break;
                case Done:
                    return this.Flush(z, StreamEnd);
                default:
                    // Bad lands here, so after an error every call returns DataError.
                    return this.Flush(z, DataError);
                }
            }
        }

        private int End()
        {
            return this.last != 0 ? Dry : Type;
        }

        private int Fail(ZStream z, int r, string message)
        {
            this.mode = Bad;
            z.message = message;
            return this.Flush(z, DataError);
        }

        private void Wrote(int n)
        {
            // have is capped at the window size, the farthest a distance can reach.
            this.write = (this.write + n) & (this.window.Length - 1);
            this.pending += n;
            this.have = Math.Min(this.have + n, this.window.Length);
        }

        /// <summary>
        /// Takes input bytes into the bit buffer until it holds n bits; false when the input ran out.
        /// </summary>
        private bool Need(ZStream z, ref int r, int n)
        {
            // Whole bytes go in, least significant bit first. The longest need is a 15-bit length
            // code, 5 extra bits, a 15-bit distance code and 13 extra bits, 48 bits in all. Adding
            // under 8 bits left from a byte still fits the 64-bit buffer.
            for (; this.bitCount < n; this.bitCount += 8)
            {
                if (z.availIn == 0)
                {
                    return false;
                }
                r = Ok;
                z.availIn--;
                z.totalIn += 1L;
                this.bits |= (long)(z.nextIn[z.nextInIndex++] & 255) << this.bitCount;
            }
            return true;
        }

        private int Take(int n)
        {
            // Only n below 32 gives a usable value; callers that pass at ignore the value and only
            // drop the bits.
            int value = (int)this.bits & ((1 << n) - 1);
            this.bits >>= n;
            this.bitCount -= n;
            return value;
        }

        /// <summary>
        /// n bits after the first at bits of the buffer, without taking them; -1 when the input ran out.
        /// </summary>
        private int Peek(ZStream z, ref int r, ref int at, int n)
        {
            if (!this.Need(z, ref r, at + n))
            {
                return -1;
            }
            int value = (int)(this.bits >> at) & ((1 << n) - 1);
            at += n;
            return value;
        }

        /// <summary>
        /// One canonical Huffman symbol after the first at bits, without taking them; -1 when the
        /// input ran out, -2 for a code the table does not hold.
        /// </summary>
        private int Decode(ZStream z, ref int r, ref int at, short[] counts, short[] symbols)
        {
            int code = 0;
            int first = 0;
            int start = 0;
            // Codes are read one bit at a time, first bit highest. first is the lowest code of the
            // current length and start is its first symbol. A code below first + counts[len]
            // belongs to this length.
            for (int len = 1; len <= 15; len++)
            {
                if (!this.Need(z, ref r, at + len))
                {
                    return -1;
                }
                code |= (int)(this.bits >> (at + len - 1)) & 1;
                if (code - counts[len] < first)
                {
                    at += len;
                    return symbols[start + code - first];
                }
                start += counts[len];
                first = (first + counts[len]) << 1;
                code <<= 1;
            }
            // No code of 15 bits or fewer matched, so the table holds no code for these bits.
            return -2;
        }

        /// <summary>
        /// Canonical code from n code lengths: gives 0 for a complete code, more for an incomplete one,
        /// less than 0 for an over-subscribed one.
        /// </summary>
        private static int Build(byte[] length, int from, int n, short[] counts, short[] symbols)
        {
            short[] offsets = new short[16];
            // counts[0] collects unused symbols and plays no part.
            Array.Clear(counts, 0, 16);
            for (int k = 0; k < n; k++)
            {
                counts[length[from + k]]++;
            }
            int left = 1;
            for (int len = 1; len <= 15; len++)
            {
                // left counts codes still free at this length. Lengths {1,1,1} give 2 - 3 = -1,
                // over-subscribed; {1,1} give 0, complete.
                left = (left << 1) - counts[len];
                if (left < 0)
                {
                    return left;
                }
                if (len < 15)
                {
                    // Symbols are sorted by length, and by symbol within a length, as canonical
                    // codes need.
                    offsets[len + 1] = (short)(offsets[len] + counts[len]);
                }
            }
            for (int k = 0; k < n; k++)
            {
                if (length[from + k] != 0)
                {
                    symbols[offsets[length[from + k]]++] = (short)k;
                }
            }
            return left;
        }

        /// <summary>
        /// Hands out what the window holds to next_out, as far as avail_out goes.
        /// </summary>
        private int Flush(ZStream z, int r)
        {
            int n = Math.Min(this.pending, z.availOut);
            while (n > 0)
            {
                // Pending bytes end at write and may wrap. With write 3 and 10 pending in a
                // 32768-byte window, 7 come from 32761 and then 3 from 0.
                int from = (this.write - this.pending) & (this.window.Length - 1);
                int part = Math.Min(n, this.window.Length - from);
                Array.Copy(this.window, from, z.nextOut, z.nextOutIndex, part);
                if (this.checkfn != null)
                {
                    // The check covers exactly the bytes handed out, in output order.
                    z.adler = this.check = z.adler32.Compute(this.check, this.window, from, part);
                }
                z.nextOutIndex += part;
                z.availOut -= part;
                z.totalOut += part;
                this.pending -= part;
                n -= part;
                // Any byte handed out turns a no-progress BufferError into Ok.
                r = r == BufferError ? Ok : r;
            }
            return r;
        }
    }
}

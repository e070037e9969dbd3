/*
 * Decodes the wrapper of a zlib stream as a byte-at-a-time state machine and passes the compressed
 * blocks to an InflateBlocks decoder. InitializeWindow must run first: it fixes the window size,
 * creates the block decoder and calls ResetState. After that, Decode is called repeatedly as input
 * arrives; it returns whenever input runs out and resumes from the saved mode on the next call.
 * Position, byte counts, message and adler live on the ZStream and are updated in place. A preset
 * dictionary pauses decoding until SetDictionary is called, and SeekSyncMarker lets a caller skip
 * ahead to a marker after corrupt data.
 */
using App.Resources2;

namespace App.Monitoring
{
    internal sealed class InflateState
    {
        /// <summary>
        /// Largest accepted window exponent. InitializeWindow rejects anything outside 8 to 15.
        /// </summary>
        private const int MaxWindowBits = 15;

        /// <summary>
        /// Bit in the flag byte which says that a four-byte dictionary id follows the header.
        /// </summary>
        private const int PresetDictionary = 32;

        internal const int BlockStored = 0;

        internal const int BlockFixed = 1;

        internal const int BlockDynamic = 2;

        internal const int BlockInvalid = 3;

        internal const int BlockCodeLengths = 4;

        /// <summary>
        /// Compression method value that the low four bits of the first header byte must hold.
        /// </summary>
        private const int Deflated = 8;

        /// <summary>
        /// Return codes shared with the block decoder. Decode and the helper methods return these
        /// values.
        /// </summary>
        private const int Ok = 0;

        private const int StreamEnd = 1;

        private const int NeedDictionary = 2;

        private const int StreamError = -2;

        private const int DataError = -3;

        private const int BufferError = -5;

        /// <summary>
        /// Modes of Decode, in the order a wrapped stream passes through them: method byte, flag
        /// byte, four dictionary-id bytes, blocks, four checksum bytes, then done. StateBad is
        /// entered on any error.
        /// </summary>
        private const int StateMethod = 0;

        private const int StateFlag = 1;

        private const int StateDict4 = 2;

        private const int StateDict3 = 3;

        private const int StateDict2 = 4;

        private const int StateDict1 = 5;

        private const int StateDict0 = 6;

        private const int StateBlocks = 7;

        private const int StateCheck4 = 8;

        private const int StateCheck3 = 9;

        private const int StateCheck2 = 10;

        private const int StateCheck1 = 11;

        private const int StateDone = 12;

        private const int StateBad = 13;

        /// <summary>
        /// Current mode value. Decode resumes from it on every call.
        /// </summary>
        internal int mode;

        /// <summary>
        /// First header byte, kept so the flag byte can be checked together with it.
        /// </summary>
        internal int cmf;

        /// <summary>
        /// Big-endian value assembled from four input bytes: first the dictionary id, and later the
        /// trailing checksum.
        /// </summary>
        internal long checksum;

        /// <summary>
        /// Error detail once the mode is StateBad. SeekSyncMarker also reuses it as the number of
        /// marker bytes matched so far.
        /// </summary>
        internal int exitCode;

        /// <summary>
        /// Nonzero for raw data without header or trailer; a negative window argument selects it.
        /// </summary>
        internal int nowrap;

        internal int windowBits;

        internal global::App.Settings.InflateBlocks blockDecoder;

        /// <summary>
        /// One-element array handed to the block decoder when it is reset after the last block.
        /// StateCheck1 compares its first element with the trailer.
        /// </summary>
        internal long[] expectedChecksum = new long[1];

        /// <summary>
        /// Four-byte marker that SeekSyncMarker scans the input for.
        /// </summary>
        private static byte[] syncMarker = new byte[]
        {
            0,
            0,
            (byte)global::App.Files.ZlibSupport.Identity(255L),
            (byte)global::App.Files.ZlibSupport.Identity(255L)
        };

        /// <summary>
        /// Returns StreamError when there is no state. Otherwise it zeroes both byte totals, clears
        /// the message, and restarts at the header, or directly at the blocks for raw data.
        /// </summary>
        internal int ResetState(global::App.Messages.ZStream stream)
        {
            if (stream == null || stream.state == null)
            {
                return StreamError;
            }
            stream.totalOut = (stream.totalIn = 0L);
            stream.message = null;
            stream.state.mode = ((stream.state.nowrap != 0) ? StateBlocks : StateMethod);
            stream.state.blockDecoder.Reset(stream, null);
            return Ok;
        }

        internal int EndState(global::App.Messages.ZStream stream)
        {
            if (this.blockDecoder != null)
            {
                this.blockDecoder.Free(stream);
            }
            this.blockDecoder = null;
            return Ok;
        }

        /// <summary>
        /// A negative bits value selects raw mode and uses the absolute value as the exponent; for
        /// example, -15 gives nowrap 1 and a 32768-byte window. A value outside 8 to 15 frees any
        /// block decoder and returns StreamError. The block decoder receives this object only when
        /// a header and trailer are expected.
        /// </summary>
        internal int InitializeWindow(global::App.Messages.ZStream stream, int bits)
        {
            stream.message = null;
            this.blockDecoder = null;
            this.nowrap = 0;
            if (bits < 0)
            {
                bits = -bits;
                this.nowrap = 1;
            }
            if (bits < 8 || bits > MaxWindowBits)
            {
                this.EndState(stream);
                return StreamError;
            }
            this.windowBits = bits;
            stream.state.blockDecoder = new global::App.Settings.InflateBlocks(stream, (stream.state.nowrap != 0) ? null : this, 1 << bits);
            this.ResetState(stream);
            return Ok;
        }

        internal int Decode(global::App.Messages.ZStream stream, int flush)
        {
            if (stream == null || stream.state == null || stream.nextIn == null)
            {
                return StreamError;
            }
            // A flush of 4 makes each step that makes progress report BufferError instead of Ok.
            // Status starts as BufferError, so a call that consumes nothing returns that code.
            flush = ((flush == 4) ? BufferError : Ok);
            int status = BufferError;
            for (;;)
            {
                switch (stream.state.mode)
                {
                case StateMethod:
                    // Each header state consumes exactly one byte, or returns with the mode
                    // unchanged so the next call resumes here.
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    // Example: for 0x78 the low four bits are 8, so the method is accepted.
                    if (((stream.state.cmf = stream.nextIn[stream.nextInIndex++]) & 15) != Deflated)
                    {
                        stream.state.mode = StateBad;
                        stream.message = StringTable.HJ();
                        stream.state.exitCode = 5;
                        break;
                    }
                    // The high four bits plus 8 give the window size the stream needs. For 0x78
                    // that is 7 + 8 = 15, which passes only when windowBits is 15.
                    if ((stream.state.cmf >> 4) + 8 > stream.state.windowBits)
                    {
                        stream.state.mode = StateBad;
                        stream.message = StringTable.Hj();
                        stream.state.exitCode = 5;
                        break;
                    }
                    stream.state.mode = StateFlag;
                    break;
                case StateFlag:
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    int flag = stream.nextIn[stream.nextInIndex++] & 255;
                    // The two header bytes, read as a 16-bit number, must be a multiple of 31. For
                    // example, 0x78 0x9C is 30876 = 31 × 996, so it passes; 0x9C lacks bit 32, so
                    // decoding goes straight to the blocks.
                    if (((stream.state.cmf << 8) + flag) % 31 != 0)
                    {
                        stream.state.mode = StateBad;
                        stream.message = StringTable.HK();
                        stream.state.exitCode = 5;
                        break;
                    }
                    if ((flag & PresetDictionary) == 0)
                    {
                        stream.state.mode = StateBlocks;
                        break;
                    }
                    stream.state.mode = StateDict4;
                    break;
                case StateDict4:
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    // The dictionary id arrives most significant byte first. Bytes 0x12 0x34 0x56
                    // 0x78 build 0x12345678 across this and the next three states.
                    stream.state.checksum = (stream.nextIn[stream.nextInIndex++] & 255L) << 24 & 4278190080L;
                    stream.state.mode = StateDict3;
                    break;
                case StateDict3:
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    stream.state.checksum += (stream.nextIn[stream.nextInIndex++] & 255) << 16 & 16711680L;
                    stream.state.mode = StateDict2;
                    break;
                case StateDict2:
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    stream.state.checksum += (stream.nextIn[stream.nextInIndex++] & 255) << 8 & 65280L;
                    stream.state.mode = StateDict1;
                    break;
                case StateDict1:
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    stream.state.checksum += stream.nextIn[stream.nextInIndex++] & 255L;
                    // The id is exposed in stream.adler and Decode returns NeedDictionary. The
                    // caller must then call SetDictionary, which moves the mode on to StateBlocks.
                    stream.adler = stream.state.checksum;
                    stream.state.mode = StateDict0;
                    return NeedDictionary;
                case StateDict0:
                    // Reached only if Decode is called again without a dictionary having been set,
                    // and this is treated as an error.
                    stream.state.mode = StateBad;
                    stream.message = StringTable.Hk();
                    stream.state.exitCode = 0;
                    return StreamError;
                case StateBlocks:
                    // Ok from the block decoder is replaced by the flush-based code. Any status
                    // other than DataError or StreamEnd is returned to the caller unchanged.
                    status = stream.state.blockDecoder.Process(stream, status);
                    if (status == DataError)
                    {
                        stream.state.mode = StateBad;
                        stream.state.exitCode = 0;
                        break;
                    }
                    if (status == Ok)
                    {
                        status = flush;
                    }
                    if (status != StreamEnd)
                    {
                        return status;
                    }
                    status = flush;
                    // After the last block, the decoder is reset with expectedChecksum, whose
                    // first element the trailer is later compared against. Raw streams have no
                    // trailer and finish here.
                    stream.state.blockDecoder.Reset(stream, stream.state.expectedChecksum);
                    if (stream.state.nowrap != 0)
                    {
                        stream.state.mode = StateDone;
                        break;
                    }
                    stream.state.mode = StateCheck4;
                    break;
                case StateCheck4:
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    // Trailer checksum, read big-endian in the same way as the dictionary id.
                    stream.state.checksum = (stream.nextIn[stream.nextInIndex++] & 255) << 24 & -16777216;
                    stream.state.mode = StateCheck3;
                    break;
                case StateCheck3:
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    stream.state.checksum += (stream.nextIn[stream.nextInIndex++] & 255) << 16 & 16711680L;
                    stream.state.mode = StateCheck2;
                    break;
                case StateCheck2:
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    stream.state.checksum += (stream.nextIn[stream.nextInIndex++] & 255) << 8 & 65280L;
                    stream.state.mode = StateCheck1;
                    break;
                case StateCheck1:
                    if (stream.availIn == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.availIn--;
                    stream.totalIn += 1L;
                    stream.state.checksum += stream.nextIn[stream.nextInIndex++] & 255L;
                    // Casting both sides to int compares only the low 32 bits, so the sign
                    // extension from the first trailer byte does not matter.
                    if ((int)stream.state.expectedChecksum[0] != (int)stream.state.checksum)
                    {
                        stream.state.mode = StateBad;
                        stream.message = StringTable.HL();
                        stream.state.exitCode = 5;
                        break;
                    }
                    stream.state.mode = StateDone;
                    break;
                // StateDone and StateBad are terminal: further calls keep returning StreamEnd or
                // DataError until a reset.
                case StateDone:
                    return StreamEnd;
                case StateBad:
                    return DataError;
                default:
                    return StreamError;
                }
            }
        }

        /// <summary>
        /// Valid only while Decode is paused in StateDict0. The Adler-32 of the first length bytes
        /// of the dictionary must equal the id read from the stream, or DataError is returned. Only
        /// the last window-size-minus-one bytes are kept; with windowBits 15 and a 40000-byte
        /// dictionary, size becomes 32767 and index becomes 7233.
        /// </summary>
        internal int SetDictionary(global::App.Messages.ZStream stream, byte[] dictionary, int length)
        {
            int index = 0;
            int size = length;
            if (stream == null || stream.state == null || stream.state.mode != StateDict0)
            {
                return StreamError;
            }
            if (stream.adler32.Compute(1L, dictionary, 0, length) != stream.adler)
            {
                return DataError;
            }
            stream.adler = stream.adler32.Compute(0L, null, 0, 0);
            if (size >= 1 << stream.state.windowBits)
            {
                size = (1 << stream.state.windowBits) - 1;
                index = length - size;
            }
            stream.state.blockDecoder.SetDictionary(dictionary, index, size);
            stream.state.mode = StateBlocks;
            return Ok;
        }

        /// <summary>
        /// Puts the stream into StateBad and scans the current input for syncMarker, consuming
        /// every byte it examines. A zero byte that breaks a partial match sets the count to 4
        /// minus that count, and any other mismatching byte restarts the count at 0. The count is
        /// saved in exitCode so a scan split across input buffers can continue. Returns BufferError
        /// when there is no input, DataError when the marker is not yet complete, and Ok after a
        /// full match.
        /// </summary>
        internal int SeekSyncMarker(global::App.Messages.ZStream stream)
        {
            if (stream == null || stream.state == null)
            {
                return StreamError;
            }
            if (stream.state.mode != StateBad)
            {
                stream.state.mode = StateBad;
                stream.state.exitCode = 0;
            }
            int remaining;
            if ((remaining = stream.availIn) == 0)
            {
                return BufferError;
            }
            int position = stream.nextInIndex;
            int matched = stream.state.exitCode;
            while (remaining != 0 && matched < 4)
            {
                if (stream.nextIn[position] == InflateState.syncMarker[matched])
                {
                    matched++;
                }
                else
                {
                    if (stream.nextIn[position] != 0)
                    {
                        matched = 0;
                    }
                    else
                    {
                        matched = 4 - matched;
                    }
                }
                position++;
                remaining--;
            }
            stream.totalIn += (long)(position - stream.nextInIndex);
            stream.nextInIndex = position;
            stream.availIn = remaining;
            stream.state.exitCode = matched;
            if (matched != 4)
            {
                return DataError;
            }
            // ResetState zeroes the totals, so they are saved and restored to keep counting bytes
            // already consumed. Decoding then resumes at the blocks, not at a header.
            long totalIn = stream.totalIn;
            long totalOut = stream.totalOut;
            this.ResetState(stream);
            stream.totalIn = totalIn;
            stream.totalOut = totalOut;
            stream.state.mode = StateBlocks;
            return Ok;
        }

        /// <summary>
        /// Delegates to the block decoder's SyncPoint, and returns StreamError if no block decoder
        /// exists yet.
        /// </summary>
        internal int CheckSyncPoint(global::App.Messages.ZStream stream)
        {
            if (stream == null || stream.state == null || stream.state.blockDecoder == null)
            {
                return StreamError;
            }
            return stream.state.blockDecoder.SyncPoint();
        }
    }
}

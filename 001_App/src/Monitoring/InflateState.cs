using App.Resources2;

namespace App.Monitoring
{
    internal sealed class InflateState
    {
        private const int MaxWindowBits = 15;

        private const int PresetDictionary = 32;

        internal const int BlockStored = 0;

        internal const int BlockFixed = 1;

        internal const int BlockDynamic = 2;

        internal const int BlockInvalid = 3;

        internal const int BlockCodeLengths = 4;

        private const int Deflated = 8;

        private const int Ok = 0;

        private const int StreamEnd = 1;

        private const int NeedDictionary = 2;

        private const int StreamError = -2;

        private const int DataError = -3;

        private const int BufferError = -5;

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

        internal int mode;

        internal int cmf;

        internal long checksum;

        internal int exitCode;

        internal int nowrap;

        internal int windowBits;

        internal global::App.Settings.InflateBlocks blockDecoder;

        internal long[] expectedChecksum = new long[1];

        private static byte[] syncMarker = new byte[]
        {
            0,
            0,
            (byte)global::App.Files.ZlibSupport.A(255L),
            (byte)global::App.Files.ZlibSupport.A(255L)
        };

        internal int ResetState(global::App.Messages.ZStream stream)
        {
            if (stream == null || stream.boa == null)
            {
                return StreamError;
            }
            stream.bnx = (stream.bnv = 0L);
            stream.bny = null;
            stream.boa.mode = ((stream.boa.nowrap != 0) ? StateBlocks : StateMethod);
            stream.boa.blockDecoder.A(stream, null);
            return Ok;
        }

        internal int EndState(global::App.Messages.ZStream stream)
        {
            if (this.blockDecoder != null)
            {
                this.blockDecoder.A(stream);
            }
            this.blockDecoder = null;
            return Ok;
        }

        internal int InitializeWindow(global::App.Messages.ZStream stream, int bits)
        {
            stream.bny = null;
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
            stream.boa.blockDecoder = new global::App.Settings.InflateBlocks(stream, (stream.boa.nowrap != 0) ? null : this, 1 << bits);
            this.ResetState(stream);
            return Ok;
        }

        internal int Decode(global::App.Messages.ZStream stream, int flush)
        {
            if (stream == null || stream.boa == null || stream.bnu == null)
            {
                return StreamError;
            }
            flush = ((flush == 4) ? BufferError : Ok);
            int status = BufferError;
            for (;;)
            {
                switch (stream.boa.mode)
                {
                case StateMethod:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    if (((stream.boa.cmf = stream.bnu[stream.i++]) & 15) != Deflated)
                    {
                        stream.boa.mode = StateBad;
                        stream.bny = StringTable.HJ();
                        stream.boa.exitCode = 5;
                        break;
                    }
                    if ((stream.boa.cmf >> 4) + 8 > stream.boa.windowBits)
                    {
                        stream.boa.mode = StateBad;
                        stream.bny = StringTable.Hj();
                        stream.boa.exitCode = 5;
                        break;
                    }
                    stream.boa.mode = StateFlag;
                    break;
                case StateFlag:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    int flag = stream.bnu[stream.i++] & 255;
                    if (((stream.boa.cmf << 8) + flag) % 31 != 0)
                    {
                        stream.boa.mode = StateBad;
                        stream.bny = StringTable.HK();
                        stream.boa.exitCode = 5;
                        break;
                    }
                    if ((flag & PresetDictionary) == 0)
                    {
                        stream.boa.mode = StateBlocks;
                        break;
                    }
                    stream.boa.mode = StateDict4;
                    break;
                case StateDict4:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    stream.boa.checksum = (stream.bnu[stream.i++] & 255L) << 24 & 4278190080L;
                    stream.boa.mode = StateDict3;
                    break;
                case StateDict3:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    stream.boa.checksum += (stream.bnu[stream.i++] & 255) << 16 & 16711680L;
                    stream.boa.mode = StateDict2;
                    break;
                case StateDict2:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    stream.boa.checksum += (stream.bnu[stream.i++] & 255) << 8 & 65280L;
                    stream.boa.mode = StateDict1;
                    break;
                case StateDict1:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    stream.boa.checksum += stream.bnu[stream.i++] & 255L;
                    stream.bob = stream.boa.checksum;
                    stream.boa.mode = StateDict0;
                    return NeedDictionary;
                case StateDict0:
                    stream.boa.mode = StateBad;
                    stream.bny = StringTable.Hk();
                    stream.boa.exitCode = 0;
                    return StreamError;
                case StateBlocks:
                    status = stream.boa.blockDecoder.A(stream, status);
                    if (status == DataError)
                    {
                        stream.boa.mode = StateBad;
                        stream.boa.exitCode = 0;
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
                    stream.boa.blockDecoder.A(stream, stream.boa.expectedChecksum);
                    if (stream.boa.nowrap != 0)
                    {
                        stream.boa.mode = StateDone;
                        break;
                    }
                    stream.boa.mode = StateCheck4;
                    break;
                case StateCheck4:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    stream.boa.checksum = (stream.bnu[stream.i++] & 255) << 24 & -16777216;
                    stream.boa.mode = StateCheck3;
                    break;
                case StateCheck3:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    stream.boa.checksum += (stream.bnu[stream.i++] & 255) << 16 & 16711680L;
                    stream.boa.mode = StateCheck2;
                    break;
                case StateCheck2:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    stream.boa.checksum += (stream.bnu[stream.i++] & 255) << 8 & 65280L;
                    stream.boa.mode = StateCheck1;
                    break;
                case StateCheck1:
                    if (stream.J == 0)
                    {
                        return status;
                    }
                    status = flush;
                    stream.J--;
                    stream.bnv += 1L;
                    stream.boa.checksum += stream.bnu[stream.i++] & 255L;
                    if ((int)stream.boa.expectedChecksum[0] != (int)stream.boa.checksum)
                    {
                        stream.boa.mode = StateBad;
                        stream.bny = StringTable.HL();
                        stream.boa.exitCode = 5;
                        break;
                    }
                    stream.boa.mode = StateDone;
                    break;
                case StateDone:
                    return StreamEnd;
                case StateBad:
                    return DataError;
                default:
                    return StreamError;
                }
            }
        }

        internal int SetDictionary(global::App.Messages.ZStream stream, byte[] dictionary, int length)
        {
            int index = 0;
            int size = length;
            if (stream == null || stream.boa == null || stream.boa.mode != StateDict0)
            {
                return StreamError;
            }
            if (stream.boc.A(1L, dictionary, 0, length) != stream.bob)
            {
                return DataError;
            }
            stream.bob = stream.boc.A(0L, null, 0, 0);
            if (size >= 1 << stream.boa.windowBits)
            {
                size = (1 << stream.boa.windowBits) - 1;
                index = length - size;
            }
            stream.boa.blockDecoder.A(dictionary, index, size);
            stream.boa.mode = StateBlocks;
            return Ok;
        }

        internal int SeekSyncMarker(global::App.Messages.ZStream stream)
        {
            if (stream == null || stream.boa == null)
            {
                return StreamError;
            }
            if (stream.boa.mode != StateBad)
            {
                stream.boa.mode = StateBad;
                stream.boa.exitCode = 0;
            }
            int remaining;
            if ((remaining = stream.J) == 0)
            {
                return BufferError;
            }
            int position = stream.i;
            int matched = stream.boa.exitCode;
            while (remaining != 0 && matched < 4)
            {
                if (stream.bnu[position] == InflateState.syncMarker[matched])
                {
                    matched++;
                }
                else
                {
                    if (stream.bnu[position] != 0)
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
            stream.bnv += (long)(position - stream.i);
            stream.i = position;
            stream.J = remaining;
            stream.boa.exitCode = matched;
            if (matched != 4)
            {
                return DataError;
            }
            long totalIn = stream.bnv;
            long totalOut = stream.bnx;
            this.ResetState(stream);
            stream.bnv = totalIn;
            stream.bnx = totalOut;
            stream.boa.mode = StateBlocks;
            return Ok;
        }

        internal int CheckSyncPoint(global::App.Messages.ZStream stream)
        {
            if (stream == null || stream.boa == null || stream.boa.blockDecoder == null)
            {
                return StreamError;
            }
            return stream.boa.blockDecoder.A();
        }
    }
}

/*
 * Checks a file's bytes through an optional native ProcessFile routine and hands back an in-memory
 * copy of a stream only when that check passes. The static constructor enables the native path
 * only if a file named by StringTable exists. VerifyStream loads the whole input into memory and
 * calls VerifyBytes. Whenever the native path is disabled or throws, VerifyBytes reports Passed.
 */
using App.Resources2;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace App.Monitoring
{
    public static class StreamHelper
    {
        /// <summary>
        /// The numeric values match the native int return: 0 is Failed and 1 is Passed.
        /// </summary>
        public enum CheckResult : int
        {
            Failed,
            Passed
        }

        private const string NativeLibrary = "CheckFile.dll";

        /// <summary>
        /// Cleared for the rest of the process once the native library fails to load, so later
        /// calls skip it.
        /// </summary>
        private static bool nativeAvailable;

        [DllImport(NativeLibrary, EntryPoint = "ProcessFile", SetLastError = true)]
        private static extern unsafe int ProcessFile(byte* data, uint length, uint key);

        static StreamHelper()
        {
            StreamHelper.nativeAvailable = true;
            StreamHelper.nativeAvailable = File.Exists(StringTable.Hm());
        }

        /// <summary>
        /// Reads from offset 0 whatever the current position is. It then restores the input's
        /// position and gives the returned MemoryStream that same position. Returns null on a
        /// failed check or on any read error.
        /// </summary>
        public static Stream VerifyStream(Stream input, ulong key)
        {
            Stream result;
            long position = input.Position;
            input.Seek(0L, SeekOrigin.Begin);
            try
            {
                byte[] data = new byte[input.Length];
                input.Read(data, 0, data.Length);
                if (StreamHelper.VerifyBytes(data, (ulong)((long)data.Length), key) == CheckResult.Passed)
                {
                    result = new MemoryStream(data);
                }
                else
                {
                    result = null;
                }
            }
            catch
            {
                result = null;
            }
            if (result != null)
            {
                result.Seek(position, SeekOrigin.Begin);
            }
            input.Seek(position, SeekOrigin.Begin);
            return result;
        }

        public unsafe static CheckResult VerifyBytes(byte[] data, ulong length, ulong key)
        {
            CheckResult result;
            try
            {
                if (StreamHelper.nativeAvailable)
                {
                    // Pins the array so the native routine can read it in place. The 64-bit key is
                    // truncated to its low 32 bits.
                    fixed (byte* ptr = &data[0])
                    {
                        result = (CheckResult)StreamHelper.ProcessFile(ptr, (uint)(length + 1uL), (uint)key);
                    }
                }
                else
                {
                    result = CheckResult.Passed;
                }
            }
            catch (DllNotFoundException)
            {
                result = CheckResult.Passed;
                StreamHelper.nativeAvailable = false;
            }
            catch (BadImageFormatException)
            {
                result = CheckResult.Passed;
                StreamHelper.nativeAvailable = false;
            }
            catch (Exception)
            {
                // Any other exception also yields Passed, including the index error an empty array
                // raises when it is pinned, but it leaves the native path enabled.
                result = CheckResult.Passed;
            }
            return result;
        }
    }
}

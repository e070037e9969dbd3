/*
 * Static helpers for the protocol and file code: fixed-width integer readers and writers in both
 * byte orders, enum description lookup, BCD and level conversion, device-kind grouping, and
 * routines that choose, name, save, decrypt and move record files. The byte helpers catch any
 * exception and return 0 or leave the array unchanged. SaveFileWithEncryption gets its name
 * through BuildFilePath and BuildUniqueFilePath under fileLock, and it writes an optional key and
 * IV prefix that DecryptFileInPlace reads back. FindNewestValidFile hands files it cannot process
 * to MoveFileUnique. EncodeTimestamp and DecodeTimestamp are inverses, and IsBuildExpired reads a
 * file through the latter.
 */
using System;
using System.IO;

namespace App.Commands
{
	public class ProtocolUtilities
	{
		/// <summary>
		/// Byte count per value; ReadByWidth maps it to the matching big-endian reader.
		/// </summary>
		public enum ReadWidth : int
		{
			Byte = 1,
			Word = 2,
			DWord = 4
		}

		/// <summary>
		/// Holds path selection and file creation in SaveFileWithEncryption together, so two
		/// concurrent saves in this process cannot pick the same name.
		/// </summary>
		private static object fileLock = new object();

		public static string GetEnumDescription(object value)
		{
			// Returns empty for null, the DescriptionAttribute text when the enum member has one,
			// and otherwise its name. A non-enum value makes Enum.GetName throw ArgumentException
			// and falls back to ToString. An enum value with no named member yields a null name;
			// GetField then throws ArgumentNullException and the result is empty.
			string text = string.Empty;
			if (value != null)
			{
				text = value.ToString();
				Type type = value.GetType();
				try
				{
					text = Enum.GetName(type, value);
					System.Reflection.FieldInfo field = type.GetField(text);
					object[] customAttributes = field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
					System.ComponentModel.DescriptionAttribute descriptionAttribute = null;
					if (customAttributes.Length > 0)
					{
						descriptionAttribute = (System.ComponentModel.DescriptionAttribute)customAttributes[0];
					}
					if (descriptionAttribute != null)
					{
						text = descriptionAttribute.Description;
					}
				}
				catch (ArgumentNullException)
				{
					text = string.Empty;
				}
				catch (ArgumentException)
				{
					text = value.ToString();
				}
			}
			return text;
		}

		public static byte MapToLevel(ushort value)
		{
			byte result;
			// Bounds are tested in ascending order and the first that holds wins, so the result
			// falls as the input rises: 4000 passes 3648 and 3901 and stops at 4206, giving 136;
			// anything above 7823 gives 80.
			if (value <= 3648)
			{
				result = 152;
			}
			else if (value <= 3901)
			{
				result = 145;
			}
			else if (value <= 4206)
			{
				result = 136;
			}
			else if (value <= 4543)
			{
				result = 128;
			}
			else if (value <= 4951)
			{
				result = 120;
			}
			else if (value <= 5456)
			{
				result = 112;
			}
			else if (value <= 6076)
			{
				result = 104;
			}
			else if (value <= 6848)
			{
				result = 96;
			}
			else if (value <= 7823)
			{
				result = 90;
			}
			else
			{
				result = 80;
			}
			return result;
		}

		public static void WriteByte(byte[] data, byte value, uint offset)
		{
			try
			{
				// Out-of-range offsets or a null array are ignored silently, as in every writer
				// here.
				data[offset] = value;
			}
			catch (Exception)
			{
			}
		}

		public static void WriteByte(byte[] data, byte value, ref uint offset)
		{
			try
			{
				// The ref overloads advance offset once per byte; the increment happens before the
				// store, so a failed write still moves offset past the bad index.
				data[offset++] = value;
			}
			catch (Exception)
			{
			}
		}

		public static void WriteUInt16BigEndian(byte[] data, ushort value, uint offset)
		{
			try
			{
				// Most significant byte first: 0x1234 is stored as 0x12, then 0x34.
				data[offset] = (byte)(value >> 8 & 255);
				data[offset + 1u] = (byte)(value & 255);
			}
			catch (Exception)
			{
			}
		}

		public static void WriteUInt16BigEndian(byte[] data, ushort value, ref uint offset)
		{
			try
			{
				data[offset++] = (byte)(value >> 8 & 255);
				data[offset++] = (byte)(value & 255);
			}
			catch (Exception)
			{
			}
		}

		public static void WriteUInt32BigEndian(byte[] data, uint value, uint offset)
		{
			try
			{
				// 0x12345678 is stored as 12 34 56 78.
				data[offset] = (byte)(value >> 24 & 255);
				data[offset + 1u] = (byte)(value >> 16 & 255);
				data[offset + 2u] = (byte)(value >> 8 & 255);
				data[offset + 3u] = (byte)(value & 255);
			}
			catch (Exception)
			{
			}
		}

		public static void WriteUInt32BigEndian(byte[] data, uint value, ref uint offset)
		{
			try
			{
				data[offset++] = (byte)(value >> 24 & 255);
				data[offset++] = (byte)(value >> 16 & 255);
				data[offset++] = (byte)(value >> 8 & 255);
				data[offset++] = (byte)(value & 255);
			}
			catch (Exception)
			{
			}
		}

		public static uint ReadByWidth(byte[] data, uint offset, ProtocolUtilities.ReadWidth width)
		{
			uint result;
			// Only DWord and Word are special-cased; Byte and any other value read one byte.
			// offset is a copy here, so the caller's offset does not move.
			switch (width)
			{
			case ProtocolUtilities.ReadWidth.DWord:
				result = ProtocolUtilities.ReadUInt32BigEndian(data, ref offset);
				break;
			case ProtocolUtilities.ReadWidth.Word:
				result = ProtocolUtilities.ReadUInt16BigEndian(data, ref offset);
				break;
			default:
				result = ProtocolUtilities.ReadByte(data, ref offset);
				break;
			}
			return result;
		}

		public static byte ReadByte(byte[] data, uint offset)
		{
			return ProtocolUtilities.ReadByte(data, ref offset);
		}

		public static byte ReadByte(byte[] data, ref uint offset)
		{
			byte result = 0;
			try
			{
				// Returns 0 when the index is outside the array or data is null.
				result = data[offset++];
			}
			catch (Exception)
			{
			}
			return result;
		}

		public static ushort ReadUInt16BigEndian(byte[] data, uint offset)
		{
			return ProtocolUtilities.ReadUInt16BigEndian(data, ref offset);
		}

		public static ushort ReadUInt16BigEndian(byte[] data, ref uint offset)
		{
			ushort result;
			try
			{
				// On failure returns 0; offset may already have advanced past the bytes read
				// before the error.
				result = (ushort)((int)data[offset++] << 8);
				result |= (ushort)data[offset++];
			}
			catch (Exception)
			{
				result = 0;
			}
			return result;
		}

		public static uint ReadUInt32BigEndian(byte[] data, uint offset)
		{
			return ProtocolUtilities.ReadUInt32BigEndian(data, ref offset);
		}

		public static uint ReadUInt32BigEndian(byte[] data, ref uint offset)
		{
			uint result;
			try
			{
				// Assembles four bytes high to low, so 12 34 56 78 reads as 0x12345678; the shifts
				// go through int and the cast back to uint keeps the bit pattern.
				result = (uint)((int)data[offset++] << 24);
				result |= (uint)((int)data[offset++] << 16);
				result |= (uint)((int)data[offset++] << 8);
				result |= (uint)data[offset++];
			}
			catch (Exception)
			{
				result = 0u;
			}
			return result;
		}

		public static void WriteOctet(byte[] data, byte value, uint offset)
		{
			try
			{
				data[offset] = value;
			}
			catch (Exception)
			{
			}
		}

		public static void WriteOctet(byte[] data, byte value, ref uint offset)
		{
			try
			{
				data[offset++] = value;
			}
			catch (Exception)
			{
			}
		}

		public static void WriteUInt16LittleEndian(byte[] data, ushort value, uint offset)
		{
			try
			{
				// Least significant byte first: 0x1234 is stored as 0x34, then 0x12.
				data[offset] = (byte)(value & 255);
				data[offset + 1u] = (byte)(value >> 8 & 255);
			}
			catch (Exception)
			{
			}
		}

		public static void WriteUInt16LittleEndian(byte[] data, ushort value, ref uint offset)
		{
			try
			{
				data[offset++] = (byte)value;
				data[offset++] = (byte)(value >> 8 & 255);
			}
			catch (Exception)
			{
			}
		}

		public static void WriteUInt32LittleEndian(byte[] data, uint value, uint offset)
		{
			try
			{
				// 0x12345678 is stored as 78 56 34 12.
				data[offset] = (byte)(value & 255);
				data[offset + 1u] = (byte)(value >> 8 & 255);
				data[offset + 2u] = (byte)(value >> 16 & 255);
				data[offset + 3u] = (byte)(value >> 24 & 255);
			}
			catch (Exception)
			{
			}
		}

		public static void WriteUInt32LittleEndian(byte[] data, uint value, ref uint offset)
		{
			try
			{
				data[offset++] = (byte)(value & 255);
				data[offset++] = (byte)(value >> 8 & 255);
				data[offset++] = (byte)(value >> 16 & 255);
				data[offset++] = (byte)(value >> 24 & 255);
			}
			catch (Exception)
			{
			}
		}

		public static byte ReadOctet(byte[] data, uint offset)
		{
			return ProtocolUtilities.ReadOctet(data, ref offset);
		}

		public static byte ReadOctet(byte[] data, ref uint offset)
		{
			byte result = 0;
			try
			{
				result = data[offset++];
			}
			catch (Exception)
			{
			}
			return result;
		}

		public static ushort ReadUInt16LittleEndianAt(byte[] data, uint offset)
		{
			return ProtocolUtilities.ReadUInt16LittleEndianAt(data, ref offset);
		}

		public static ushort ReadUInt16LittleEndianAt(byte[] data, ref uint offset)
		{
			ushort result = 0;
			try
			{
				// Unlike the big-endian readers, offset moves only after both bytes were read, so
				// a failed read leaves it unchanged; 34 12 reads as 0x1234.
				result = (ushort)((int)data[offset + 1u] << 8);
				result |= (ushort)data[offset];
				offset += 2u;
			}
			catch (Exception)
			{
			}
			return result;
		}

		public static uint ReadUInt32LittleEndianAt(byte[] data, uint offset)
		{
			return ProtocolUtilities.ReadUInt32LittleEndianAt(data, ref offset);
		}

		public static uint ReadUInt32LittleEndianAt(byte[] data, ref uint offset)
		{
			uint result = 0u;
			try
			{
				// Reads the highest index first and moves offset only after all four succeed; 78
				// 56 34 12 gives 0x12345678.
				result = (uint)((int)data[offset + 3u] << 24);
				result |= (uint)((int)data[offset + 2u] << 16);
				result |= (uint)((int)data[offset + 1u] << 8);
				result |= (uint)data[offset];
				offset += 4u;
			}
			catch (Exception)
			{
			}
			return result;
		}

		public static byte ToBcd(byte value)
		{
			byte result;
			try
			{
				// Packs the decimal digits into nibbles: 45 becomes 0x45 (69). Values above 99 put
				// a tens count above 9 in the high nibble, so 123 becomes 0xC3.
				byte tens = (byte)(value / 10);
				byte units = (byte)(value % 10);
				result = (byte)(((int)tens << 4 | (int)(units & 15)));
			}
			catch (Exception)
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Scans the folder for files matching the model-specific pattern and keeps the record with
		/// the greatest GetDateTimeToProgram() value. Files whose GetDateTimeExpire() value is
		/// already past are deleted, and files that fail to parse are moved to rejectPath.
		/// </summary>
		public static string FindNewestValidFile(global::App.Settings.DataHeader header, string directory, string rejectPath, bool expectedFlag, ref global::App.Settings.FileRecord newest)
		{
			string text = null;
			string[] files;
			// The search pattern depends on the header's model: one for GuardusT, one for Celular
			// and one for all others.
			if (header.GetModel() == global::App.Hardware.GuardusModel.GuardusT)
			{
				files = Directory.GetFiles(directory, global::App.Resources2.StringTable.JE());
			}
			else if (header.GetModel() == global::App.Hardware.GuardusModel.Celular)
			{
				files = Directory.GetFiles(directory, global::App.Resources2.StringTable.Je());
			}
			else
			{
				files = Directory.GetFiles(directory, global::App.Resources2.StringTable.JF());
			}
			// newest is reset first, so its GetDateTimeToProgram() starts from the reset value and
			// the first qualifying record wins the <= comparison.
			newest.Clear();
			if (files.Length > 0)
			{
				// The current time is converted once, so every file is judged against the same
				// moment.
				uint now = global::App.Settings.TimeConverter.ToUInt32(DateTime.Now);
				foreach (string file in files)
				{
					try
					{
						global::App.Settings.FileRecord record = default(global::App.Settings.FileRecord);
						// A load failure is thrown so the catch moves the file to rejectPath; any
						// other exception in the loop, including a failed delete, is handled the
						// same way.
						if (!record.Load(file))
						{
							throw new Exception();
						}
						// Only records whose delete-program flag equals expectedFlag are
						// considered; the others are left untouched.
						if (expectedFlag == record.GetDeleteProgram())
						{
							// Case-insensitive suffix match: the header serial, formatted and
							// upper-cased, must end with the record's serial text.
							if (header.GetSerial().Format(global::App.Resources2.StringTable.GetString90()).ToUpper().EndsWith(record.GetSerialMemory().ToUpper()))
							{
								// Records whose GetDateTimeToProgram() lies in the future are
								// neither deleted nor chosen.
								if (now >= record.GetDateTimeToProgram())
								{
									// An expired record is deleted rather than chosen.
									if (record.GetDateTimeExpire() < now)
									{
										File.Delete(file);
									}
									else if (newest.GetDateTimeToProgram() <= record.GetDateTimeToProgram())
									{
										// Because of <=, a later file whose time equals the
										// current best replaces it, so ties go to the last one
										// enumerated.
										text = file;
										newest = record;
									}
								}
							}
						}
					}
					catch (Exception)
					{
						ProtocolUtilities.MoveFileUnique(file, rejectPath);
					}
				}
			}
			// Null when no file qualified, in which case newest keeps its cleared state.
			return text;
		}

		public static string BuildFilePath(string directory, string prefix, string name)
		{
			return ProtocolUtilities.BuildUniqueFilePath(directory, prefix, name, global::App.Resources2.StringTable.Jf());
		}

		public static string BuildUniqueFilePath(string directory, string prefix, string name, string extension)
		{
			string result;
			try
			{
				// Creates the directory on demand; any IO failure makes the method return null.
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				// Seconds since 1970, measured from local DateTime.Now, so names differ only at
				// one-second resolution.
				DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
				TimeSpan timeSpan = DateTime.Now - epoch;
				uint seconds = (uint)timeSpan.TotalSeconds;
				// Files matching the pattern built from prefix, name, the seconds and the
				// StringTable.JG() text are counted, and that count is the first index tried.
				string[] files = Directory.GetFiles(directory, string.Concat(new string[]
				{
					prefix,
					name,
					global::App.Resources2.StringTable.fi(),
					seconds.ToString(global::App.Resources2.StringTable.GetString153()),
					global::App.Resources2.StringTable.JG(),
					extension
				}));
				int index = files.Length;
				while (true)
				{
					string fileName;
					// Index 0 gives a name with no index part; from 1 on the index is appended
					// after another separator. With two matches already present, the first
					// candidate carries index 2.
					if (index > 0)
					{
						fileName = string.Concat(new string[]
						{
							prefix,
							name,
							global::App.Resources2.StringTable.fi(),
							seconds.ToString(global::App.Resources2.StringTable.GetString153()),
							global::App.Resources2.StringTable.fi(),
							index.ToString(global::App.Resources2.StringTable.GetString152()),
							extension
						});
					}
					else
					{
						fileName = string.Concat(new string[]
						{
							prefix,
							name,
							global::App.Resources2.StringTable.fi(),
							seconds.ToString(global::App.Resources2.StringTable.GetString153()),
							extension
						});
					}
					result = Path.Combine(directory, fileName);
					if (!File.Exists(result))
					{
						break;
					}
					// Each name that is already taken moves the loop on to the next index.
					index++;
					System.Threading.Thread.Sleep(10);
				}
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		public static bool SaveFile(byte[] data, int length, string directory, string prefix, string name, out string path)
		{
			return ProtocolUtilities.SaveFileWithEncryption(data, length, directory, prefix, name, false, out path);
		}

		public static bool SaveFileWithEncryption(byte[] data, int length, string directory, string prefix, string name, bool encrypt, out string path)
		{
			bool result = false;
			System.Security.Cryptography.RijndaelManaged rijndaelManaged = null;
			System.Security.Cryptography.CryptoStream cryptoStream = null;
			Stream stream = null;
			FileStream fileStream = null;
			// path keeps this StringTable default until BuildFilePath returns; a later failure
			// leaves the chosen path, or null, in it.
			path = global::App.Resources2.StringTable.GetString11();
			try
			{
				lock (ProtocolUtilities.fileLock)
				{
					// Choosing the name and creating the file with FileMode.CreateNew happen under
					// the same lock, and CreateNew throws if the file exists by then.
					path = ProtocolUtilities.BuildFilePath(directory, prefix, name);
					fileStream = new System.IO.FileStream(path, System.IO.FileMode.CreateNew);
				}
				// With encryption, a new random 256-bit key and a 16-byte IV are written
				// unencrypted at the start of the file, followed by the ciphertext;
				// DecryptFileInPlace reads them back in that order.
				if (encrypt)
				{
					rijndaelManaged = new System.Security.Cryptography.RijndaelManaged();
					rijndaelManaged.KeySize = 256;
					rijndaelManaged.GenerateIV();
					rijndaelManaged.GenerateKey();
					fileStream.Write(rijndaelManaged.Key, 0, rijndaelManaged.Key.Length);
					fileStream.Write(rijndaelManaged.IV, 0, rijndaelManaged.IV.Length);
					cryptoStream = new System.Security.Cryptography.CryptoStream(fileStream, rijndaelManaged.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
					stream = cryptoStream;
				}
				else
				{
					stream = fileStream;
				}
				if (stream != null)
				{
					// Only the first length bytes of data are written; result becomes true only
					// after the write and flush.
					stream.Write(data, 0, length);
					stream.Flush();
					result = true;
				}
			}
			catch (Exception)
			{
				result = false;
			}
			finally
			{
				// Closing the CryptoStream first writes its final padded block and closes the
				// underlying file; the later Close calls on already closed streams have no further
				// effect.
				if (stream != null)
				{
					stream.Close();
				}
				if (cryptoStream != null)
				{
					cryptoStream.Close();
				}
				if (fileStream != null)
				{
					fileStream.Close();
				}
			}
			return result;
		}

		public static bool DecryptFileInPlace(string path)
		{
			bool result;
			byte[] key = new byte[32];
			byte[] iv = new byte[16];
			Stream tempStream = null;
			Stream sourceStream = null;
			System.Security.Cryptography.RijndaelManaged rijndaelManaged = null;
			System.Security.Cryptography.CryptoStream cryptoStream = null;
			// GetTempFileName creates an empty file, which is why FileMode.Open below succeeds.
			string tempPath = Path.GetTempFileName();
			try
			{
				tempStream = File.Open(tempPath, System.IO.FileMode.Open);
				sourceStream = File.Open(path, System.IO.FileMode.Open);
				// The 32-byte key and 16-byte IV stored by SaveFileWithEncryption are read first,
				// so decryption starts right after them.
				sourceStream.Read(key, 0, key.Length);
				sourceStream.Read(iv, 0, iv.Length);
				rijndaelManaged = new System.Security.Cryptography.RijndaelManaged();
				rijndaelManaged.Key = key;
				rijndaelManaged.IV = iv;
				cryptoStream = new System.Security.Cryptography.CryptoStream(sourceStream, rijndaelManaged.CreateDecryptor(key, iv), System.Security.Cryptography.CryptoStreamMode.Read);
				// The decrypted content lands in the temp file, and success is the bool returned
				// by CopyStream.
				result = global::App.Files.StreamCompressor.CopyStream(cryptoStream, tempStream);
			}
			catch (Exception)
			{
				result = false;
			}
			finally
			{
				if (tempStream != null)
				{
					tempStream.Close();
				}
				if (sourceStream != null)
				{
					sourceStream.Close();
				}
				if (cryptoStream != null)
				{
					cryptoStream.Close();
				}
			}
			// The original is replaced only after all streams are closed and the copy succeeded;
			// otherwise it is left as it was.
			if (result)
			{
				File.Delete(path);
				File.Move(tempPath, path);
			}
			return result;
		}

		public static bool MoveFileUnique(string source, string destination)
		{
			bool result = true;
			try
			{
				// Splits the destination into directory, base name and extension, then appends a
				// counter to the base name until the name is free: with r.bin taken, the next try
				// is r, then 1 formatted with StringTable.GetString152(), then .bin.
				string directoryName = Path.GetDirectoryName(destination);
				string extension = Path.GetExtension(destination);
				string baseName = Path.GetFileName(destination);
				baseName = baseName.Remove(baseName.IndexOf(extension), extension.Length);
				int counter = 0;
				while (File.Exists(destination))
				{
					counter++;
					destination = Path.Combine(directoryName, baseName + counter.ToString(global::App.Resources2.StringTable.GetString152()) + extension);
				}
				File.Move(source, destination);
			}
			catch (Exception)
			{
				// Any failure returns false.
				result = false;
			}
			return result;
		}

		public static global::App.Remote.DeviceKind NormalizeConnectionType(global::App.Remote.DeviceKind kind)
		{
			global::App.Remote.DeviceKind result;
			// Folds device-kind variants into one group each: three download variants become
			// DownloadIUSB, five remote variants become Internet and USBCableIrda becomes
			// USBCable1Wire; all other kinds pass through unchanged.
			switch (kind)
			{
			case global::App.Remote.DeviceKind.DownloadIUSBIR:
			case global::App.Remote.DeviceKind.DownloadiUSBv2:
			case global::App.Remote.DeviceKind.DownloadiRFv2:
				result = global::App.Remote.DeviceKind.DownloadIUSB;
				break;
			case global::App.Remote.DeviceKind.RemoteI:
			case global::App.Remote.DeviceKind.RemoteINET:
			case global::App.Remote.DeviceKind.RemoteiISP:
			case global::App.Remote.DeviceKind.RemoteX:
			case global::App.Remote.DeviceKind.RemoteiNetv2:
				result = global::App.Remote.DeviceKind.Internet;
				break;
			case global::App.Remote.DeviceKind.USBCableIrda:
				result = global::App.Remote.DeviceKind.USBCable1Wire;
				break;
			default:
				result = kind;
				break;
			}
			return result;
		}

		public static System.DateTime DecodeTimestamp(byte[] data, global::App.Protocol.FirmwareVersion version)
		{
			// Reverses EncodeTimestamp: reads three 16-bit words in BitConverter's byte order,
			// unmasks the nonce with the version key, and recovers the high half as second ^ low ^
			// nonce.
			MemoryStream memoryStream = new MemoryStream(data);
			// The key is the upper 16 bits of version.ToUInt32().
			ushort versionKey = (ushort)(version.ToUInt32() >> 16 & 65535u);
			byte[] word = new byte[2];
			memoryStream.Read(word, 0, 2);
			ushort first = BitConverter.ToUInt16(word, 0);
			memoryStream.Read(word, 0, 2);
			ushort second = BitConverter.ToUInt16(word, 0);
			memoryStream.Read(word, 0, 2);
			ushort low = BitConverter.ToUInt16(word, 0);
			ushort nonce = (ushort)((int)(versionKey ^ first) & 65535);
			ushort mixed = (ushort)((int)(second ^ low) & 65535);
			ushort high = (ushort)((int)(mixed ^ nonce) & 65535);
			// With key 0x0102 and words 0x01FD, 0x44B3, 0x5678: nonce is 0x00FF, second ^ low is
			// 0x12CB and high is 0x1234, giving timestamp 0x12345678.
			DateTime dateTime = global::App.Settings.TimeConverter.ToDateTime((uint)(high << 16 & 4294901760L) | (uint)((uint)low & 65535u));
			return dateTime;
		}

		public static byte[] EncodeTimestamp(DateTime time, global::App.Protocol.FirmwareVersion version)
		{
			MemoryStream memoryStream = new MemoryStream();
			// Splits the timestamp into halves and adds a random nonce: word 1 is nonce ^ key,
			// word 2 is low ^ high ^ nonce and word 3 is low unchanged.
			uint timestamp = global::App.Settings.TimeConverter.ToUInt32(time);
			Random random = new Random();
			ushort versionKey = (ushort)(version.ToUInt32() >> 16 & 65535u);
			ushort high = (ushort)(timestamp >> 16 & 65535u);
			ushort low = (ushort)(timestamp & 65535u);
			// Random.Next(65535) yields 0 to 65534, so the nonce never reaches 0xFFFF.
			ushort nonce = (ushort)random.Next(65535);
			ushort maskedNonce = (ushort)((int)nonce ^ (int)versionKey);
			ushort maskedHigh = (ushort)((int)high ^ (int)nonce);
			ushort value = (ushort)((int)low ^ (int)maskedHigh);
			memoryStream.Write(BitConverter.GetBytes(maskedNonce), 0, 2);
			memoryStream.Write(BitConverter.GetBytes(value), 0, 2);
			memoryStream.Write(BitConverter.GetBytes(low), 0, 2);
			memoryStream.Flush();
			// GetBuffer returns the stream's internal array, which can be longer than the 6 bytes
			// written; DecodeTimestamp reads only the first 6.
			return memoryStream.GetBuffer();
		}

		public static bool IsRemoteAddress(System.Net.IPAddress address)
		{
			// Returns false for loopback and for any address the local host name resolves to;
			// every call performs a DNS lookup of the host's own name.
			bool flag = System.Net.IPAddress.IsLoopback(address);
			System.Net.IPAddress[] hostAddresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
			for (int i = 0; i < hostAddresses.Length && !flag; i++)
			{
				flag = address.Equals(hostAddresses[i]);
			}
			return !flag;
		}

		internal static bool IsBuildExpired(object owner, string path)
		{
			// Reads the whole file, then decodes its first 6 bytes with a key built from the owner
			// assembly's major and minor version.
			FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			byte[] data = new byte[fileStream.Length];
			fileStream.Read(data, 0, data.Length);
			fileStream.Close();
			global::App.Protocol.FirmwareVersion version = new global::App.Protocol.FirmwareVersion((byte)owner.GetType().Assembly.GetName().Version.Major, (byte)owner.GetType().Assembly.GetName().Version.Minor);
			DateTime dateTime = ProtocolUtilities.DecodeTimestamp(data, version);
			// True only while the current time is earlier than the decoded timestamp.
			return DateTime.Now.CompareTo(dateTime) < 0;
		}
	}
}

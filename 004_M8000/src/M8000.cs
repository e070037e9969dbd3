/*
 * Talks to a recorder device through TMEXLIB calls on the port handle in SHandle and converts
 * between calendar dates and second counts measured from 1970-01-01. Most operations follow one
 * path: clear ROM, read the device ROM into a hex Serial string, check the family byte, send a
 * command byte, then read bits until the byte 85 appears before reading or writing data. Results
 * go into public fields such as Letrero, CantRegistros, Modelo, Battery, Msg2 and TSNDateTime, and
 * the methods return a boxed 1 on success or 0 otherwise. M8000_DescargaRegistros chooses its
 * record size from Modelo, which only M8000_DateTime sets. Timebuf is shared between the clock
 * read, the clock write and ConvertTimeToSeconds.
 */
using System;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.InteropServices;
namespace M8000
{
	[ProgId("M6000_NET.M6000")]
	public class M8000
	{


		/// <summary>
		/// Holds the result of the most recent TMEXLIB call; after TMFirst and TMRom, a value of 1
		/// is treated as success, and every later call overwrites it.
		/// </summary>
		public short Flag1;
		public short Flag2;
		public short Resault;
		public int NumPuerto;
		public short TipoPuerto;
		public object Msg2;
		public object DateTimeSeg;
		public object Battery;
		public object Modelo;
		public object Letrero;
		public object Serial;
		public object USB_Serial;
		public object SerialiPC;
		public object DateTimeStr;
		public object Msg1;
		public object Msg3;
		public string Msg4;
		public string Hora;
		public string Mes;
		public string Ano;
		public string Dia;
		public string Minuto;
		public string Seg;
		/// <summary>
		/// Filled from two received bytes as low + high * 256, so bytes 0x34 then 0x12 give 4660.
		/// </summary>
		public object CantRegistros;
		public int AddRegistros;
		/// <summary>
		/// The presence and ROM read only run when this is positive; M8000_LiberarPuerto sets it to
		/// -1.
		/// </summary>
		public short SHandle;
		/// <summary>
		/// Hex text of one downloaded record, with Registro[0] as the rightmost two characters.
		/// </summary>
		public string TSNDateTime;
		public string CRC1;

		private byte[] ztbuf;
		/// <summary>
		/// Passed by reference to TMFirst and TMRom, so the search state lives in this buffer
		/// between those two calls.
		/// </summary>
		private byte[] StateBuf;
		/// <summary>
		/// ConvertTimeToSeconds fills indices 4..1 (most significant byte at 4) and sets 0 to zero;
		/// M8000_DateTime writes received bytes into 3..0.
		/// </summary>
		public byte[] Timebuf;
		public byte[] Datos;
		public byte[] Registro;
		public byte[] Add;

		/// <summary>
		/// TMRom fills the first eight entries; entry 0 is the family value that every operation
		/// checks against 4 and 36.
		/// </summary>
		private short[] ROM;
		/// <summary>
		/// Only element 0 is used, as an eight-bit window that the sync loops shift received bits
		/// into.
		/// </summary>
		private short[] RomI;
		private byte[] Typebuf;

		private byte[] RetStr;
		private DateTime DateTimeLargo;

		private int mlngDebugID;
		public DateTime gdatServerStarted;
		private int mlngLastDebugID;

		public M8000()
		{
			ztbuf = new byte[201];
			StateBuf = new byte[15361];
			Timebuf = new byte[5];
			Datos = new byte[20001];
			Registro = new byte[24];
			Add = new byte[2];

			ROM = new short[9];
			RomI = new short[16];
			Typebuf = new byte[201];
			RetStr = new byte[201];

		}



		public void Main()
		{
			// Records the start time in gdatServerStarted; nothing else in the class reads it.
			gdatServerStarted = DateAndTime.Now;
			Debug.Print("Executing Sub Main");
		}

		public int GetDebugID()
		{

			// Pre-increments the shared counter, so the first call returns 1; checked arithmetic
			// throws instead of wrapping past int.MaxValue.
			return checked(++mlngLastDebugID);
		}

		private void Class_Initialize_Renamed()
		{
			mlngDebugID = GetDebugID();
		}



		/// <summary>
		/// Closes and ends the session on SHandle, then resets the port fields so later calls skip
		/// the ROM read until SHandle is positive again; it always returns 1.
		/// </summary>
		public object M8000_LiberarPuerto()
		{
			// Libera the puerto
			TMEXLIB.TMClose(SHandle);
			TMEXLIB.TMEndSession(SHandle);
			Flag1 = 0;
			SHandle = -1;
			TipoPuerto = 0;
			NumPuerto = 0;
			object M8000_LiberarPuertoRet = 1;
			Letrero = "Se libero el puerto";

			return M8000_LiberarPuertoRet;
		}

		/// <summary>
		/// Reads the ROM of the first device found and stores it as a hex string in Serial,
		/// returning 1 only when that string is non-empty.
		/// </summary>
		public object M8000_LeerBoton()
		{
			short i;
			object M8000_LeerBotonRet;
			string f1;

			f1 = "";
			M8000_LeerBotonRet = 0;
			// Clearing ROM first means a failed read leaves family 0, which matches none of the
			// family checks below.
			for (i = 0; i <= 7; i++)
				ROM[i] = 0;

			//si el handle de puerto es mayor que 0
			if (SHandle > 0)
			{
				//revisa si inicia el sensor
				Flag1 = (short)TMEXLIB.TMFirst(SHandle, ref StateBuf[0]);
				//si tuvo exito lo lee su rom
				if (Flag1 == 1)
				{
					Flag1 = (short)TMEXLIB.TMRom(SHandle, ref StateBuf[0], ref ROM[0]);
					if (Flag1 == 1)
					{
						for (i = 0; i <= 7; i++)
						{
							// Each byte is prepended, so ROM[7] ends up leftmost: ROM[0]=0x04 and
							// ROM[1]=0x1A give a string ending in "1A04", 16 characters in all.
							f1 = Conversion.Hex(ROM[i]) + f1;
							if (ROM[i] <= 15)
								f1 = "0" + f1;
						}
					}
				}
			}
			// Family 4 or 36 gives the recorder label and family 12 the memory label; any other
			// value leaves Letrero unchanged.
			if (ROM[0] == 4)
				Letrero = "Serial M6000";
			else if (ROM[0] == 36)
				Letrero = "Serial M6000";
			else if (ROM[0] == 12)
				Letrero = "Serial Memoria";

			// These five bytes are sent whether or not the ROM read succeeded, and only their last
			// result remains in Flag1.
			Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
			Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
			Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
			Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 16);
			Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
			Serial = f1;

			// Serial is empty exactly when SHandle was not positive or TMFirst or TMRom did not
			// return 1.
			if (Strings.Len(Serial) == 0)
			{
				M8000_LeerBotonRet = 0;
			}
			else
			{
				M8000_LeerBotonRet = 1;
			}

			return M8000_LeerBotonRet;
		}


		/// <summary>
		/// Reads the stored record count after the command byte 251 and puts it in CantRegistros.
		/// </summary>
		public object M8000_SoloCantidadRegistros()
		{
			short tb;
			short i;
			object i_Paso;
			object M8000_SoloCantidadRegistrosRet;
			string f1;

			Letrero = "";
			f1 = "";
			M8000_SoloCantidadRegistrosRet = 0;

			CantRegistros = 0;
			//limpiar arreglos
			for (i = 0; i <= 7; i++)
				ROM[i] = 0;

			if (SHandle > 0)
			{
				Flag1 = (short)TMEXLIB.TMFirst(SHandle, ref StateBuf[0]);
				if (Flag1 == 1)
				{
					Flag1 = (short)TMEXLIB.TMRom(SHandle, ref StateBuf[0], ref ROM[0]);
					if (Flag1 == 1)
					{
						for (i = 0; i <= 7; i++)
						{
							f1 = Conversion.Hex(ROM[i]) + f1;
							if (ROM[i] <= 15)
								f1 = "0" + f1;
						}
					}
				}
			}

			Serial = f1;

			// Hex gives "4" for 4 and "24" for 36, so any other family, including 0 after a failed
			// read, is rejected.
			if (Conversion.Hex(ROM[0]) != "4" & Conversion.Hex(ROM[0]) != "24")
			{
				Letrero = "It is not a Recorder";
			}
			else
			{
				RomI[0] = 0;
				tb = 0;

				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 251);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 16);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				// RomI[0] is 0 here, so this shift leaves it at 0.
				RomI[0] = checked((short)Math.Round(Conversion.Int(RomI[0] / 2.0)));
				// Each pass shifts the window right and sets bit 7 from a received bit, so the
				// newest bit enters at the top; after 32 attempts without the byte 85 it stops
				// with "Error #" and returns 0.
				while (RomI[0] != 85)
				{
					tb = checked((short)(tb + 1));
					if (tb > 32)
					{
						Letrero = "Error #";
						return M8000_SoloCantidadRegistrosRet;

					}
					RomI[0] = checked((short)Math.Round(Conversion.Int(RomI[0] / 2.0)));
					if (TMEXLIB.TMTouchBit(SHandle, 1) == 1)
						RomI[0] = (short)(RomI[0] | 128);
				}

				// The reply is two bytes, low first, combined as low OR high * 256.
				i_Paso = (short)TMEXLIB.TMTouchByte(SHandle, 255);
				i_Paso = Operators.OrObject(i_Paso, checked((short)(TMEXLIB.TMTouchByte(SHandle, 255) * 256)));

				Letrero = "Recordings Quantity";
				CantRegistros = i_Paso;
				M8000_SoloCantidadRegistrosRet = 1;
			}

			return M8000_SoloCantidadRegistrosRet;

		}

		/// <summary>
		/// Follows the same steps as M8000_SoloCantidadRegistros, but sends the command byte 249
		/// first.
		/// </summary>
		public object M8000_CantidadRegistros()
		{
			short tb;
			short i;
			object i_Paso;
			object M8000_CantidadRegistrosRet;
			string f1;

			Letrero = "";
			f1 = "";
			M8000_CantidadRegistrosRet = 0;

			CantRegistros = 0;
			//limpiar arreglos
			for (i = 0; i <= 7; i++)
				ROM[i] = 0;

			if (SHandle > 0)
			{
				Flag1 = (short)TMEXLIB.TMFirst(SHandle, ref StateBuf[0]);
				if (Flag1 == 1)
				{
					Flag1 = (short)TMEXLIB.TMRom(SHandle, ref StateBuf[0], ref ROM[0]);
					if (Flag1 == 1)
					{
						for (i = 0; i <= 7; i++)
						{
							f1 = Conversion.Hex(ROM[i]) + f1;
							if (ROM[i] <= 15)
								f1 = "0" + f1;
						}
					}
				}
			}

			Serial = f1;

			if (Conversion.Hex(ROM[0]) != "4" & Conversion.Hex(ROM[0]) != "24")
			{
				Letrero = "It is not a Recorder";
			}
			else
			{
				RomI[0] = 0;
				tb = 0;

				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 249);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 16);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				RomI[0] = checked((short)Math.Round(Conversion.Int(RomI[0] / 2.0)));
				while (RomI[0] != 85)
				{
					tb = checked((short)(tb + 1));
					if (tb > 32)
					{
						Letrero = "Error #";
						return M8000_CantidadRegistrosRet;
					}
					RomI[0] = checked((short)Math.Round(Conversion.Int(RomI[0] / 2.0)));
					if (TMEXLIB.TMTouchBit(SHandle, 1) == 1)
						RomI[0] = (short)(RomI[0] | 128);
				}

				i_Paso = (short)TMEXLIB.TMTouchByte(SHandle, 255);
				i_Paso = Operators.OrObject(i_Paso, checked((short)(TMEXLIB.TMTouchByte(SHandle, 255) * 256)));

				Letrero = "Recordings Quantity";
				CantRegistros = i_Paso;
				M8000_CantidadRegistrosRet = 1;
			}

			return M8000_CantidadRegistrosRet;
		}

		/// <summary>
		/// Sends the command byte 244 and waits for the sync byte; on success it sets CantRegistros
		/// to 0 and returns 1.
		/// </summary>
		public object M8000_BorrarRegistros()
		{
			short tb;
			short i;
			object M8000_BorrarRegistrosRet;
			string f1;

			Letrero = "";
			f1 = "";
			M8000_BorrarRegistrosRet = 0;

			//limpiar arreglos
			for (i = 0; i <= 7; i++)
				ROM[i] = 0;

			if (SHandle > 0)
			{
				Flag1 = (short)TMEXLIB.TMFirst(SHandle, ref StateBuf[0]);
				if (Flag1 == 1)
				{
					Flag1 = (short)TMEXLIB.TMRom(SHandle, ref StateBuf[0], ref ROM[0]);
					if (Flag1 == 1)
					{
						for (i = 0; i <= 7; i++)
						{
							f1 = Conversion.Hex(ROM[i]) + f1;
							if (ROM[i] <= 15)
								f1 = "0" + f1;
						}
					}
				}
			}

			Serial = f1;

			if (Conversion.Hex(ROM[0]) != "4" & Conversion.Hex(ROM[0]) != "24")
			{
				Letrero = "It is not a Recorder";
			}
			else
			{
				RomI[0] = 0;
				tb = 0;

				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 244);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				// The bit is read before the counter is checked, and reaching 64 attempts without
				// 85 returns 0 with "Error #".
				while (RomI[0] != 85)
				{
					RomI[0] = checked((short)Math.Round(Conversion.Int(RomI[0] / 2.0)));
					if (TMEXLIB.TMTouchBit(SHandle, 1) == 1)
						RomI[0] = (short)(RomI[0] | 128);
					tb = checked((short)(tb + 1));
					if (tb == 64)
					{
						Letrero = "Error #";
						return M8000_BorrarRegistrosRet;
					}
				}

				CantRegistros = 0;
				Letrero = "There is not recordings stored";
				M8000_BorrarRegistrosRet = 1;
			}

			return M8000_BorrarRegistrosRet;
		}

		/// <summary>
		/// Reads the device clock, record pointer, record count, status byte and model byte after
		/// the command byte 242, and sets Modelo, Battery and Msg2.
		/// </summary>
		public object M8000_DateTime()
		{
			int i;
			object tb;
			short j;
			object M8000_DateTimeRet;
			string f1;
			object i_Paso;

			Letrero = "";
			f1 = "";
			M8000_DateTimeRet = 0;

			//limpiar arreglos
			for (i = 0; i <= 7; i++)
				ROM[i] = 0;

			if (SHandle > 0)
			{
				Flag1 = (short)TMEXLIB.TMFirst(SHandle, ref StateBuf[0]);
				if (Flag1 == 1)
				{
					Flag1 = (short)TMEXLIB.TMRom(SHandle, ref StateBuf[0], ref ROM[0]);
					if (Flag1 == 1)
					{
						for (i = 0; i <= 7; i++)
						{
							f1 = Conversion.Hex(ROM[i]) + f1;
							if (ROM[i] <= 15)
								f1 = "0" + f1;
						}
					}
				}
			}
			Serial = f1;

			if (Conversion.Hex(ROM[0]) != "4" & Conversion.Hex(ROM[0]) != "24")
			{
				Letrero = "Connect your M6000";
			}
			else
			{
				RomI[0] = 0;
				tb = 0;

				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 242);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 0);
				while (RomI[0] != 85)
				{
					RomI[0] = checked((short)Math.Round(Conversion.Int(RomI[0] / 2.0)));
					if (TMEXLIB.TMTouchBit(SHandle, 1) == 1)
						RomI[0] = (short)(RomI[0] | 128);
					tb = ObjectType.AddObj(tb, 1);
					if (ObjectType.ObjTst(tb, 200, false) > 0)
					{
						Letrero = "Error # 1";
						return M8000_DateTimeRet;
					}
				}

				// The first byte received is stored in Timebuf[3] and the fourth in Timebuf[0].
				for (i = 3; i >= 0; i += -1)
				{
					Timebuf[i] = (byte)TMEXLIB.TMTouchByte(SHandle, 255);
				}

				// Two bytes, low first, make the pointer: 0x10 then 0x02 give 0x0210 = 528.
				AddRegistros = (short)TMEXLIB.TMTouchByte(SHandle, 255);
				i = TMEXLIB.TMTouchByte(SHandle, 255);
				AddRegistros |= checked(i * 256);

				CantRegistros = TMEXLIB.TMTouchByte(SHandle, 255);
				i = TMEXLIB.TMTouchByte(SHandle, 255);
				CantRegistros = ObjectType.AddObj(CantRegistros, checked(i * 256));
				// Status byte, compared below against fixed values to pick the cursor branch or
				// the battery text.
				i_Paso = TMEXLIB.TMTouchByte(SHandle, 255);
				// Modelo
				j = (short)TMEXLIB.TMTouchByte(SHandle, 255);
				// Only the low four bits select the model name; values 8 to 15 fall to the default
				// "M 6000".
				j &= 0xf;
				switch (j & 0xf)
				{

					case 7:
						Modelo = "T8000"; break;
					case 6:
						Modelo = "M8000"; break;
					case 5:
						Modelo = "M 6000 ST-TP"; break;
					case 4:
						Modelo = "M 6000 R-TP"; break;
					case 3:
						Modelo = "M 6000 ST"; break;
					case 2:
						Modelo = "M 6000 T"; break;
					case 1:
						Modelo = "M 6000 R"; break;
					default:
						Modelo = "M 6000"; break;

				}

				// B detected
				if (Conversion.Val(Conversion.Hex(ROM[0])) == 24 & ObjectType.ObjTst(Modelo, "T8000", false) != 0 & ObjectType.ObjTst(Modelo, "M8000", false) != 0)
				{
					// The suffix is added only when the family hex reads "24" and the model is
					// neither T8000 nor M8000.
					Modelo = ObjectType.StrCatObj(Modelo, "B");
				}

				// Cursor?
				if (ObjectType.ObjTst(i_Paso, 85, false) == 0 | ObjectType.ObjTst(i_Paso, 213, false) == 0)
				{
					// Starting from 255 rather than 0 keeps the window from matching a sync value
					// before any bit is read; the loop accepts 85, 171 or 170 within 512 bits and
					// then reads eight bytes into ROM.
					RomI[0] = 255;
					tb = 0;
					while (RomI[0] != 85 & RomI[0] != 171 & RomI[0] != 170)
					{
						RomI[0] = checked((short)Math.Round(Conversion.Int(RomI[0] / 2.0)));
						if (TMEXLIB.TMTouchBit(SHandle, 1) == 1)
							RomI[0] = (short)(RomI[0] | 128);
						tb = ObjectType.AddObj(tb, 1);
						if (ObjectType.ObjTst(tb, 512, false) > 0)
						{
							Letrero = "Error # 2";
							return M8000_DateTimeRet;
						}
					}

					for (i = 0; i <= 7; i++)
					{
						ROM[i] = (short)TMEXLIB.TMTouchByte(SHandle, 255);
					}

					for (i = 0; i <= 7; i++)
					{
						f1 = Conversion.Hex(ROM[i]) + f1;
						if (ROM[i] <= 15)
							f1 = "0" + f1;
					}

				}
				else if (ObjectType.ObjTst(Conversion.Hex(i_Paso), "D0", false) == 0 | ObjectType.ObjTst(Conversion.Hex(i_Paso), "D5", false) == 0)
				{
					// Chosen when the hex text of the status byte is "D0" or "D5"; this branch and
					// the one below are skipped when the cursor branch runs, so Battery keeps its
					// previous value.
					Battery = "Change Battery";
				}
				else
				{
					Battery = "Normal";
				}

				for (i = 3; i >= 0; i += -1)
				{
					if (Strings.Len(Conversion.Hex(Timebuf[i])) == 1)
					{
						// Appends two hex digits per byte from Timebuf[3] down to Timebuf[0],
						// padding single digits with a leading zero.
						Msg2 = Operators.ConcatenateObject(Operators.ConcatenateObject(Msg2, "0"), Conversion.Hex(Timebuf[i]));
					}
					else
					{
						Msg2 = Operators.ConcatenateObject(Msg2, Conversion.Hex(Timebuf[i]));
					}
				}

				Letrero = "Date and Time";
				M8000_DateTimeRet = 1;
			}

			return M8000_DateTimeRet;
		}

		/// <summary>
		/// Writes the current local time to the device: the command byte 243, then the four bytes
		/// of the seconds count, then a wait for the sync byte.
		/// </summary>
		public object M8000_ProgramaFechaHora()
		{
			object i;
			short tb;
			object M8000_ProgramaFechaHoraRet;
			string f1 = string.Empty;
			object i_Paso;

			Letrero = "";
			M8000_ProgramaFechaHoraRet = 0;

			//limpiar arreglos
			for (i = 0; ObjectType.ObjTst(i, 7, false) <= 0; i = ObjectType.AddObj(i, 1))
			{
				ROM[Conversions.ToInteger(i)] = 0;
			}

			// hora actual
			ConvertTimeToSeconds(DateAndTime.Now);

			// Timebuf already holds the current time here, because ConvertTimeToSeconds ran before
			// the device check.
			if (SHandle > 0)
			{
				Flag1 = (short)TMEXLIB.TMFirst(SHandle, ref StateBuf[0]);
				if (Flag1 == 1)
				{
					Flag1 = (short)TMEXLIB.TMRom(SHandle, ref StateBuf[0], ref ROM[0]);
					if (Flag1 == 1)
					{
						for (i = 0; ObjectType.ObjTst(i, 7, false) <= 0; i = ObjectType.AddObj(i, 1))
						{
							f1 = Conversion.Hex(ROM[Conversions.ToInteger(i)]) + f1;
							if (ROM[Conversions.ToInteger(i)] <= 15)
								f1 = "0" + f1;
						}
					}
				}
			}

			Serial = f1;

			if (Conversion.Hex(ROM[0]) != "4" & Conversion.Hex(ROM[0]) != "24")
			{
				Letrero = "It is not a Recorder";
			}
			else
			{
				RomI[0] = 0;
				tb = 0;
				Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, 243);
				// Sends Timebuf[4] down to Timebuf[1], most significant byte first; Timebuf[0] is
				// not sent.
				for (i_Paso = 4; ObjectType.ObjTst(i_Paso, 1, false) >= 0; i_Paso = ObjectType.AddObj(i_Paso, -1))
				{
					Flag1 = (short)TMEXLIB.TMTouchByte(SHandle, Timebuf[Conversions.ToInteger(i_Paso)]);
				}
				// The counter is checked after each bit, so more than 512 bits without the byte 85
				// ends with "Error # 1".
				while (RomI[0] != 85)
				{
					RomI[0] = checked((short)Math.Round(Conversion.Int(RomI[0] / 2.0)));
					if (TMEXLIB.TMTouchBit(SHandle, 1) == 1)
						RomI[0] = (short)(RomI[0] | 128);
					tb = checked((short)(tb + 1));
					if (tb > 512)
					{
						Letrero = "Error # 1";
						return M8000_ProgramaFechaHoraRet;
					}
				}

				Letrero = "Date and Time Programmed\"";
				M8000_ProgramaFechaHoraRet = 1;
			}

			return M8000_ProgramaFechaHoraRet;
		}

		/// <summary>
		/// Reads one record with no ROM check or command byte, so SHandle and Modelo must already
		/// be set, usually by M8000_DateTime.
		/// </summary>
		public object M8000_DescargaRegistros()
		{
			object i;
			short tb;
			object M8000_DescargaRegistrosRet = 0;

			TSNDateTime = "";
			RomI[0] = 0;
			tb = 0;

			// Filling Registro with 255 makes any byte that is not read show as "FF" in
			// TSNDateTime.
			for (i = 0; ObjectType.ObjTst(i, 23, false) <= 0; i = ObjectType.AddObj(i, 1))
			{
				Registro[Conversions.ToInteger(i)] = 255;
			}
			// Waits up to 2048 bits for the sync byte before the record stream begins.
			while (RomI[0] != 85)
			{
				RomI[0] = checked((short)Math.Round(Conversion.Int(RomI[0] / 2.0)));
				if (TMEXLIB.TMTouchBit(SHandle, 1) == 1)
					RomI[0] = (short)(RomI[0] | 128);
				tb = checked((short)(tb + 1));
				if (tb > 2048)
				{
					Letrero = "Error # 1";
					return M8000_DescargaRegistrosRet;
				}
			}
			CRC1 = Conversions.ToString(0);
			// M8000 and T8000 records are 24 bytes long; every other model reads 12 bytes.
			if (ObjectType.ObjTst(Modelo, "M8000", false) == 0 | ObjectType.ObjTst(Modelo, "T8000", false) == 0)
			{
				TMEXLIB.TMBlockStream(SHandle, ref Registro[0], 24);
				for (i = 0; ObjectType.ObjTst(i, 23, false) <= 0; i = ObjectType.AddObj(i, 1))
				{
					if (Registro[Conversions.ToInteger(i)] < 16)
					{
						// Prepending puts the byte read last leftmost, so 0x0A then 0xB2 give
						// "B20A".
						TSNDateTime = "0" + Conversion.Hex(Registro[Conversions.ToInteger(i)]) + TSNDateTime;
					}
					else
					{
						TSNDateTime = Conversion.Hex(Registro[Conversions.ToInteger(i)]) + TSNDateTime;
					}
				}

			}
			else
			{
				TMEXLIB.TMBlockStream(SHandle, ref Registro[0], 12);
				for (i = 0; ObjectType.ObjTst(i, 11, false) <= 0; i = ObjectType.AddObj(i, 1))
				{
					if (Registro[Conversions.ToInteger(i)] < 16)
					{
						TSNDateTime = "0" + Conversion.Hex(Registro[Conversions.ToInteger(i)]) + TSNDateTime;
					}
					else
					{
						TSNDateTime = Conversion.Hex(Registro[Conversions.ToInteger(i)]) + TSNDateTime;
					}
				}
			}
			Letrero = "Recording Downloaded";
			M8000_DescargaRegistrosRet = 1;

			return M8000_DescargaRegistrosRet;
		}

		/// <summary>
		/// Runs TMCRC over the eight bytes encoded in a 16-character hex string, passing the
		/// running value back in each time.
		/// </summary>
		public int M8000_CRC(string TSN)
		{
			int M8000_CRCRet = default;
			int i;
			int CRC;

			CRC = 0;

			// Positions 15, 13 down to 1 take the pairs from right to left; for a Serial string
			// this feeds ROM[0] first, because that byte was placed rightmost.
			for (i = 15; i >= 1; i += -2)
			{
				int mode = 1;
				string parHex = Strings.Mid(TSN, i, 2);
				byte valor = Conversions.ToByte(StrToHex(ref parHex));

				CRC = TMEXLIB.TMCRC((short)mode, ref valor, (short)CRC, 0);
			}

			M8000_CRCRet = CRC;

			return M8000_CRCRet;
		}

		/// <summary>
		/// Parses a hex string from its last character, weighting each digit by a power of 16;
		/// because the parameter is by reference, the caller's string is left empty.
		/// </summary>
		public object StrToHex(ref string Str_Renamed)
		{
			object StrToHexRet;
			object i;
			short I_Paso;
			object Suma;
			Suma = 0;

			I_Paso = checked((short)Strings.Len(Str_Renamed));
			if (I_Paso == 0)
			{
				return Suma;
			}

			// For "1A": A contributes 10 * 1, the string shrinks to "1", then 1 contributes 1 *
			// 16, giving 26; an empty string returns 0 straight away.
			for (i = 0; ObjectType.ObjTst(i, checked(I_Paso - 1), false) <= 0; i = ObjectType.AddObj(i, 1))
			{
				Suma = ObjectType.AddObj(Suma, ObjectType.MulObj(Conversion.Val("&H" + Strings.Right(Str_Renamed, 1)), ObjectType.PowObj(16, i)));
				Str_Renamed = Strings.Left(Str_Renamed, checked(Strings.Len(Str_Renamed) - 1));
			}

			StrToHexRet = Suma;
			return StrToHexRet;
		}

		/// <summary>
		/// Turns a seconds count into a YYMMDDhhmmss string and also sets Ano, Mes, Dia, Hora,
		/// Minuto and Seg.
		/// </summary>
		public object ConvertStrSecToDateTime(ref decimal StrSec)
		{
			object ConvertStrSecToDateTimeRet;
			short[] nDays = new short[] { (short)0, (short)0, (short)31, (short)59, (short)90, (short)120, (short)151, (short)181, (short)212, (short)243, (short)273, (short)304, (short)334, (short)365 };
			short Y, j, DAY, Target, MON, HOUR, MINUTE, SEC;
			int TotalSeconds = Convert.ToInt32(StrSec);

			// protection
			if (TotalSeconds > 1608336000)
			{
				// Any count above this limit is treated as 0, which gives 1970-01-01 00:00:00.
				TotalSeconds = 0;
			}

			// Repeated division splits off seconds, minutes and hours; temp ends as whole days
			// since day zero.
			int temp = checked((int)Math.Round(Conversion.Fix(TotalSeconds / 60.0)));

			SEC = checked((short)(TotalSeconds - (60 * temp)));
			TotalSeconds = checked((int)Math.Round(Conversion.Fix(temp / 60.0)));
			MINUTE = checked((short)(temp - (60 * TotalSeconds)));
			temp = checked((int)Math.Round(Conversion.Fix(TotalSeconds / 24.0)));
			HOUR = checked((short)(TotalSeconds - (24 * temp)));
			// Quadrupling and dividing by 1461 counts 365.25-day years: day 0 gives 2924 / 1461 =
			// 2, so Y counts from two years before 1970, and day 0 becomes day-of-year Int(731 -
			// 730.5) = 0.
			TotalSeconds = checked(4 * (temp + 731));
			Y = checked((short)Math.Round(Conversion.Fix(TotalSeconds / 1461.0)));
			TotalSeconds = checked((int)Math.Round(Conversion.Int((TotalSeconds / 4.0) - (365.25 * Y))));
			MON = 13;
			// Steps down from December until the cumulative day table, plus 1 after February when
			// Y is divisible by 4, is not above the day-of-year; 951868800 seconds gives day
			// 11017, Y = 32, day-of-year 60, so March 1.
			do
			{
				MON = checked((short)(MON - 1));
				if ((MON > 2) & ((Y & 3) == 0))
				{
					Target = 1;
				}
				else
				{
					Target = 0;
				}
				j = checked((short)(nDays[MON] + Target));
			} while (!(TotalSeconds >= j));
			DAY = checked((short)(checked((short)(TotalSeconds - j)) + 1));
			if (DAY == 0)
			{
				DAY = 1;
			}
			// Moves Y to a two-digit year: 2 becomes 70 and 32 becomes 00.
			if (Y < 32)
			{
				Y = checked((short)(Y + 68));
			}
			else
			{
				Y = checked((short)(Y - 32));
			}
			ConvertStrSecToDateTimeRet = Strings.Format(Y, "00") + Strings.Format(MON, "00") + Strings.Format(DAY, "00") + Strings.Format(HOUR, "00") + Strings.Format(MINUTE, "00") + Strings.Format(SEC, "00");

			// Always prefixed with "20", whatever the two-digit year is.
			Ano = "20" + Strings.Format(Y, "00");
			Mes = Strings.Format(MON, "00");
			Dia = Strings.Format(DAY, "00");
			Hora = Strings.Format(HOUR, "00");
			Minuto = Strings.Format(MINUTE, "00");
			Seg = Strings.Format(SEC, "00");
			return ConvertStrSecToDateTimeRet;
		}

		/// <summary>
		/// Converts a date to seconds since 1970-01-01 and stores the four low-to-high bytes of
		/// that count in Timebuf; years before 1970 show a message box and return 0.
		/// </summary>
		int ConvertTimeToSeconds(object DT)
		{
			int ConvertTimeToSecondsRet = default;
			int YR, i;
			short[] nDays = new short[] { (short)0, (short)0, (short)31, (short)59, (short)90, (short)120, (short)151, (short)181, (short)212, (short)243, (short)273, (short)304, (short)334, (short)365 };
			byte LEAPYR;
			int DA, HR, MN, SC;
			int paristr;

			DateTimeStr = DT;


			YR = (int)DateAndTime.Year(Conversions.ToDate(DT));
			i = DateAndTime.Month(Conversions.ToDate(DT));
			DA = DateAndTime.Day(Conversions.ToDate(DT));
			HR = DateAndTime.Hour(Conversions.ToDate(DT));
			MN = DateAndTime.Minute(Conversions.ToDate(DT));
			SC = DateAndTime.Second(Conversions.ToDate(DT));

			if (YR < 1970)
			{
				Interaction.MsgBox("Error: Century too small. Try again.");
				return ConvertTimeToSecondsRet;
			}

			if ((YR % 4 == 0 & !(YR % 100 == 0)) | YR % 400 == 0)
			{
				LEAPYR = 1;
			}
			else
			{
				LEAPYR = 0;
			}
			if ((LEAPYR == 1) & (i > 2))
			{
				paristr = 1;
			}
			else
			{
				paristr = 0;
			}
			// (YR - 1969) / 4 counts the leap days of earlier years; 2000-03-01 gives 10950 + 7 +
			// 59 + 1 + 1 - 1 = 11017 days.
			int dias = checked(365 * (YR - 1970) + ((YR - 1969) / 4) + nDays[i] + DA + paristr - 1);
			int Temp = checked(dias * 24 * 3600 + HR * 3600 + MN * 60 + SC);
			ConvertTimeToSecondsRet = Temp;

			// For 11017 days (951868800 seconds), Timebuf[4..1] become 0x38, 0xBC, 0x5D, 0x80.
			Timebuf[4] = checked((byte)((long)Math.Round(Conversion.Int(Temp / (double)16777216L)) & 255));
			Timebuf[3] = checked((byte)((long)Math.Round(Conversion.Int(Temp / (double)65536)) & 255));
			Timebuf[2] = checked((byte)((long)Math.Round(Conversion.Int(Temp / (double)256)) & 255));
			Timebuf[1] = checked((byte)((long)Math.Round(Conversion.Int(Temp / (double)1)) & 255));
			Timebuf[0] = 0;

			return ConvertTimeToSecondsRet;
		}

		/// <summary>
		/// Same calculation as ConvertStrSecToDateTime, but it sets a four-digit Ano and writes a
		/// text form into DateTimeStr.
		/// </summary>
		private object SegToDateTime(object Seg)
		{
			object SegToDateTimeRet = default;
			short YR;
			short[] nDays = new short[] { (short)0, (short)0, (short)31, (short)59, (short)90, (short)120, (short)151, (short)181, (short)212, (short)243, (short)273, (short)304, (short)334, (short)365 };
			short j, DAY, Target, MON, HOUR, MINUTE, SEC;
			int TotalSeconds = Conversions.ToInteger(Seg);

			DateTimeSeg = Seg;

			// protection
			if (TotalSeconds > 1608336000)
			{
				TotalSeconds = 0;
			}

			int temp = checked((int) Math.Round(Conversion.Fix(TotalSeconds/60.0)));

			SEC = checked((short)(TotalSeconds - (60 * temp)));
			TotalSeconds = checked((int) Math.Round(Conversion.Fix(temp/60.0)));
			MINUTE = checked((short)(temp - (60 * TotalSeconds)));
			temp = checked((int) Math.Round(Conversion.Fix((double) (TotalSeconds/24))));
			HOUR = checked((short)(TotalSeconds - (24 * temp)));
			TotalSeconds = checked(4 * (temp + 731));
			YR = checked((short) Math.Round(Conversion.Fix((double) (TotalSeconds/1461))));
			TotalSeconds = checked((int) Math.Round(Conversion.Int((TotalSeconds/4.0) - (365.25 * YR))));
			MON = 13;
			do
			{
				MON = checked((short)(MON - 1));
				if ((MON > 2) & ((YR & 3) == 0))
				{
					Target = 1;
				}
				else
				{
					Target = 0;
				}
				j = checked((short)(nDays[MON] + Target));
			} while (!(TotalSeconds >= j));
			DAY = checked((short)(checked((short)(TotalSeconds - j)) + 1));

			if (DAY == 0)
			{
				DAY = 1;
			}
			if (YR < 32)
			{
				YR = checked((short)(YR + 68));
			}
			else
			{
				YR = checked((short)(YR - 32));
			}
			// Two-digit years above 69 get the century 19, all others 20.
			if (YR > 69)
			{
				j = 19;
			}
			else
			{
				j = 20;
			}
			Ano = Strings.Format(j, "00") + Strings.Format(YR, "00");
			Mes = Strings.Format(MON, "00");
			Dia = Strings.Format(DAY, "00");
			Hora = Strings.Format(HOUR, "00");
			MINUTE = Conversions.ToShort(Strings.Format(MINUTE, "00"));
			SEC = Conversions.ToShort(Strings.Format(SEC, "00"));
			// The result has the form "MM/DD/YYYY    hh:mm:ss"; a count of 0 gives "01/01/1970
			// 00:00:00".
			DateTimeStr = Strings.Format(MON, "00") + "/" + Strings.Format(DAY, "00");
			DateTimeStr = DateTimeStr + "/" + Strings.Format(j, "00") + Strings.Format(YR, "00") + "    ";
			DateTimeStr = DateTimeStr + Strings.Format(HOUR, "00") + ":" + Strings.Format(MINUTE, "00") + ":";
			DateTimeStr = DateTimeStr + Strings.Format(SEC, "00");
			SegToDateTimeRet = DateTimeStr;

			return SegToDateTimeRet;
		}

		/// <summary>
		/// Same day and second calculation as ConvertTimeToSeconds, but it takes separate
		/// late-bound parts, leaves Timebuf alone, and returns 0 after a message box for years
		/// before 1970.
		/// </summary>
		private int AAMMDDMISSToSeconds(ref object YR, object MO, object DA, object HR, object MN, object SC)
		{
			int AAMMDDMISSToSecondsRet = default;
			short[] nDays = new short[] { (short)0, (short)0, (short)31, (short)59, (short)90, (short)120, (short)151, (short)181, (short)212, (short)243, (short)273, (short)304, (short)334, (short)365 };
			int Pas;
			int LEAPYR;

			if (ObjectType.ObjTst(YR, 1970, false) < 0)
			{
				Interaction.MsgBox("Error: Century too small. Try again.");
				return AAMMDDMISSToSecondsRet;
			}

			if (Conversions.ToBoolean(ObjectType.BitOrObj(ObjectType.BitAndObj(ObjectType.ObjTst(ObjectType.ModObj(YR, 4), 0, false) == 0, ObjectType.ObjTst(ObjectType.ModObj(YR, 100), 0, false) != 0), ObjectType.ObjTst(ObjectType.ModObj(YR, 400), 0, false) == 0)))
			{
				LEAPYR = 1;
			}
			else
			{
				LEAPYR = 0;
			}
			if (Conversions.ToBoolean(ObjectType.BitAndObj(LEAPYR == 1, ObjectType.ObjTst(MO, 2, false) > 0)))
			{
				Pas = 1;
			}
			else
			{
				Pas = 0;
			}

			// Days are 365 per year since 1970, plus earlier leap days, the month offset, the day,
			// and one more after February in a leap year, minus 1 so the first of January 1970 is
			// day 0.
			int TotalSeconds = Conversions.ToInteger(ObjectType.SubObj(ObjectType.AddObj(ObjectType.AddObj(ObjectType.AddObj(ObjectType.AddObj(ObjectType.MulObj(365, ObjectType.SubObj(YR, 1970)), ObjectType.IDivObj(ObjectType.SubObj(YR, 1969), 4)), nDays[Conversions.ToInteger(MO)]), DA), Pas), 1));
			TotalSeconds = checked(TotalSeconds * 24 * 3600);
			TotalSeconds = Conversions.ToInteger(ObjectType.AddObj(ObjectType.AddObj(ObjectType.AddObj(TotalSeconds, ObjectType.MulObj(HR, 3600)), ObjectType.MulObj(MN, 60)), SC));
			AAMMDDMISSToSecondsRet = TotalSeconds;

			return AAMMDDMISSToSecondsRet;
		}
	}
}

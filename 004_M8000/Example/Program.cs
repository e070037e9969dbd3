// Ejemplo: a program that uses the M8000 class. It opens the TMEX port, hands the handle to the
// class in SHandle, then identifies the reader, reads its clock and model, downloads the records,
// sets the clock, erases the records and releases the port.
using System;

namespace M8000Example
{
	static class Program
	{
		static M8000.M8000 m = new M8000.M8000();

		static void Ver(string metodo, object ret)
		{
			Console.WriteLine("{0} -> {1}  Letrero: {2}", metodo, ret, m.Letrero);
		}

		static void Reloj()
		{
			// Timebuf[0..3] holds the device seconds, low byte first; ConvertStrSecToDateTime reads
			// any time after 2020-12-19 as zero (Ano "2070", Mes "01", Dia "01")
			decimal seg = BitConverter.ToUInt32(m.Timebuf, 0);
			m.ConvertStrSecToDateTime(ref seg);
			Console.WriteLine("  Clock: {0} s = {1}-{2}-{3} {4}:{5}:{6}  Msg2: {7}", seg, m.Ano, m.Mes, m.Dia, m.Hora, m.Minuto, m.Seg, m.Msg2);
			Console.WriteLine("  Modelo: {0}  Battery: {1}  CantRegistros: {2}", m.Modelo, m.Battery, m.CantRegistros);
		}

		static void Main()
		{
			// abre el puerto (port 0, type 6: USB)
			m.NumPuerto = 0;
			m.TipoPuerto = 6;
			m.SHandle = (short)TMEXLIB.TMExtendedStartSession((short)m.NumPuerto, m.TipoPuerto, IntPtr.Zero);
			TMEXLIB.TMSetup(m.SHandle);

			Ver("M8000_LeerBoton", m.M8000_LeerBoton());
			Console.WriteLine("  Serial: {0}  CRC check: {1}", m.Serial, m.M8000_CRC((string)m.Serial));
			Ver("M8000_DateTime", m.M8000_DateTime());
			Reloj();
			Ver("M8000_CantidadRegistros", m.M8000_CantidadRegistros());
			Console.WriteLine("  CantRegistros: {0}", m.CantRegistros);
			for (int i = 1; i <= Convert.ToInt32(m.CantRegistros); i++)
			{
				Ver("M8000_DescargaRegistros", m.M8000_DescargaRegistros());
				Console.WriteLine("  Record {0}: {1}", i, m.TSNDateTime);
			}
			Ver("M8000_ProgramaFechaHora", m.M8000_ProgramaFechaHora());
			Console.WriteLine("  Sent: {0}", m.DateTimeStr);
			Ver("M8000_DateTime", m.M8000_DateTime());
			Reloj();
			Ver("M8000_BorrarRegistros", m.M8000_BorrarRegistros());
			Ver("M8000_SoloCantidadRegistros", m.M8000_SoloCantidadRegistros());
			Console.WriteLine("  CantRegistros: {0}", m.CantRegistros);
			Ver("M8000_LiberarPuerto", m.M8000_LiberarPuerto());

			// sin lector en el bus
			TMEXLIB.Reader = null;
			m.SHandle = (short)TMEXLIB.TMExtendedStartSession((short)m.NumPuerto, m.TipoPuerto, IntPtr.Zero);
			TMEXLIB.TMSetup(m.SHandle);
			object ret = m.M8000_LeerBoton();
			Console.WriteLine("M8000_LeerBoton (reader off the bus) -> {0}  Serial: '{1}'{2}", ret, m.Serial, Convert.ToInt32(ret) == 0 ? "  no reader found" : "");
			Ver("M8000_LiberarPuerto", m.M8000_LiberarPuerto());
		}
	}
}

/*
 * Declares CFunction as a CCustomFunction subclass whose constructor adds no behavior of its own.
 */
using System.Windows.Forms;
using CustomFunction;
using XMLReaderWriter;
using Occam = ProcessControl.CFileName;

namespace Function
{
	class CFunction : CCustomFunction
	{
		public CFunction ()
		{
		}
	}
}

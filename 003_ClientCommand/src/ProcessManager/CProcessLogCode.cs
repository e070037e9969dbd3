/*
 * Byte log codes that CProcessManager raises through its OnSetLog event while it checks, starts
 * and stops each program; every constant holds a distinct value from 1 to 12.
 */
namespace ProcessManager
{
	class CProcessLogCode
	{
        public const byte Active            = 1;
        public const byte Started           = 2;
        public const byte NotStarted        = 3;
        public const byte Starting          = 4;
        public const byte InvalidPath       = 5;
        public const byte NotFound          = 6;
        public const byte Found             = 7;
        public const byte StartingCheck     = 8;
        public const byte Inactive          = 9;
        public const byte Finalizing        = 10;
        public const byte ComunicationError = 11;
        public const byte Terminated        = 12;
    }
}

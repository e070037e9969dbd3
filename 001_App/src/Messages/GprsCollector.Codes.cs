/*
 * Defines two byte-valued enums nested in GprsCollector: control characters for terminating GSM
 * module commands, and the three-state result code that ReadStatus decodes from one reply byte.
 */
namespace App.Messages
{
    public partial class GprsCollector
    {
        public enum ControlCharacter : byte
        {
            #region Usado no campo Terminador de comando do módulo GSM            
            CarriageReturn = 0x0D,
            
            LineFeed = 0x0A,
            
            SubstituteCtrlZ = 0x1A,
      
            Escape = 0x1B,

            #endregion Usado no campo Terminador de comando do módulo GSM
        }

        public enum ResultCode : byte
        {
            Idle = 0,

            Running = 1,

            Done = 2,
        }
    }
}

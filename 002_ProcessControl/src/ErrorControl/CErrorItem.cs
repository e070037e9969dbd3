/*
 * Holds one queued error: the application's own Code and Message, plus the NativeCode and
 * NativeMessage reported by the driver. The constructor sets all four fields, and each stays
 * writable through its property. CErrorList stores these items, and ShowError shows the native
 * pair only when NativeCode is positive and NativeMessage is not empty.
 */
namespace ErrorControl
{
    public class CErrorItem
    {
        protected int FCode;
        protected string FMessage;
        protected int FNativeCode;
        protected string FNativeMessage;

        public int Code
        {
            get { return FCode; }
            set { FCode = value; }
        }

        public string Message
        {
            get { return FMessage; }
            set { FMessage = value; }
        }

        public int NativeCode
        {
            get { return FNativeCode; }
            set { FNativeCode = value; }
        }

        public string NativeMessage
        {
            get { return FNativeMessage; }
            set { FNativeMessage = value; }
        }

        public CErrorItem(int Code, string Message, int NativeCode, string NativeMessage)
        {
            this.Code = Code;
            this.Message = Message;
            this.NativeCode = NativeCode;
            this.NativeMessage = NativeMessage;
        }
    }

}

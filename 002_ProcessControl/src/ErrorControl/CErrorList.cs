/*
 * Keeps a process-wide first-in, first-out queue of CErrorItem entries in the static RecordList.
 * The Add overloads and AddOdbcException fill it, and Next drains it while storing each removed
 * item in Error. ShowError displays each entry in the shared FrameWorkForm.FormMessage dialog
 * until the queue is empty or the user cancels, then clears whatever is left.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Windows.Forms;

namespace ErrorControl
{
    public class CErrorList
    {
        /// <summary>
        /// Localized strings are looked up with CError's type.
        /// </summary>
        private static Resource.CResource Resources = new Resource.CResource(typeof(CError));

        public static List<CErrorItem> RecordList = new List<CErrorItem>();
        public static CErrorItem Error;
        public static string Caption = null;

        public static int Count()
        {
            return RecordList.Count;
        }

        public static void Add(CErrorItem Error)
        {
            RecordList.Add(Error);
        }

        public static void Add(int Code, string Message, int NativeCode, string NativeMessage, Exception Exception)
        {
            // Logs the exception before queuing, with false as the second argument.
            ApplicationLog.CApplicationLog.Write(Exception, false);
            RecordList.Add(new CErrorItem(Code, Message, NativeCode, NativeMessage));
        }

        public static void Add(int Code, string Message, int NativeCode, string NativeMessage)
        {
            RecordList.Add(new CErrorItem(Code, Message, NativeCode, NativeMessage));
        }

        public static void AddOdbcException(int Code, string Message, OdbcException Exception)
        {

            // One entry per OdbcError row, all sharing the same Code; an exception with no rows
            // adds nothing.
            foreach (OdbcError OdbcError in Exception.Errors)
            {
                RecordList.Add(new CErrorItem(Code, GetNativeMessage(OdbcError.NativeError, Message), OdbcError.NativeError, OdbcError.Message));
            }
        }

        public static string GetNativeMessage(int ErrorCode, string MessageDefault)
        {
            string Message = "";
            // Native 1062 gets the RecordExist text and 1217 the dependent-record text; any other
            // code keeps MessageDefault unchanged.
            if (ErrorCode == 1062)
            {
                Message = Resources.GetString("RecordExist");
            }
            else if (ErrorCode == 1217)
            {
                Message = Resources.GetString("CannotDeleteRecordDependenceExist");
            }
            else
            {
                Message = MessageDefault;
            }

            return Message;
        }

        /// <summary>
        /// Returns the oldest entry, removes it from the front and keeps it in Error for ShowError
        /// to read. On an empty queue it returns null and leaves Error unchanged.
        /// </summary>
        public static CErrorItem Next()
        {
            CErrorItem Result = null;
            if (RecordList.Count > 0)
            {
                foreach (CErrorItem item in RecordList)
                {
                    Result = item;
                    break;
                }
                Error = Result;
                RecordList.RemoveAt(0);
            }

            return Result;
        }

        public static void DeleteAll()
        {
            RecordList.Clear();
        }

        public static void ShowError()
        {
            // The cancel button appears only when more than one error is queued at the start, so
            // the user can skip the rest.
            FrameWorkForm.FormMessage.ButtonCancelVisible = Count() > 1;

            while (Next() != null)
            {
                FrameWorkForm.FormMessage.Message = Error.Message;
                // Entries queued with a negative code, such as -2146232009 from the connection
                // methods, show no detail text.
                if (Error.NativeCode > 0 && Error.NativeMessage.Length > 0)
                {
                    FrameWorkForm.FormMessage.MessageDetail = Resources.GetString("NativeCode") + Error.NativeCode.ToString() + "\n" + Resources.GetString("Message") + Error.NativeMessage;
                }
                else
                {
                    FrameWorkForm.FormMessage.MessageDetail = "";
                }

                // Without a non-empty Caption, the form keeps whatever caption it already had.
                if (Caption != null && Caption.Length > 0)
                {
                    FrameWorkForm.FormMessage.Caption = Caption;
                }
                FrameWorkForm.FormMessage.ShowModal();

                // On cancel the loop stops, and DeleteAll below removes the entries that were not
                // shown.
                if (FrameWorkForm.FormMessage.Canceled)
                {
                    break;
                }
            }

            DeleteAll();
            // Reset so the next ShowError does not stop after its first message.
            FrameWorkForm.FormMessage.Canceled = false;
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace FrameWorkForm
{
    /// <summary>
    /// Modal error box of CErrorList: the message, a detail line, OK and, when more errors wait,
    /// Cancel, which sets Canceled so the remaining errors are skipped.
    /// </summary>
    public static class FormMessage
    {
        public static bool ButtonCancelVisible;
        public static string Message = "";
        public static string MessageDetail = "";
        public static string Caption = "";
        /// <summary>
        /// Set by every ShowModal. The fields are static and keep their values between calls, so
        /// callers set all of them each time.
        /// </summary>
        public static bool Canceled;

        public static void ShowModal()
        {
            using (Form vForm = new Form())
            {
                Label vMessage = new Label() { Text = Message, Location = new Point(12, 12), Size = new Size(400, 40) };
                Label vDetail = new Label() { Text = MessageDetail, Location = new Point(12, 56), Size = new Size(400, 60) };
                Button vOK = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(256, 124) };
                Button vCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(337, 124), Visible = ButtonCancelVisible };
                vForm.Text = Caption;
                vForm.ClientSize = new Size(424, 160);
                vForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                vForm.StartPosition = FormStartPosition.CenterScreen;
                vForm.Controls.AddRange(new Control[] { vMessage, vDetail, vOK, vCancel });
                // No CancelButton is set, so Esc does nothing; Enter presses OK.
                vForm.AcceptButton = vOK;
                // Closing the window with its title-bar button also gives DialogResult.Cancel, so
                // Canceled is set even while the Cancel button is hidden.
                Canceled = vForm.ShowDialog() == DialogResult.Cancel;
            }
        }
    }
}

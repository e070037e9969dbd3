using System;
using System.Windows.Forms;
using CustomFunction;

namespace ApplicationForms
{
    /// <summary>
    /// Pede a senha do configurador. O resultado é OK só quando o CRC32 do texto digitado é o
    /// LogText gravado (o mesmo CCustomFunction.CRC32 que grava a senha na aba Config).
    /// </summary>
    public class FormLogin : Form
    {
        private uint LogText;
        private Label labelPassword = new Label();
        private TextBox textBoxPassword = new TextBox();
        private Button buttonOK = new Button();
        private Button buttonCancel = new Button();

        public FormLogin(string User, uint LogText)
        {
            this.LogText = LogText;
            labelPassword.SetBounds(12, 15, 70, 13);
            labelPassword.Text = "Password";
            textBoxPassword.SetBounds(90, 12, 150, 20);
            textBoxPassword.PasswordChar = '*';
            buttonOK.SetBounds(84, 44, 75, 23);
            buttonOK.Text = "OK";
            buttonOK.Click += new EventHandler(buttonOK_Click);
            buttonCancel.SetBounds(165, 44, 75, 23);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { labelPassword, textBoxPassword, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(252, 79);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = User.Length > 0 ? User : "Configurator";
        }

        /// <summary>
        /// A wrong password closes the dialog with Abort, and the caller then ends the program.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = CCustomFunction.CRC32(textBoxPassword.Text) == LogText ? DialogResult.OK : DialogResult.Abort;
        }
    }
}

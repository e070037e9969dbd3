using System.Windows.Forms;

namespace FormComposite
{
    /// <summary>
    /// Janela "Sobre": nome e versão do programa.
    /// </summary>
    public class FormAbout : Form
    {
        public FormAbout()
        {
            Label label = new Label();
            Button button = new Button();
            label.SetBounds(12, 12, 260, 40);
            label.Text = "Configurator\nVersion " + Application.ProductVersion;
            button.SetBounds(197, 60, 75, 23);
            button.Text = "OK";
            button.DialogResult = DialogResult.OK;
            Controls.AddRange(new Control[] { label, button });
            // One button answers both Enter and Esc, so either key closes the dialog with OK.
            AcceptButton = CancelButton = button;
            ClientSize = new System.Drawing.Size(284, 95);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "About";
        }

        public static void Start()
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // releases it after the dialog returns.
            using (FormAbout form = new FormAbout())
            {
                form.ShowDialog();
            }
        }
    }
}

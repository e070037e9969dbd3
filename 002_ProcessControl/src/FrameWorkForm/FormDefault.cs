using System.Windows.Forms;
using Resource;

namespace FrameWorkForm
{
    /// <summary>
    /// Formulário base: textos das mensagens lidos de FormDefault.resx.
    /// </summary>
    public class FormDefault : Form
    {
        protected CResource Resources = new CResource(typeof(FormDefault));
    }
}

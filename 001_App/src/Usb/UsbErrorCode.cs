using System.ComponentModel;

namespace App.Usb
{
    /// <summary>
    /// Only success, unknown and bad handle are distinguished, at 0x00, 0xFE and 0xFF.
    /// </summary>
    public enum UsbErrorCode : byte
    {
        /// <summary>
        /// Sem erros.
        /// </summary>
        [Description("Sem erros.")]
        NoError = 0x00,

        /// <summary>
        /// Erro Desconhecido.
        /// </summary>
        [Description("Erro desconhecido.")]
        UnknownError = 0xFE,

        /// <summary>
        /// Handle inválido.
        /// </summary>
        [Description("Erro, handle inválido.")]
        InvalidHandle = 0xFF,
    }
}

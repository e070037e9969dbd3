using System.ComponentModel;

namespace App.Messages
{
    /// <summary>
    /// Configuration transfer errors; zero means no error.
    /// </summary>
    public enum ConfigError : byte
    {
        /// <summary>
        /// Sem erro.
        /// </summary>
        [Description("Sem erro.")]
        None = 0x00,
        /// <summary>
        /// Ocorreu algum erro recebendo o arquivo de configuração.
        /// </summary>
        [Description("Erro recebendo configuração.")]
        ReceiveError = 0x01,
        /// <summary>
        /// Ocorreu algum erro transmitindo o arquivo de configuração.
        /// </summary>
        [Description("Erro transmitindo configuração.")]
        TransmitError = 0x02,
        /// <summary>
        /// Handle inválido.
        /// </summary>
        [Description("Erro handle inválido.")]
        InvalidHandle = 0x03,
        /// <summary>
        /// Tipo de configuração inválido.
        /// </summary>
        [Description("Erro configuração inválida.")]
        InvalidConfiguration = 0x04,
    };
}

using System.ComponentModel;

namespace App.Messages
{
    /// <summary>
    /// Codes 0x00 to 0x08 come from the peer's protocol checks, 0xFA to 0xFF from local
    /// communication state, so a reply can be traced to either side.
    /// </summary>
    public enum ProtocolError : byte
    {
        /// <summary>
        /// Comando Executado.
        /// </summary>
        [Description("Comando executado.")]
        Success = 0x00,
        /// <summary>
        /// Erro na Versão do Protocolo
        /// </summary>
        [Description("Versão do protocolo inválida.")]
        InvalidVersion = 0x01,
        /// <summary>
        /// Erro no Tipo de Protocolo
        /// </summary>
        [Description("Tipo de protocolo inválido.")]
        InvalidType = 0x02,
        /// <summary>
        /// Erro no Tipo de Comando
        /// </summary>
        [Description("Comando inválido para o protocolo.")]
        InvalidCommand = 0x03,
        /// <summary>
        /// Erro na Versão do Comando
        /// </summary>
        [Description("Versão do comando inválida.")]
        InvalidCommandVersion = 0x04,
        /// <summary>
        /// Erro da Sequência no Frame de Transmissão
        /// </summary>
        [Description("Sequ�ncia inválida.")]
        InvalidSequence = 0x05,
        /// <summary>
        /// Erro de Tamanho da Área de Dados
        /// </summary>
        [Description("Tamanho da área de dados inválido.")]
        InvalidDataSize = 0x06,
        /// <summary>
        /// Differs from InvalidDataSize in that the size is wrong for this particular command.
        /// </summary>
        [Description("Tamanho da área de dados inválido para o comando.")]
        InvalidCommandDataSize = 0x07,
        /// <summary>
        /// Erro CRC Page buffer
        /// </summary>
        [Description("Erro de CRC.")]
        CrcError = 0x08,
        /// <summary>
        /// Sem dados para receber.
        /// </summary>
        [Description("Não há dados para receber.")]
        NoData = 0xFA,
        /// <summary>
        /// Handle de serviço inválido.
        /// </summary>
        [Description("Handle inválido ou NULL.")]
        InvalidHandle = 0xFB,
        /// <summary>
        /// Ocorreu algum erro recebendo dados.
        /// </summary>
        [Description("Erro recebendo dados.")]
        ReceiveError = 0xFC,
        /// <summary>
        /// Ocorreu algum erro transmitindo dados.
        /// </summary>
        [Description("Erro transmitindo dados.")]
        TransmitError = 0xFD,
        /// <summary>
        /// A comunicação ainda não foi estabelecida.
        /// </summary>
        [Description("não conectado.")]
        NotConnected = 0xFE,
        /// <summary>
        /// Erro Desconhecido.
        /// </summary>
        [Description("Erro desconhecido.")]
        Unknown = 0xFF,
    };
}

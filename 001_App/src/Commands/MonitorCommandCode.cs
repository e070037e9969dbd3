namespace App.Commands
{
    /// <summary>
    /// Monitor command codes; each Description holds the text shown for the command.
    /// </summary>
    public enum MonitorCommandCode : int
    {

        /// <summary>
        /// Always logo Monitor in positive response.
        /// </summary>
        [System.ComponentModel.Description("Apenas responde positivamente.")]
        Acknowledge = 0x0000,

        /// <summary>
        /// Force a cold reset.
        /// </summary>
        [System.ComponentModel.Description("Força a reinicialização do monitor.")]
        ColdReset = 0x0001,

        /// <summary>
        /// Erase a memory block.
        /// </summary>
        [System.ComponentModel.Description("Apaga um bloco de memória.")]
        EraseBlock = 0x0002,

        /// <summary>
        /// Write a memory block on Flash or EEPROM.
        /// </summary>
        [System.ComponentModel.Description("Escreve um bloco de memória em Flash ou EEPROM.")]
        WriteBlock = 0x0003,

        /// <summary>
        /// Read a memory block on Flash or EEPROM.
        /// </summary>
        [System.ComponentModel.Description("Lê bloco de memória da Flash ou EEPROM.")]
        ReadBlock = 0x0004,

        /// <summary>
        /// Turn ON sound or/and light signal.
        /// </summary>
        [System.ComponentModel.Description("Ativa sinalização sonora arg/ou luminosa.")]
        Signal = 0x0005,

        /// <summary>
        /// Read Construction Identification record descripted in ADI NT
        /// </summary>
        [System.ComponentModel.Description("Lê informações de identificação do bastão.")]
        ReadIdentification = 0x0006,


        /// <summary>
        /// Nop and Engage are at 0x60 and 0x61, far above the 0x00 to 0x06 block commands.
        /// </summary>
        [System.ComponentModel.Description("Comando NOP.")]
        Nop = 0x0060,

        [System.ComponentModel.Description("Comando Engage.")]
        Engage = 0x0061,


    }
}

/*
 * Device error codes stored as ushort, each with Portuguese text in its Description attribute;
 * Unknown (0xFE) and InvalidHandle (0xFF) sit far above the low codes.
 */
using System.ComponentModel;

namespace App.Devices
{
	public enum ErrorCode : ushort
    {
        [Description("Sem erro.")]
        None = 0x0000,

        [Description("Parâmetro inválido.")]
        InvalidParameter = 0x0001,

        [Description("Código de evento inválido.")]
        InvalidEventCode = 0x0002,

        [Description("Erro, desconhecido.")]
        Unknown = 0xFE,

        [Description("Erro, handle inválido.")]
        InvalidHandle = 0xFF,
    };
}

/*
 * File error codes, each with Portuguese text in its Description attribute; None is 0 and the
 * codes from 101 to 107 run in sequence.
 */
using System.ComponentModel;

namespace App.Files
{
    public enum FileErrorCode : int
    {
        [Description("Sem erro.")]
        None = 0,
        [Description("Erro criando o arquivo.")]
        CreateError = 101,
        [Description("Gravando arquivo.")]
        Writing = 102,
        [Description("Erro criando o arquivo xml.")]
        XmlCreateError = 103,
        [Description("Erro gravando o arquivo xml.")]
        XmlWriteError = 104,
        [Description("Erro descompactando o arquivo.")]
        DecompressError = 105,
        [Description("Erro no tamanho do arquivo.")]
        SizeError = 106,
        [Description("Erro Fechando o arquivo.")]
        CloseError = 107,
        /// <summary>
        /// InvalidHandle stands apart at 255, well above the 101–107 run, and still fits in a byte.
        /// </summary>
        [Description("Erro handle inválido.")]
        InvalidHandle = 255,
    }
}

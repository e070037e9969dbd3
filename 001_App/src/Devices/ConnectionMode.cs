namespace App.Devices
{
    public enum ConnectionMode : int
    {
        /// <summary>
        /// Invalid and Undefined both alias None, so zero reads as all three names when formatted.
        /// </summary>
        None = 0, Direct = 10, Remote = 11,

        Invalid = None,			// Valor inválido
        Undefined = None,			// Valor inválido
    }
}

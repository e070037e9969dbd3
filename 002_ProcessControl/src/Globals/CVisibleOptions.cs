namespace Globals
{
    /// <summary>
    /// Opções visíveis do configurador: cada bit da máscara liga uma aba ou um controle.
    /// </summary>
    public static class CVisibleOptions
    {
        public static bool Enabled(uint Mask, uint Bit)
        {
            return (Mask & Bit) != 0;
        }
    }
}

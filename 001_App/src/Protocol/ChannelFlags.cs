namespace App.Protocol
{
    /// <summary>
    /// Only the low three bits carry errors; Success shares the value 2 with SecondError, so the
    /// two cannot be told apart by value.
    /// </summary>
    public enum ChannelFlags : byte
    {
        FirstError = 1, SecondError = 2, ThirdError = 4,
        Success = 2, // Sucesso
        ErrorMask = 7, // Máscara para os erros.
        None = 0, Primary = 1, Secondary = 2, Tertiary = 4,
    }
}

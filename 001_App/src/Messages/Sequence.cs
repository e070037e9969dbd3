namespace App.Messages
{
    /// <summary>
    /// Frame order runs Start, Header, Body, Footer, Ack, End; 0xFF marks invalid.
    /// </summary>
    public enum Sequence : byte
    {
        Start = 0x00, Header = 0x01, Body = 0x02, Footer = 0x03,
        Ack = 0x04, End = 0x05, Invalid = 0xFF
    }
}

namespace App.Messages
{
    /// <summary>
    /// The protocol type of a control frame (third header byte): 2 the event stream (Session),
    /// 3 the control requests (ActionDispatcher), 4 the comm-center commands (DownloadSession);
    /// 0xFF marks invalid. TerminalSession's two types are not in the code.
    /// </summary>
    public enum Sequence : byte
    {
        Start = 0x00, Header = 0x01, Client = 0x02, ActionRequest = 0x03,
        Live = 0x04, MasterAsk = 0x05, KeepAsk = 0x06, Invalid = 0xFF
    }
}

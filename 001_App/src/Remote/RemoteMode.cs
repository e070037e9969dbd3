/*
 * Numbers the remote connection modes from None (0) to Network (3).
 */
namespace App.Remote
{
    public enum RemoteMode : int
    {
        None = 0x00, Dial = 0x01, Direct = 0x02, Network = 0x03
    }
}

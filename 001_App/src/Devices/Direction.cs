/*
 * Both (3) has the same bits as Receive (1) OR Send (2).
 */
namespace App.Devices
{
    public enum Direction : int
    {
        None = 0x00, Receive = 0x01, Send = 0x02, Both = 0x03,
    }
}

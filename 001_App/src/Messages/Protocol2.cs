/*
 * One-byte protocol message codes; no member has the value 0x04 or 0x08.
 */
namespace App.Messages
{
    public enum Protocol2 : byte
    {
        None = 0x00, Identify = 0x01, Connection = 0x02, DataHeader = 0x03,
        DataBlock = 0x05, Apn = 0x06, Counter = 0x07, Time = 0x09,
        EndOfTransmission = 0x0A
    }
}

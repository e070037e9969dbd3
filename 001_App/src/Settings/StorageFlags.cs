/*
 * Storage flags on single bits; the last row gives each value a GSM, GPRS or SMS alias.
 */
namespace App.Settings
{
    public enum StorageFlags : byte
    {
        Local = 0x01, Network = 0x02, Removable = 0x04, Archive = 0x08,
        None = 0x00,
        GSM_GPRS = Local, GSM_SMS = Network, GPRS = Removable, SMS = Archive, Indefinido = None
    }
}

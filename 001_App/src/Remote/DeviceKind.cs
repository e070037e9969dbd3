/*
 * Codes the communication types as ushort values. The first kinds run from 0 to 0x11,
 * second-generation kinds use 0xA0–0xA4 and 0xC0–0xC3, and XML and Undefined take 0xFE and 0xFF.
 */
namespace App.Remote
{
    /// <summary>
    /// Tipos de Comunicação.
    /// </summary>
    public enum DeviceKind : ushort
    {
        LocalDownload = 0x0000,
        RemoteI = 0x0001,
        Palm = 0x0002,
        Internet = 0x0003,
		/// <summary>
		/// Tipo de comunicação serial.
		/// </summary>
		DownloadISerial = 0x0004,
		DownloadIUSB = 0x0005,
        RemoteiSerialOnPC = 0x0006,
        RemoteINET = 0x0007,
        RemoteIModem = 0x0008,
        CollectorUSB = 0x0009,
        RemoteISerialExternalModem = 0x000A,
        RemoteiISP = 0x000B,
        USBCableIrda = 0x000C,
        USBCable1Wire = 0x000D,
        RemoteX = 0x000E,	// 14
        DownloadIUSBIR = 0x000F,
        DS9490R = 0x0010,
        DownloadRemoteiNetVirtual = 0x0011,

        XML = 0xFE,
        Undefined = 0xFF,

        /// <summary>
        /// Evmevel 2008.
        /// </summary>
        G92008 = 0x507,
		DownloadiUSBv2 = 0xA0,
		DownloadiRFv2 = 0xA1,

		RemoteiNetv2 = 0xA2,
		RemoteWiFi = 0xA3,
		RemoteNetVirtual = 0xA4,
		CollectorGPRSv2 = 0xC0,
		PersonalTrackerGPS = 0xC1,
		ActiveGuard = 0xC2,
		M8000 = 0xC3,
	}
}

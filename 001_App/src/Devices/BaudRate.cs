/*
 * Each member's value is the bit rate in its name, so casting to int gives the speed directly; for
 * example Baud9600 gives 9600, and None gives 0.
 */
namespace App.Devices
{
	/// <summary>
	/// Velocidades de comunicação.
	/// </summary>
	public enum BaudRate : int
    {
        None = 0,
        Baud1200 = 1200,
        Baud2400 = 2400,
        Baud4800 = 4800,
        Baud7200 = 7200,
        Baud9600= 9600,
        Baud14400 = 14400,
        Baud19200= 19200,
        Baud28800 = 28800,
        Baud38400 = 38400,
        Baud57600 = 57600,
        Baud115200 = 115200,
        Baud230400 = 230400,
    }


}

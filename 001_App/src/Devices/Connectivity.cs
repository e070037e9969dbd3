using System.Net.NetworkInformation;

namespace App.Devices
{
    /// <summary>
    /// Whether the machine has a network link up, checked by Session's sender.
    /// </summary>
    public static class Connectivity
    {
        public static bool IsAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}

/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace App.Devices
{
    class Stub
    {
        public Stub()
        {
        }
    }
}

/*
 * Holds a static string-to-int lookup that stays null until something assigns it.
 */
using System.Collections.Generic;

namespace App.Hardware
{
    internal class DeviceEvents
    {
        internal static Dictionary<string, int> ErrorLookup;
    }
}

using System;
using App.Devices;

namespace App.Settings
{
    /// <summary>
    /// Device time: whole seconds since 1970-01-01 00:00 of the local clock, as ValueHelper counts
    /// them.
    /// </summary>
    internal class TimeConverter
    {
        public static uint ToUInt32(DateTime value)
        {
            return ValueHelper.ToUnixSeconds(value);
        }

        public static DateTime ToDateTime(uint value)
        {
            return ValueHelper.UnixTimeToDateTime(value);
        }
    }
}

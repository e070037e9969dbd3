/*
 * Exposes a device's identity, network settings and collected data only through get-only
 * properties, so consumers can read these values through this interface but not set them.
 */
using System.Collections.Generic;

namespace App.Devices
{
    public interface IDeviceInfo
    {
        bool IsValid { get; }
        int ModelCode { get; }
        string Model { get; }
        string SerialNumber { get; }
        byte Revision { get; }
        string Firmware { get; }
        string Hardware { get; }
        string Manufacturer { get; }
        byte[] Identifier { get; }
        byte[] Key { get; }
        byte Battery { get; }
        string Description { get; }
        string Address { get; }
        string Gateway { get; }
        string Mask { get; }
        string Dns { get; }
        string Apn { get; }
        string User { get; }
        string Phone { get; }
        byte[] Config { get; }
        string Label { get; }
        byte[] Data { get; }
        string[] Lines { get; }
        string[] Alarms { get; }
        string[] Events { get; }
        string[] Commands { get; }
        /// <summary>
        /// Maps string keys to string values; the interface defines no set of keys.
        /// </summary>
        IDictionary<string, string> Properties { get; }
    }
}

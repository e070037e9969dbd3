/*
 * Names protocol versions 1 and 3; no member has the value 2.
 */
using System;

namespace App.Messages
{
    public enum Version : ushort
    {
        Version1 = 0x0001, Version3 = 0x0003
    }
}

/*
 * Numbers the steps from None (0) to Done (9).
 */
using System;

namespace App.Files
{
    public enum Step : int
    {
        None = 0, Connect = 1, Identify = 2, ReadHeader = 3, ReadData = 4,
        Verify = 5, Save = 6, Convert = 7, Disconnect = 8, Done = 9
    }
}

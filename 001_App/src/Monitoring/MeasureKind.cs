/*
 * Every member except Peak (2) has the value 1, so a value alone can't tell those members apart.
 */
using System;

namespace App.Monitoring
{
    public enum MeasureKind : int
    {
        Unit = 1, Count = 1, Level = 1, Value = 1,
        Rate = 1, Peak = 2, Average = 1, Minimum = 1,
        Maximum = 1, Total = 1, Sample = 1, Range = 1,
        Delta = 1
    }
}

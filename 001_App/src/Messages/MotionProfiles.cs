/*
 * Static tables of ChannelLimits step sequences, each built from three integer arguments.
 * SerialReader.PlaySequence reads MinSize and MaxRetries from each step. RampSteps is three copies
 * of the four ForwardSteps entries, except that each group's last entry has 100 as its third
 * argument, where ForwardSteps has 0. The arrays are public static fields, so a change made
 * through one caller is seen by every other caller.
 */
using App.Usb;

namespace App.Messages
{
    public struct MotionProfiles
    {
        public static ChannelLimits[] HomeSteps = new ChannelLimits[] { new ChannelLimits(4000, 40, 0)};
        public static ChannelLimits[] RampSteps = new ChannelLimits[] { new ChannelLimits(1935, 56, 0), new ChannelLimits(2615, 62, 0), new ChannelLimits(3150, 58, 0), new ChannelLimits(4300, 58, 100),
                                                                      new ChannelLimits(1935, 56, 0), new ChannelLimits(2615, 62, 0), new ChannelLimits(3150, 58, 0), new ChannelLimits(4300, 58, 100),
                                                                      new ChannelLimits(1935, 56, 0), new ChannelLimits(2615, 62, 0), new ChannelLimits(3150, 58, 0), new ChannelLimits(4300, 58, 100) };
        public static ChannelLimits[] SlowStart = new ChannelLimits[] { new ChannelLimits(600, 670, 0) };
        public static ChannelLimits[] ForwardSteps = new ChannelLimits[] { new ChannelLimits(1935, 56, 0), new ChannelLimits(2615, 62, 0), new ChannelLimits(3150, 58, 0), new ChannelLimits(4300, 58, 0) };
        /// <summary>
        /// Three identical steps; SerialReader.TryInitializeDevice plays this table.
        /// </summary>
        public static ChannelLimits[] PauseSteps = new ChannelLimits[] { new ChannelLimits(4000, 40, 115), new ChannelLimits(4000, 40, 115), new ChannelLimits(4000, 40, 115) };
        public static ChannelLimits[] CurveSteps = new ChannelLimits[] { new ChannelLimits(1770, 200, 120), new ChannelLimits(1770, 200, 40), new ChannelLimits(2030, 410, 120), new ChannelLimits(1770, 400, 120), new ChannelLimits(2385, 420, 100), new ChannelLimits(2270, 620, 0) };
        public static ChannelLimits[] ReverseSteps = new ChannelLimits[] { new ChannelLimits(1600, 85, 0),
                                                    new ChannelLimits(1140, 90, 0) };

        /// <summary>
        /// Declared after SlowStart and HomeSteps, so those arrays already exist when their first
        /// entries are read here.
        /// </summary>
        public static ChannelLimits[] CombinedSteps = new ChannelLimits[] { SlowStart[0] , HomeSteps[0] };
    }
}

/*
 * Parses one comma-separated text line into a record of time, position, direction, status and
 * numeric fields, exposed through getter methods. The string constructor cuts the line at the
 * first '*', splits it on commas and reads fixed field positions. Any exception stops parsing and
 * is caught, so fields after the failing one keep their defaults.
 */
using System;
using App.Settings;
using App.Resources2;
namespace App.Remote
{
    public class ParsedRecord
    {
        private DateTime timestamp;
        private GeoPoint position;
        private Direction2 direction;
        private byte status;
        private double weight;
        private char code;
        private double minValue;
        private double maxValue;
        private Int32 count;
        private string label;


        public ParsedRecord()
        {
            this.position = new GeoPoint();
        }

        /// <summary>
        /// Field positions: 1 is the time as hhmmss, 2 to 5 are two coordinate pairs, 6 is
        /// direction, 7 status, 8 minValue, 9 weight, 10 code (first character), 11 maxValue, 13
        /// count and 14 label. Positions 0 and 12 are not read. A null string or a line with fewer
        /// than 15 fields throws, and the fields before the failure keep their parsed values.
        /// </summary>
        public ParsedRecord(string s)
        {
            string[] simStr;
            TimeSpan tsFug;
            DateTime dtHoy;

            try
            {
                // The check is index > 0, so a '*' in the first character is left in place.
                if (s.IndexOf('*') > 0)
                {
                    s = s.Substring(0, s.IndexOf('*'));
                }
                simStr = s.Split(new char[] { ',' });

                // Only the first six characters are used. For example, "123045.00" gives 12:30:45
                // added to today's UTC midnight. A shorter field leaves timestamp at
                // default(DateTime).
                if (simStr[1].Length >= 6)
                {
                    tsFug = new TimeSpan(ValueParser.ParseInt(simStr[1].Substring(0, 2)), ValueParser.ParseInt(simStr[1].Substring(2, 2)), ValueParser.ParseInt(simStr[1].Substring(4, 2)));
                    dtHoy = DateTime.UtcNow;
                    dtHoy = dtHoy.Add(-dtHoy.TimeOfDay);
                    this.timestamp = dtHoy.Add(tsFug);
                }
                // Positions 4 and 5 form the first GeoPoint argument and positions 2 and 3 the
                // second. Unlike the parameterless constructor, this one does not create position
                // beforehand, so a failure before this line leaves it at its default value.
                this.position = new GeoPoint(ValueParser.ParseCoordinate(simStr[4], simStr[5]), ValueParser.ParseCoordinate(simStr[2], simStr[3]));
                if (simStr[6].Equals(StringTable.GetString164()) == true)
                {
                    this.direction = Direction2.Forward;
                }
                else if (simStr[6].Equals(StringTable.GetString165()) == true)
                {
                    this.direction = direction = Direction2.Reverse;
                }
                else
                {
                    this.direction = Direction2.Unset;
                }
                // Convert.ToByte throws on empty, non-numeric or out-of-range text such as "300",
                // which ends parsing here.
                status = System.Convert.ToByte(simStr[7]);
                ValueParser.TryParse(simStr[8], out minValue);
                ValueParser.TryParse(simStr[9], out weight);
                // An empty field 10 throws here, and parsing ends before maxValue, count and label
                // are set.
                code = simStr[10][0];
                ValueParser.TryParse(simStr[11], out maxValue);
                ValueParser.TryParse(simStr[13], out count);
                label = simStr[14];
            }
            catch
            {
            }
        }

        #region properties

        public DateTime Timestamp()
        {
            return this.timestamp;
        }

        public GeoPoint Position()
        {
            return this.position;
        }

        public Direction2 Direction()
        {
            return this.direction;
        }

        internal void SetDirection(Direction2 value)
        {
            this.direction = value;
        }

        public byte Status()
        {
            return this.status;
        }

        public double Weight()
        {
            return this.weight;
        }

        public char Code()
        {
            return this.code;
        }

        public double MinValue()
        {
            return this.minValue;
        }

        public double MaxValue()
        {
            return this.maxValue;
        }

        public Int32 Count()
        {
            return this.count;
        }

        public string Label()
        {
            return this.label;
        }
        /// <summary>
        /// Unset is 0, so a record whose direction field matched neither table string, or was never
        /// parsed, reads as Unset.
        /// </summary>
        public enum Direction2 : int
        {
            Unset = 0,
            Forward = 1,
            Reverse = 2
        }
        #endregion
    }
}

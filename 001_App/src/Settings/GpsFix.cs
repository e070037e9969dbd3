/*
 * Turns one comma-separated text sentence into a fix mode, a position, speed, course, altitude and
 * a timestamp, and exposes them through accessor methods. The string constructor calls Parse once,
 * and calling Parse again overwrites the stored values. ToString joins the accessor results with
 * labels from StringTable.
 */
using System;
using System.Globalization;
using App.Resources2;

namespace App.Settings {
    public class GpsFix {
 	    private GeoPoint position;
        private GpsFix.FixMode mode;
        private DateTime timestamp;
        private double speedKnots;
        private double course;
        private double altitude;
        
        /// <summary>
        /// Leaves mode at NoFix (the enum's zero value), all numbers at zero and the timestamp at
        /// the default DateTime.
        /// </summary>
        public GpsFix() {
            position = new GeoPoint();
        }
        
        public GpsFix(string sentence) {
            int nextIndex;
            position = new GeoPoint();
            this.Parse(sentence, out nextIndex);
        }
        
        /// <summary>
        /// Any exception ends parsing silently: fields assigned before the throw keep their new
        /// values, later ones keep their old ones, and nextIndex stays 0.
        /// </summary>
        public void Parse(string sentence, out int nextIndex) {
            nextIndex = 0;
            try {
                string[] fields;
                fields = sentence.Split(new char[1] {','});
                try {
                    string[] formats;
					formats = new string[3] {StringTable.lq(), StringTable.lR(), StringTable.lr()};
                    // The date text (field 9) is placed before the time text (field 1) and matched
                    // against three formats. A field shorter than 6 characters or a failed match
                    // gives the default DateTime.
                    if (fields[9].Length >= 6) {
                        string dateText;
                        dateText = fields[9] + fields[1];
                        timestamp = DateTime.ParseExact(dateText, formats, ValueParser.Provider, DateTimeStyles.AssumeUniversal);
                    } else {
                        timestamp = new DateTime();
                    }
                } catch {
                    timestamp = new DateTime();
                }
			    // Parse only ever sets Fix or NoFix; the other enum values are not assigned here.
			    if (fields[2] == StringTable.lS()) 
                    mode = GpsFix.FixMode.Fix; 
				else 
                    mode = GpsFix.FixMode.NoFix;
                // Fields 5–6 are passed as the first coordinate and fields 3–4 as the second.
                position = new GeoPoint(ValueParser.ParseCoordinate(fields[5], fields[6]), ValueParser.ParseCoordinate(fields[3], fields[4]));
                // The TryParse return values are ignored.
                ValueParser.TryParse(fields[7], out speedKnots);
                ValueParser.TryParse(fields[8], out course);
                ValueParser.TryParse(fields[10], out altitude);
                // Needs at least 14 fields. Gives the first position of field 13's text in the
                // sentence.
                nextIndex = sentence.IndexOf(fields[13]);
            } catch {}
        }
        
        public override string ToString() {
            string text;
            try {
				text = StringTable.GetString11() +
					StringTable.ls() + this.Mode().ToString() +
					StringTable.Fu() + this.Position().ToString() +
				    StringTable.lT() + this.SpeedKmh().ToString(StringTable.lt()) +
				    StringTable.lU() + this.CourseDegrees().ToString(StringTable.lt()) +
				    StringTable.lu() + this.Altitude().ToString(StringTable.lt()) +
					StringTable.lV() + this.Timestamp().ToString();
            } catch {
				// Used when building the full text throws.
				text = StringTable.GetString11();
			}
			return text;
        }
        
        public GpsFix.FixMode Mode() {
            return mode;
        }
        
        public GeoPoint Position() {
            return position;
        }
        
        public double SpeedKmh() {
            // One knot is 1.852 km/h, so 10 knots gives 18.52.
            return this.SpeedKnots() * 1.852;
        }
        
        public double SpeedKnots() {
            return speedKnots;
        }
    
        public double CourseDegrees() {
            return course;
        }
    
        public double Altitude() {
            return altitude;
        }
    
        public DateTime Timestamp() {
            return timestamp;
        }
        
        public enum FixMode {NoFix, Fix, Float, Dgps, Manual}
    }
}

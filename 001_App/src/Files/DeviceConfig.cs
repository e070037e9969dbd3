/*
 * Parses one comma-separated text record into a separator character, a channel mode, a list of
 * field strings and three numeric values, all exposed through read-only properties. Text from the
 * first '*' onward is dropped before the record is split. Parsing runs inside a catch-all block.
 * On a short or malformed record, whatever was set before the failure is kept and the rest stays
 * at its default.
 */
using System;


using App.Settings;
using Priteren.GolComm.Properties;
using App.Resources2;

namespace App.Files
{
    public class DeviceConfig
    {
        private char separator;
        private ChannelMode channel;
        private System.Collections.Generic.List<string> fields;
        private double valueOne;
        private double valueTwo;
        private double valueThree;

        /// <summary>
        /// Numeric values 2 and 3 leave a gap at 1; only the text constructor assigns a mode, and
        /// an empty or unknown mode text gives Default (0).
        /// </summary>
        public enum ChannelMode
        {
            Default = 0,
            Primary = 2,
            Secondary = 3,
        }

        public DeviceConfig()
        {
            this.fields = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public DeviceConfig(string text)
        {
            this.fields = new System.Collections.Generic.List<string>();
            // Any exception from here on is swallowed, so the object may be only partly filled,
            // for example when the text has fewer than 18 comma-separated parts.
            try
            {
                // The test is "> 0", not ">= 0", so a '*' at position 0 is left in place, while
                // "a,b*c" is cut to "a,b".
                if (text.IndexOf('*') > 0)
                    text = text.Substring(0, text.IndexOf('*'));
                // parts[0] is never read; indexes 1 to 17 are used, so a record needs at least 18
                // parts to parse completely.
                string[] parts = text.Split(new char[1] { ',' });
                // An empty second part falls back to a space as the separator.
                if (parts[1].Length > 0)
                    this.separator = parts[1][0];
                else
                    this.separator = ' ';
                // When parts[2] is empty, channel keeps its default value, ChannelMode.Default.
                if (parts[2].Length > 0)
                {
                    string mode = parts[2];
                    if (mode == StringTable.GetString165())
                        this.channel = ChannelMode.Primary;
                    else if (mode == StringTable.mt())
                        this.channel = ChannelMode.Secondary;
                    else
                        this.channel = ChannelMode.Default;
                }
                this.fields.Clear();
                // Indexes 3 to 14 are read, twelve parts in all. Any part equal to the StringTable
                // value is skipped, so Fields can end up with fewer than twelve entries.
                for (int index = 0; index <= 11; ++index)
                {
                    if (parts[index + 3] != StringTable.GetString11())
                        this.fields.Add(parts[index + 3]);
                }
                // Parts 15, 16 and 17 are parsed straight into the backing fields.
                ValueParser.TryParse(parts[15], out this.valueOne);
                ValueParser.TryParse(parts[16], out this.valueTwo);
                ValueParser.TryParse(parts[17], out this.valueThree);

            }
            catch
            {
            }
        }


        public char Separator
        {
            get
            {
                return this.separator;
            }
        }

        public ChannelMode Channel
        {
            get
            {
                return this.channel;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by a caller show up in this object.
        /// </summary>
        public System.Collections.Generic.List<string> Fields
        {
            get
            {
                return this.fields;
            }
        }

        public double ValueOne
        {
            get
            {
                return this.valueOne;
            }
        }

        public double ValueTwo
        {
            get
            {
                return this.valueTwo;
            }
        }

        public double ValueThree
        {
            get
            {
                return this.valueThree;
            }
        }
    }

}

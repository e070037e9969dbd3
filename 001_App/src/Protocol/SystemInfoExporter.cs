using System;
using System.Collections;
using System.IO;
using System.Management;

using App.Devices;
using App.Resources2;

namespace App.Protocol
{
    /// <summary>
    /// Reads three groups of WMI properties, writes them to a text file and derives a 16-character
    /// machine key from them.
    /// </summary>
    public class SystemInfoExporter
    {
        protected object ReservedHandle;
        /// <summary>
        /// Each property found sets one StatusFlags bit, so the value shows which values came from
        /// WMI and which are defaults.
        /// </summary>
        public long CollectedFlags;
        public string Group1Primary;
        public string Group1Secondary;
        public string Group2Primary;
        public string Group2Secondary;
        public string Group3First;
        public string Group3Second;
        public string Group3Third;
        public string Group3Fourth;
        public string Group3Fifth;
        public string Group3Sixth;
        public string FullKey;
        public string Checksum;

        public SystemInfoExporter()
        {
            this.FullKey = StringTable.GetString11();
            this.CollectedFlags = 0;
        }

        /// <summary>
        /// Characters 0-3 of FullKey, which is group2's CRC after BuildKey runs.
        /// </summary>
        public string KeyPart1()
        {
            string part = StringTable.GetString11();
            if (this.FullKey.Length >= 4)
            {
                part = this.FullKey.Substring(0, 4);
            }
            return part;
        }

        /// <summary>
        /// Characters 4-7, group1's CRC.
        /// </summary>
        public string KeyPart2()
        {
            string part = StringTable.GetString11();
            if (this.FullKey.Length >= 8)
            {
                part = this.FullKey.Substring(4, 4);
            }
            return part;
        }

        /// <summary>
        /// Characters 8-11, group3's CRC.
        /// </summary>
        public string KeyPart3()
        {
            string part = StringTable.GetString11();
            if (this.FullKey.Length >= 12)
            {
                part = this.FullKey.Substring(8, 4);
            }
            return part;
        }

        /// <summary>
        /// Characters 12-15, the Checksum.
        /// </summary>
        public string KeyPart4()
        {
            string part = StringTable.GetString11();
            if (this.FullKey.Length >= 16)
            {
                part = this.FullKey.Substring(12, 4);
            }
            return part;
        }

        /// <summary>
        /// Recreates the export file, then fills each group either from WMI or, when the query
        /// returns nothing, from fixed defaults.
        /// </summary>
        public void Export()
        {
            ArrayList properties;
            int found = 0;
            // The file must be deleted first because FileMode.CreateNew throws if the file already
            // exists.
            File.Delete(StringTable.GetString14());
            FileStream stream = new FileStream(StringTable.GetString14(), FileMode.CreateNew, FileAccess.Write);
            StreamWriter writer = new StreamWriter(stream);
            properties = this.QueryProperties(StringTable.GetString15());
            if (properties.Count > 0)
            {
                foreach (PropertyData property in properties)
                {
                    // Property names are compared without regard to case; the loop stops once both
                    // wanted properties are found.
                    if (property.Name.ToUpper() == StringTable.GetString16().ToUpper())
                    {
                        // A property whose Value is null throws here, and the writer is then left
                        // open.
                        this.Group1Primary = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag1;
                    }
                    else if (property.Name.ToUpper() == StringTable.GetString17().ToUpper())
                    {
                        this.Group1Secondary = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag2;
                    }
                    if (found >= 2) break;
                }
            }
            else
            {
                // Defaults are used only when the query returns no properties; a property missing
                // from a non-empty result keeps its earlier value.
                this.Group1Primary = StringTable.GetString18();
                this.Group1Secondary = StringTable.GetString19();
            }
            writer.WriteLine(StringTable.GetString20() + this.Group1Primary);
            writer.WriteLine(StringTable.GetString21() + this.Group1Secondary);
            found = 0;
            properties = this.QueryProperties(StringTable.GetString22());
            if (properties.Count > 0)
            {
                foreach (PropertyData property in properties)
                {
                    if (property.Name.ToUpper() == StringTable.GetString23().ToUpper())
                    {
                        this.Group2Primary = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag4;
                    }
                    else if (property.Name.ToUpper() == StringTable.GetString24().ToUpper())
                    {
                        this.Group2Secondary = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag8;
                    }
                    if (found >= 2) break;
                }
            }
            else
            {
                this.Group2Primary = StringTable.GetString25();
                this.Group2Secondary = StringTable.GetString26();
            }
            writer.WriteLine(StringTable.GetString27() + this.Group2Primary);
            writer.WriteLine(StringTable.GetString28() + this.Group2Secondary);
            found = 0;
            properties = this.QueryProperties(StringTable.GetString29());
            if (properties.Count > 0)
            {
                foreach (PropertyData property in properties)
                {
                    if (property.Name.ToUpper() == StringTable.GetString30().ToUpper())
                    {
                        this.Group3First = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag16;
                    }
                    else if (property.Name.ToUpper() == StringTable.GetString31().ToUpper())
                    {
                        this.Group3Second = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag32;
                    }
                    else if (property.Name.ToUpper() == StringTable.GetString32().ToUpper())
                    {
                        this.Group3Third = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag64;
                    }
                    else if (property.Name.ToUpper() == StringTable.GetString33().ToUpper())
                    {
                        this.Group3Fourth = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag128;
                    }
                    else if (property.Name.ToUpper() == StringTable.GetString34().ToUpper())
                    {
                        this.Group3Fifth = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag256;
                    }
                    else if (property.Name.ToUpper() == StringTable.GetString35().ToUpper())
                    {
                        this.Group3Sixth = property.Value.ToString();
                        found++;
                        this.CollectedFlags |= StatusFlags.Flag512;
                    }
                    // The six Group3 properties end the scan early only once all of them are
                    // found.
                    if (found >= 6) break;
                }
            }
            else
            {
                this.Group3First = StringTable.GetString36();
                this.Group3Second = StringTable.GetString37();
                this.Group3Third = StringTable.GetString38();
                this.Group3Fourth = StringTable.GetString39();
                this.Group3Fifth = StringTable.GetString40();
                this.Group3Sixth = StringTable.GetString41();
            }
            writer.WriteLine(StringTable.GetString42() + this.Group3First);
            writer.WriteLine(StringTable.GetString43() + this.Group3Second);
            writer.WriteLine(StringTable.GetString44() + this.Group3Third);
            writer.WriteLine(StringTable.GetString45() + this.Group3Fourth);
            writer.WriteLine(StringTable.GetString46() + this.Group3Fifth);
            writer.WriteLine(StringTable.GetString47() + this.Group3Sixth);
            writer.Close();
            stream.Close();
        }

        /// <summary>
        /// The key is four 4-digit CRC16 fields in the order group2, group1, group3, checksum; the
        /// checksum covers the first three fields.
        /// </summary>
        public void BuildKey()
        {
            string group2 = String.Format(StringTable.GetString12(), ValueHelper.ComputeCrc16(this.Group2Primary + this.Group2Secondary));
            string group1 = String.Format(StringTable.GetString12(), ValueHelper.ComputeCrc16(this.Group1Primary + this.Group1Secondary));
            string group3 = String.Format(StringTable.GetString12(), ValueHelper.ComputeCrc16(this.Group3First + this.Group3Second + this.Group3Third + this.Group3Fourth + this.Group3Fifth + this.Group3Sixth));
            this.Checksum = String.Format(StringTable.GetString12(), ValueHelper.ComputeCrc16(group2 + group1 + group3));
            this.FullKey = group2 + group1 + group3 + this.Checksum;
        }

        /// <summary>
        /// Runs a WMI query on className and flattens the properties of every returned object into
        /// one list; errors give an empty or partial list.
        /// </summary>
        public ArrayList QueryProperties(string className)
        {
            ManagementObjectSearcher searcher;
            ArrayList properties = new ArrayList();
            try
            {
                searcher = new ManagementObjectSearcher(StringTable.GetString48() + className);
                foreach (ManagementObject item in searcher.Get())
                {
                    PropertyDataCollection itemProperties = item.Properties;
                    foreach (PropertyData property in itemProperties)
                    {
                        properties.Add(property);
                    }
                }
            }
            catch
            {
            }
            return properties;
        }
    }
}

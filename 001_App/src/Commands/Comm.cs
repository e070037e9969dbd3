/*
 * Defines small mutable value records for a device label, a transfer's progress, a device entry, a
 * log entry and a timestamped state, plus the text and binary round-trips each one needs.
 * DeviceLabel turns itself into one text line with ToString and reads it back with Parse, and its
 * file and stream methods put a DataHeader in front of that line. The other four structs write
 * their fields to an IRemoteSink in a fixed order, and their ReadFrom must read the same order
 * back. Their CompareTo methods are built on the struct's own < and > operators, and those
 * operators fall back to GetHashCode to break ties.
 */
using System;
using System.IO;
using System.Net;

using App.Protocol;
using App.Settings;
using App.Hardware;
using App.Remote;
using App.Resources2;
using App.Usb;

namespace App.Commands
{
        /// <summary>
        /// Holds a model string, a GpsFix version and a serial string. Because this is a struct,
        /// LoadFromFile, LoadFromStream and Parse change only the variable they are called on, not
        /// any copies of it.
        /// </summary>
        public struct DeviceLabel
        {
            private String azimuth;
            private GpsFix rcNumberString;
            private String currentcal;

        #region Accessors
            public String Model { get { return azimuth; } set { azimuth = value; } }

            public GpsFix Version { get { return rcNumberString; } set { rcNumberString = value; } }

            public String Serial { get { return currentcal; } set { currentcal = value; } }
        #endregion

            /// <summary>
            /// Opens the file read-only while still letting other readers share it, then hands the
            /// stream to LoadFromStream. Any failure to open or read returns false. The Close call
            /// sits after the catch, so it runs on both the success path and the failure path.
            /// </summary>
            public bool LoadFromFile(String fileName)
            {
                bool retValue = false;
                FileStream ReadStream = null;
                try
                {
                    ReadStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    retValue = LoadFromStream(ReadStream);
                }
                catch (Exception) {
                    retValue = false;
                }
                if (ReadStream != null) ReadStream.Close();
                return retValue;

            }
            public bool LoadFromStream(Stream ReadStream)
            {
                bool retValue = true;
                try
                {
                    // The FrameWriter wraps the caller's stream, so the header and the following
                    // string are read from the stream's current position onward.
                    FrameWriter mbr = new FrameWriter();
                    mbr.SetStream(ReadStream);

                    DataHeader gmsg = new DataHeader();
                    gmsg.ReadFrom(mbr);

                    // A header whose model is anything other than GuardusModel.GPS throws here,
                    // and the catch below turns that into a false result. When the model matches,
                    // the result is whatever Parse returns for the next string.
                    if (gmsg.GetModel() != GuardusModel.GPS)
                    {
                        throw new Exception(StringTable.EX_NOT_GPS_FILE());
                    }
                    retValue = Parse(mbr.ReadString());

                }
                catch (Exception )
                {
                    retValue = false;
                }
                return retValue;
            }

            /// <summary>
            /// OpenOrCreate followed by a seek to the end keeps any existing content and adds the
            /// new record after it, so repeated saves to one file add records instead of replacing
            /// the file.
            /// </summary>
            public bool SaveToFile(String fileName)
            {
                bool retValue = false;
                FileStream WriteStream = null;
                try
                {
                    WriteStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    WriteStream.Seek(0, SeekOrigin.End);
                    retValue = SaveToStream(WriteStream);
                }
                catch (Exception ) {
                    retValue = false;
                }
                if (WriteStream != null) WriteStream.Close();
                return retValue;

            }

            /// <summary>
            /// Writes a DataHeader with model GPS_Azimuth and a serial converted from the Model
            /// string. It then writes the ToString text as one line on the same stream. Any
            /// exception, including from the conversion, returns false.
            /// </summary>
            public bool SaveToStream(Stream WriteStream)
            {
                bool retValue = true;
                try
                {
                    FrameWriter mbr = new FrameWriter();
                    mbr.SetStream(WriteStream);
                    DataHeader gmsg = new DataHeader();
                    gmsg.SetModel(GuardusModel.GPS_Azimuth);
                    gmsg.SetSerial((DeviceSerial)Model);
                    gmsg.WriteTo(mbr);

                    // The writer is flushed so that the line reaches WriteStream before SaveToFile
                    // closes it. The writer is never closed here, so the underlying stream stays
                    // open for the caller.
                    StreamWriter writer = new StreamWriter(WriteStream);
                    writer.WriteLine(this.ToString());
                    writer.Flush();

                }
                catch
                {
                    retValue = false;
                }
                return retValue;
            }
            /// <summary>
            /// Fills the three fields from a line in the layout ToString produces. ToString ends
            /// every line with ';', so the split leaves an empty string as the last element, and
            /// Length - 2 picks the token just before that final ';'. A null string, a missing
            /// prefix or a missing marker all throw inside the try, and Parse then returns false.
            /// </summary>
            public bool Parse(String str)
            {
                bool retValue=false;
                try
                {
                    if (!str.StartsWith(StringTable.AZIMUTH_PREFIX()))
                    {
                        throw new Exception(StringTable.EX_NOT_AZIMUTH_STRING());
                    }

                    // The fields are assigned one after another. If a later step fails, the fields
                    // set before it keep their new values even though Parse returns false.
                    rcNumberString = new GpsFix();
                    int index;
                    String[] strSplit = str.Split(new char[] { ' ', ',', ';' });

                    azimuth = strSplit[0];
                    // The version text starts at the AZIMUTH_PREFIX_1 marker. If the marker is
                    // absent, IndexOf returns -1, Substring throws and Parse fails. The index out
                    // value is not used afterward.
                    rcNumberString.Parse(str.Substring(str.IndexOf(StringTable.AZIMUTH_PREFIX_1())), out index);

                    currentcal = strSplit[strSplit.Length - 2];

                    retValue = true;
                    
                }
                catch (Exception)
                {
                   retValue = false;
                }
                return retValue;
            }

            /// <summary>
            /// The layout is prefix, model, delimiter, version, calibration delimiter, serial, then
            /// the ';' terminator that Parse relies on. If anything throws, the exception message
            /// is returned in place of the record text.
            /// </summary>
            public override String ToString()
            {
                String string1;
                try 
	            {
                    string1 = StringTable.AZIMUTH_LINE_PREFIX();
                    string1 += azimuth;
                    string1 += StringTable.DIGIT_DELIMITER() + rcNumberString.ToString();
                    string1 += StringTable.AZIMUTH_CAL_DELIMITER() + currentcal;
                    string1 += ';';

	            }
	            catch (Exception e)
	            {
                    string1 =  e.Message;
	            }
	            return string1;
            }
        }
        
        /// <summary>
        /// Tracks one device transfer: its kind, name, status, creation time, a code, and progress
        /// as current out of maximum. Several members clamp progress so that current never passes
        /// maximum.
        /// </summary>
        public struct ProgressTracker : IPacketComparable, IComparable
        {
            private DeviceKind portType;
            private String deviceName;
            private IRemoteDevice status;
            private DateTime timeCreated;
            private ushort port;
            internal int maximum;
            internal int current;

            /// <summary>
            /// Percent is compared first, then elapsed time (the earlier creation is the longer
            /// one) only when the percents are equal, then the hash.
            /// </summary>
            public static bool operator >(ProgressTracker x, ProgressTracker y)
            {
                    bool returnValue = false;
                    if (x.Percent > y.Percent)
                    {
                        returnValue = true;
                    }
                    else if (x.Percent == y.Percent && x.Created < y.Created)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = (x.Percent == y.Percent && x.Created == y.Created && x.GetHashCode() > y.GetHashCode());
                    }
                    return returnValue;
            }

            /// <summary>
            /// Mirrors operator &gt;. For example, with both trackers at 50 percent, if x was
            /// created at 10:00 and y at 10:05, then x &gt; y and y &lt; x.
            /// </summary>
            public static bool operator <(ProgressTracker x, ProgressTracker y)
            {
                
                    bool returnValue = false;
                    if (x.Percent < y.Percent)
                    {
                        returnValue = true;
                    }
                    else if (x.Percent == y.Percent && x.Created > y.Created)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = (x.Percent == y.Percent && x.Created == y.Created && x.GetHashCode() < y.GetHashCode());
                    }
                    return returnValue;
            }

            #region Accessors
            public DeviceKind Kind { get { return portType; } set { portType = value; } }

            public String Name { get { return deviceName; } set { deviceName = value; } }

            public IRemoteDevice Status { get { return status; } set { status = value; } }

            public DateTime Created { get { return timeCreated; } }

            public ushort Code { get { return port; } set { port = value; } }

            /// <summary>
            /// The setter clamps to at least 1, so 0 or -3 become 1. Restart writes the field
            /// directly and skips this clamp.
            /// </summary>
            public int Maximum { get { return maximum; } set { maximum = Math.Max(1, value); } }

            /// <summary>
            /// Current is capped at Maximum but has no lower bound, so passing a negative value to
            /// Advance can push it below zero.
            /// </summary>
            public int Current { get { return current; } set { current = Math.Min(value, Maximum); } }

            /// <summary>
            /// Integer percentage of current over maximum. For example, current 37 with maximum 200
            /// gives 3700 / 200 = 18. The guard returns 0 when maximum is zero or negative, which
            /// can happen after Restart or in a default-initialised struct.
            /// </summary>
            public byte Percent
            {
                get
                {
                    byte retValue;
                    if (maximum <= 0)
                    {
                        retValue = 0;
                    }
                    else
                    {
                        retValue = (byte)((100 * current) / maximum);
                    }
                    return retValue;
                }
                // Converts a percentage back to a block count. For example, with maximum 250 and
                // value 40, current becomes 10000 / 100 = 100. Values above 100 are capped at
                // maximum. A zero maximum is first replaced by 100, so current then equals the
                // percentage.
                set
                {
                    if (maximum == 0)
                    {
                        maximum = 100;
                    }
                    current = Math.Min((maximum * value) / 100, maximum);
                }
            }

            /// <summary>
            /// The setter recomputes the creation time from the local clock, so after ReadFrom the
            /// elapsed time keeps growing from the value that was received.
            /// </summary>
            public TimeSpan Elapsed
            {
                get
                {
                    TimeSpan retTimespan;
                    retTimespan = DateTime.Now - timeCreated;
                    return retTimespan;
                }
                set
                {
                    timeCreated = new DateTime(DateTime.Now.Ticks - value.Ticks);
                }
            }

            /// <summary>
            /// For the remote and network kinds, Name must contain ':'. The host is the part before
            /// it, so "hostA:5000" gives "hostA". Without a ':', IndexOf returns -1 and Substring
            /// throws, and nothing here catches that. Every other kind reports the local machine's
            /// DNS host name.
            /// </summary>
            public String GetHostName
            {
                get
                {
                    String resultString;
                    switch (Kind)
                    {
                        case DeviceKind.RemoteI:
                        case DeviceKind.RemoteX:
                        case DeviceKind.Internet:
                        case DeviceKind.RemoteINET:
                        case DeviceKind.RemoteIModem:
                        case DeviceKind.RemoteISerialExternalModem:
                        case DeviceKind.RemoteiISP:
                            resultString = Name.Substring(0, Name.IndexOf(':'));
                            break;
                        case DeviceKind.Palm:
                        case DeviceKind.DownloadIUSB:
                        case DeviceKind.DownloadISerial:
                        case DeviceKind.RemoteiSerialOnPC:
                        case DeviceKind.CollectorUSB:
                        default:
                            resultString = System.Net.Dns.GetHostName();
                            break;
                    }
                    return resultString;
                }
            }

            /// <summary>
            /// Parses the whole name as a number if it can. Otherwise it scans back over the
            /// trailing digits: for "COM12" the loop stops at 'M' (index 2) and parses "12". A name
            /// with no trailing digits, a null name, or digits that overflow an int all end in the
            /// catch and give 0.
            /// </summary>
            public int NumericId
            {
                get
                {
                    int retValue;
                    try
                    {
                        if (!int.TryParse(deviceName, out retValue))
                        {
                            int i = deviceName.Length - 1;
                            while ((i > 0) && (Char.IsDigit(deviceName[i])))
                                i--;
                            retValue = int.Parse(deviceName.Substring(i + 1, deviceName.Length - i - 1));
                        }
                    }
                    catch (Exception )
                    {
                        retValue = 0;
                    }
                    return retValue;
                }
            }
            #endregion
            /// <summary>
            /// Starts with maximum 100, so Percent equals current at first. A struct created with
            /// default(ProgressTracker) skips this constructor and has maximum 0 and a null name.
            /// </summary>
            public ProgressTracker(DeviceKind portType)
            {
                this.portType = portType;
                this.deviceName = StringTable.GetString11();
                this.status = IRemoteDevice.Idle;
                this.timeCreated = DateTime.Now;
                this.port = 0;
                this.current = 0;
                this.maximum = 100;
            }

            public void SetCurrent(int total)
            {
                Current = total;
            }

            /// <summary>
            /// Advance and Increment both go through the Current setter, so repeated calls stop at
            /// Maximum rather than going past it.
            /// </summary>
            public void Advance(int value)
            {
                Current = Current + value;
            }

            public void Increment()
            {
                Current = Current + 1;
            }

            public void Reset()
            {
                Restart(100);
            }

            /// <summary>
            /// Starts a new run of the given size: status back to Idle, current to 0, and Created
            /// to now, so Elapsed restarts. Kind, Name and Code are kept.
            /// </summary>
            public void Restart(int blocks)
            {
                maximum = blocks;
                status = IRemoteDevice.Idle;
                current = 0;
                timeCreated = DateTime.Now;
            }

            /// <summary>
            /// Clear also resets the kind and name, which makes IsInvalid true through the
            /// Undefined kind.
            /// </summary>
            public void Clear()
            {
                portType = DeviceKind.Undefined;
                deviceName = StringTable.GetString11();
                Restart(100);
            }

            public bool IsInvalid()
            {
                bool retValue = false;
                retValue |= (portType == DeviceKind.Undefined);
                retValue |= (deviceName == null || deviceName.Length == 0);
                return retValue;
            }

            /// <summary>
            /// Name.ToString() throws on a null name, and this method does not catch it.
            /// </summary>
            public override String ToString()
            {
                return String.Format(StringTable.USB_FORMAT_STRING(), Kind.ToString(), Name.ToString(), Status.ToString(),
                        Percent.ToString(), Elapsed.ToString(), Code);
            }

            /// <summary>
            /// Mixes in timeCreated and current, so the hash changes whenever progress moves or
            /// Restart runs. A null name throws inside the try and gives 0. The comparison
            /// operators use this hash only as their last tie-breaker.
            /// </summary>
            public override int GetHashCode()
            {
                int retValue = 0;
                try
                {
                    retValue = portType.GetHashCode();
                    retValue ^= deviceName.GetHashCode();
                    retValue ^= status.GetHashCode();
                    retValue ^= timeCreated.GetHashCode();
                    retValue ^= port.GetHashCode();
                    retValue ^= maximum.GetHashCode();
                    retValue ^= current.GetHashCode();
                }
                catch (Exception)
                {
                    retValue = 0;
                }
                return retValue;
            }

            /// <summary>
            /// A non-tracker, or a tracker with a different Status, gives -1 whichever side the
            /// call is made from. Percent and creation order only decide the result between
            /// trackers that share a Status.
            /// </summary>
            public int CompareTo(object obj)
            {
                int retValue;
                if (!(obj is ProgressTracker))
                {
                    retValue = -1;
                }
                else if (this.Status != ((ProgressTracker)obj).Status)
                {
                    retValue = -1;
                }
                else if (this < ((ProgressTracker)obj))
                {
                    retValue = -1;
                }
                else if (this > ((ProgressTracker)obj))
                {
                    retValue = 1;
                }
                else
                {
                    retValue = 0;
                }
                return retValue;
            }

            /// <summary>
            /// Sends kind, name, status, the percent byte and the elapsed time. Code, Maximum and
            /// the exact Current are not sent, so the receiver only gets whole-percent precision.
            /// </summary>
            public void WriteTo(IRemoteSink writer)
            {
                writer.Write((UInt16)Kind);
                writer.Write(Name);
                writer.Write((byte)Status);
                writer.Write(Percent);
                writer.Write(Elapsed);
            }

            /// <summary>
            /// Reads fields in the same order WriteTo writes them. The Percent setter scales the
            /// received byte into this struct's existing maximum: 40 percent becomes 40 of 100, or
            /// 100 of 250. Code keeps its previous value.
            /// </summary>
            public void ReadFrom(IRemoteSink reader)
            {
                portType = (DeviceKind)reader.ReadUInt16();
                deviceName = reader.ReadString();
                status = (IRemoteDevice)reader.ReadByte();
                Percent = reader.ReadByte();
                Elapsed = reader.ReadTimeSpan();
            }
        }

        /// <summary>
        /// Describes a device entry: kind, name, status, an enabled flag and a description.
        /// Equality and hashing cover every field except Enabled.
        /// </summary>
        public struct ItemRecord : IPacketComparable, IComparable
        {
            private DeviceKind portType;
            private string deviceName;
            private IRemoteDevice isBusy;
            private bool enableFlowControl;
            private string oid;

            #region Accessors
            public DeviceKind Kind { get { return portType; } set { portType = value; } }

            public string Name { get { return deviceName; } set { deviceName = value; } }

            /// <summary>
            /// Same trailing-digit rule as ProgressTracker.NumericId: "COM12" gives 12, and a name
            /// with no digits or a null name gives 0.
            /// </summary>
            public int NumericId
            {
                get
                {
                    int retValue;
                    try
                    {
                        if (!int.TryParse(deviceName, out retValue))
                        {
                            int i = deviceName.Length - 1;
                            while ((i > 0) && (Char.IsDigit(deviceName[i])))
                                i--;
                            retValue = int.Parse(deviceName.Substring(i + 1, deviceName.Length - i - 1));
                        }
                    }
                    catch (Exception )
                    {
                        retValue = 0;
                    }
                    return retValue;
                }
            }

            public IRemoteDevice Status { get { return isBusy; } set { isBusy = value; } }

            public bool Enabled { get { return enableFlowControl; } set { enableFlowControl = value; } }

            public string Description { get { return oid; } set { oid = value; } }
            #endregion

            public void ResetStatus()
            {
                isBusy = IRemoteDevice.Idle;
            }

            /// <summary>
            /// Clear leaves Enabled and Description as they were.
            /// </summary>
            public void Clear()
            {
                portType = DeviceKind.Undefined;
                deviceName = StringTable.GetString11();
                this.ResetStatus();
            }

            public bool IsInvalid()
            {
                bool retValue = false;
                retValue |= (portType == DeviceKind.Undefined);
                retValue |= (deviceName == null || deviceName.Length == 0);
                return retValue;
            }

            public override string ToString()
            {
                return String.Format(StringTable.REMOTE_I_PORT_TYPE() + Kind.ToString() + StringTable.REMOTE_I_DEVICE_NAME() + Name +
                        StringTable.REMOTE_I_IS_BUSY() + Status.ToString() + StringTable.REMOTE_I_ENABLE_FLOW_CONTROL() + Enabled.ToString() +
                        StringTable.REMOTE_I_OID() + Description);
            }

            /// <summary>
            /// After the null and type checks, Equals uses operator ==, so it also ignores Enabled.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (!(obj is ItemRecord))
                {
                    return false;
                }
                else
                {
                    return this == (ItemRecord)obj;
                }
            }

            /// <summary>
            /// Leaves out Enabled, as operator == does, so any two records that == calls equal also
            /// produce the same hash. A null name or description throws and gives 0.
            /// </summary>
            public override int GetHashCode()
            {
                int retValue = 0;

                try
                {
                    retValue  = portType.GetHashCode();
                    retValue ^= deviceName.GetHashCode();
                    retValue ^= isBusy.GetHashCode();
                    retValue ^= oid.GetHashCode();
                }
                catch (Exception)
                {
                    retValue = 0;
                }
			    return retValue;
            }

            /// <summary>
            /// Orders records by their hash values alone through the operators below. Two different
            /// records whose hashes happen to match compare as 0.
            /// </summary>
            public int CompareTo(object obj)
            {
                int retValue;
                if (!(obj is ItemRecord))
                {
                    retValue = -1;
                }
                else if (this < ((ItemRecord)obj))
                {
                    retValue = -1;
                }
                else if (this > (ItemRecord)obj)
                {
                    retValue = 1;
                }
                else
                {
                    retValue = 0;
                }
                return retValue;
            }

            /// <summary>
            /// These operators compare hashes only, which gives a consistent order but says nothing
            /// about kind, name or status.
            /// </summary>
            public static bool operator <(ItemRecord x, ItemRecord y)
            {
                return (x.GetHashCode() < y.GetHashCode());
            }

            public static bool operator >(ItemRecord x, ItemRecord y)
            {
                return (x.GetHashCode() > y.GetHashCode());
            }

            /// <summary>
            /// Strings are compared with string ==, which compares their contents. Status must
            /// match too, so the same device in different states counts as unequal.
            /// </summary>
            public static bool operator ==(ItemRecord x, ItemRecord y)
            {
                bool retValue = true;
                try
                {
                    retValue &= (x.Kind == y.Kind);
                    retValue &= x.Name == y.Name;
                    retValue &= (x.Status == y.Status);
                    retValue &= x.Description == y.Description;
                }
                catch (Exception )
                {
                    retValue = false;
                }
                return retValue;
            }

            public static bool operator !=(ItemRecord x, ItemRecord y)
            {
                return !(x == y);
            }

            /// <summary>
            /// The field order here is the wire format, and ReadFrom below must read in exactly
            /// this order.
            /// </summary>
            public void WriteTo(IRemoteSink writer)
            {
                writer.Write((UInt16)Kind);
                writer.Write(Name);
                writer.Write((byte)Status);
                writer.Write(Enabled);
                writer.Write(Description);
            }

            public void ReadFrom(IRemoteSink reader)
            {
                this.Kind = (DeviceKind)reader.ReadUInt16();
                this.Name = reader.ReadString();
                this.Status = (IRemoteDevice)reader.ReadByte();
                this.Enabled = reader.ReadBoolean();
                this.Description = reader.ReadString();
            }
        }

        /// <summary>
        /// One log entry: kind, name, timestamp, signal category, a DeviceSerial payload, a
        /// duration and a note.
        /// </summary>
        public struct LogEntry : IPacketComparable, IComparable
        {
            private DeviceKind portType;
            private String oid;
            private DateTime myTime;
            private Signal state;
            private DeviceSerial payload;
            private TimeSpan timespan;
            private String string2;

        #region Accessors
            public DeviceKind Kind { get { return portType; } set { portType = value; } }

            public String Name { get { return oid; } set { oid = value; } }

            public DateTime Timestamp { get { return myTime; } set { myTime = value; } }

            public Signal Category { get { return state; } set { state = value; } }

            public DeviceSerial Payload { get { return payload; } set { payload = value; } }

            public TimeSpan Duration { get { return timespan; } set { timespan = value; } }

            public String Note { get { return string2; } set { string2 = value; } }
        #endregion

            /// <summary>
            /// Clears everything except Kind and Name. Setting Timestamp to MinValue makes
            /// IsInvalid true until a real time is assigned.
            /// </summary>
            public void Reset()
            {
                myTime = DateTime.MinValue;
                state = Signal.NotStarted;
                payload.Clear();
                timespan = TimeSpan.Zero;
                string2 = StringTable.GetString11();
            }

            public void Clear()
            {
                portType = DeviceKind.Undefined;
                oid = StringTable.GetString11();
                Reset();
            }

            /// <summary>
            /// An entry is invalid if any one of three things holds: its kind is Undefined, its
            /// name still equals the default string that Clear assigns, or its timestamp is
            /// MinValue.
            /// </summary>
            public bool IsInvalid()
            {
                bool retValue = false;
                retValue |= (portType == DeviceKind.Undefined);
                retValue |= (oid == StringTable.GetString11());
                retValue |= (myTime == DateTime.MinValue);
                return retValue;
            }

            /// <summary>
            /// A null Note throws on ToString(), and the catch then returns the exception message
            /// in place of the formatted entry.
            /// </summary>
            public override String ToString()
            {
                String resultString;
                try
                {
                    resultString = String.Format(
                            StringTable.DOWNLOAD_STRING_FORMAT(),
                            Kind.ToString(), 
                            Name, 
                            Timestamp.ToString(), 
                            Category.ToString(), 
                            Payload.Format('f'), 
                            Duration.ToString(), 
                            Note.ToString());
                }
                catch (Exception e)
                {
                    resultString = e.Message;
                }
                return resultString;
            }

            public override int GetHashCode()
            {
                int retValue = 0;
                try
                {
                    retValue = portType.GetHashCode();
                    retValue ^= oid.GetHashCode();
                    retValue ^= myTime.GetHashCode();
                    retValue ^= state.GetHashCode();
                    retValue ^= payload.GetHashCode();
                    retValue ^= timespan.GetHashCode();
                    retValue ^= string2.GetHashCode();
                }
                catch (Exception )
                {
                    retValue = 0;
                }
                return retValue;
            }

            /// <summary>
            /// CompareTo checks &lt; first, so whenever both operators are true the result is -1.
            /// </summary>
            public int CompareTo(object obj)
            {
                int retValue;
                if (!(obj is LogEntry))
                {
                    retValue = -1;
                }
                else if (this < ((LogEntry)obj))
                {
                    retValue = -1;
                }
                else if (this > (LogEntry)obj)
                {
                    retValue = 1;
                }
                else
                {
                    retValue = 0;
                }
                return retValue;
            }

            /// <summary>
            /// The payload writes its own bytes between Category and Duration, so ReadFrom must
            /// call payload.ReadFrom at the same point.
            /// </summary>
            public void WriteTo(IRemoteSink writer)
            {
                writer.Write((UInt16)Kind);
                writer.Write(Name);
                writer.Write(Timestamp);
                writer.Write((byte)Category);
                Payload.WriteTo(writer);
                writer.Write(Duration);
                writer.Write(Note);
            }

            public void ReadFrom(IRemoteSink reader)
            {
                Kind = (DeviceKind)reader.ReadUInt16();
                Name = reader.ReadString();
                Timestamp = reader.ReadDateTime();
                Category = (Signal)reader.ReadByte();
                // Reads into the backing field rather than through the Payload property. If
                // DeviceSerial is a value type, a call made through the getter would fill only a
                // copy.
                payload.ReadFrom(reader);
                Duration = reader.ReadTimeSpan();
                Note = reader.ReadString();
            }

            /// <summary>
            /// Duration is checked whenever Timestamp is not greater, including when it is earlier.
            /// Example: x at 10:00 lasting 5 minutes and y at 11:00 lasting 1 minute make both x
            /// &gt; y (by duration) and x &lt; y (by timestamp) true, so CompareTo returns -1 in
            /// both directions.
            /// </summary>
            public static bool operator >(LogEntry x, LogEntry y)
            {
                    bool returnValue = false;
                    if (x.Timestamp > y.Timestamp)
                    {
                        returnValue = true;
                    }
                    else if (x.Duration > y.Duration)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = x.GetHashCode() > y.GetHashCode();
                    }

                    return returnValue;
            }

            /// <summary>
            /// Mirror of operator &gt;: an earlier timestamp, then a shorter duration, then a
            /// smaller hash.
            /// </summary>
            public static bool operator <(LogEntry x, LogEntry y)
            {
                
                    bool returnValue = false;
                    if (x.Timestamp < y.Timestamp)
                    {
                        returnValue = true;
                    }
                    else if (x.Duration < y.Duration)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = x.GetHashCode() < y.GetHashCode();
                    }

                    return returnValue;
            }
        }

        /// <summary>
        /// A timestamped state tied to a device kind. Its category is taken from the payload rather
        /// than stored separately.
        /// </summary>
        public struct StateRecord : IPacketComparable, IComparable
        {
            private DeviceKind portType;
            private DateTime myTime;
            private DeviceSerial azimuthRcNumber;

            #region Accessors
            public DeviceKind Kind { get { return portType; } set { portType = value; } }

            public DateTime Timestamp { get { return myTime; } set { myTime = value; } }

            public DeviceSerial Payload { get { return azimuthRcNumber; } set { azimuthRcNumber = value; } }

            /// <summary>
            /// Category is derived from the payload's family each time it is read, so it is never
            /// serialized on its own.
            /// </summary>
            public Signal Category { get { return (Signal)azimuthRcNumber.GetFamily(); } }
            #endregion

            public override String ToString()
            {
                return String.Format(StringTable.TIME_MESSAGE_AZIMUTH_STRING_FORMAT(), Payload.Format('F'), Kind.ToString(), Timestamp.ToString());
            }

            public override int GetHashCode()
            {
                int retValue = 0;
                try
                {
                    retValue = portType.GetHashCode();
                    retValue ^= myTime.GetHashCode();
                    retValue ^= azimuthRcNumber.GetHashCode();
                }
                catch (Exception )
                {
                    retValue = 0;
                }
                return retValue;
            }

            public int CompareTo(object obj)
            {
                int retValue;
                if (!(obj is StateRecord))
                {
                    retValue = -1;
                }
                else if (this < ((StateRecord)obj))
                {
                    retValue = -1;
                }
                else if (this > (StateRecord)obj)
                {
                    retValue = 1;
                }
                else
                {
                    retValue = 0;
                }
                return retValue;
            }

            /// <summary>
            /// Here the payload comes first, before Kind and Timestamp, which is a different order
            /// from LogEntry. ReadFrom follows this order.
            /// </summary>
            public void WriteTo(IRemoteSink writer)
            {
                Payload.WriteTo(writer);
                writer.Write((UInt16)Kind);
                writer.Write(Timestamp);
            }

            public void ReadFrom(IRemoteSink reader)
            {
                azimuthRcNumber.ReadFrom(reader);
                Kind = (DeviceKind)reader.ReadUInt16();
                Timestamp = reader.ReadDateTime();
            }

            /// <summary>
            /// The hash fallback runs whenever Timestamp is not strictly greater. So an older
            /// record with a larger hash makes both x &gt; y and x &lt; y true, and CompareTo,
            /// which checks &lt; first, returns -1.
            /// </summary>
            public static bool operator >(StateRecord x, StateRecord y)
            {
                
                    bool returnValue = false;
                    if (x.Timestamp > y.Timestamp)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = (x.GetHashCode() > y.GetHashCode());
                    }
                    return returnValue;
            }

            public static bool operator <(StateRecord x, StateRecord y)
            {
                
                    bool returnValue = false;
                    if (x.Timestamp < y.Timestamp)
                    {
                        returnValue = true;
                    }
                    else
                    {
                        returnValue = x.GetHashCode() < y.GetHashCode();
                    }
                    return returnValue;
            }
        }
}

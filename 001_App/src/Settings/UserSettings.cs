using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Devices;
using App.Monitoring;
using App.Protocol;
using App.Remote;
using App.Resources2;
using App.Usb;

namespace App.Settings
{
 /// <summary>
 /// Profile for one device connection, held in memory and read or written as a binary record by
 /// Serialize.
 /// </summary>
 public class UserSettings
 {
  private ushort kind;
  private byte level;
  private byte tier;
  private byte rank;
  private ushort pageSize;
  private ushort timeout;
  private byte flags;
  private uint maxSize;
  private uint minSize;
  private string title;
  private string author;
  private string note;
  private string footer;
  private string summary;
  private ModemType profile;
  private int overrideId;
  private StandardKind mode;
  private Direction category;
  private bool enabled;
  private ushort minWidth;
  private ushort maxWidth;
  private bool showHeader;
  private bool showFooter;
  private bool allowEdit;
  private bool autoSave;
  private ConnectionStandard priority;
  private string label;

  public static byte FormatVersion()
  {
   return 1;
  }

  public bool HasKindGame()
  {
   return GetKind() == MonitorCommand.Game;
  }

  public MonitorCommand GetKind()
  {
   return (MonitorCommand)kind;
  }

  public void SetKind(MonitorCommand value)
  {
   kind = (ushort)value;
  }

  public byte GetLevel()
  {
   return level;
  }

  public void SetLevel(byte value)
  {
   level = value;
  }

  public byte GetTier()
  {
   return tier;
  }

  public void SetTier(byte value)
  {
   tier = value;
  }

  public byte GetRank()
  {
   return rank;
  }

  public void SetRank(byte value)
  {
   rank = value;
  }

  public ushort GetPageSize()
  {
   // The stored value is 334 times the public one; getter divides and setter multiplies. The
   // default 3340 reads back as 10, and a setter value above 196 overflows the ushort.
   return (ushort)((int)pageSize / 334);
  }

  public void SetPageSize(ushort value)
  {
   pageSize = (ushort)((int)value * 334);
  }

  public ushort GetTimeout()
  {
   return timeout;
  }

  public void SetTimeout(ushort value)
  {
   timeout = value;
  }

  public bool IsFlagSet()
  {
   return (flags & 1) == 1;
  }

  public void SetFlag(bool value)
  {
   // Only bit 0 of flags is changed here; other bits keep their value.
   flags = (byte)(value ? flags | 1 : flags & ~1);
  }

  public uint GetMaxSize()
  {
   return maxSize;
  }

  public void SetMaxSize(uint value)
  {
   maxSize = value;
  }

  public uint GetMinSize()
  {
   return minSize;
  }

  public void SetMinSize(uint value)
  {
   minSize = value;
  }

  public string GetTitle()
  {
   return title;
  }

  public void SetTitle(string value)
  {
   title = value;
  }

  public string GetAuthor()
  {
   return author;
  }

  public void SetAuthor(string value)
  {
   author = value;
  }

  public string GetNote()
  {
   return note;
  }

  public void SetNote(string value)
  {
   note = value;
  }

  public string GetFooter()
  {
   return footer;
  }

  public void SetFooter(string value)
  {
   footer = value;
  }

  public string GetSummary()
  {
   return summary;
  }

  public void SetSummary(string value)
  {
   summary = value;
  }

  public ModemType GetProfile()
  {
   return profile;
  }

  public void SetProfile(ModemType value)
  {
   profile = value;
  }

  public int GetOverrideId()
  {
   return overrideId;
  }

  public void SetOverrideId(int value)
  {
   overrideId = value;
  }

  public StandardKind GetMode()
  {
   return mode;
  }

  public void SetMode(StandardKind value)
  {
   mode = value;
  }

  public Direction GetCategory()
  {
   return category;
  }

  public void SetCategory(Direction value)
  {
   category = value;
  }

  public BaudRate FindGrade()
  {
   // Throws KeyNotFoundException if tier is not a key of gradeTable, for example after a record
   // with another tier byte is read.
   return gradeTable[tier];
  }

  public void ApplyGrade(BaudRate value)
  {
   // Relies on the table's insertion order (keys 95 down to 0, rates rising). tier ends as the
   // last key whose rate is not above value. With value Baud9600 the loop stops at Baud14400 and
   // tier is 11. If even Baud1200 is above value, tier is left unchanged.
   foreach (byte key in gradeTable.Keys)
   {
    if ((int)gradeTable[key] > (int)value)
     break;

    tier = key;
   }
  }

  public bool GetEnabled()
  {
   return enabled;
  }

  public void SetEnabled(bool value)
  {
   enabled = value;
  }

  public ushort GetMinWidth()
  {
   return minWidth;
  }

  public void SetMinWidth(ushort value)
  {
   minWidth = value;
  }

  public ushort GetMaxWidth()
  {
   return maxWidth;
  }

  public void SetMaxWidth(ushort value)
  {
   maxWidth = value;
  }

  public bool GetShowHeader()
  {
   return showHeader;
  }

  public void SetShowHeader(bool value)
  {
   showHeader = value;
  }

  public bool GetShowFooter()
  {
   return showFooter;
  }

  public void SetShowFooter(bool value)
  {
   showFooter = value;
  }

  public bool GetAllowEdit()
  {
   return allowEdit;
  }

  public void SetAllowEdit(bool value)
  {
   allowEdit = value;
  }

  public bool GetAutoSave()
  {
   return autoSave;
  }

  public void SetAutoSave(bool value)
  {
   autoSave = value;
  }

  public ConnectionStandard GetPriority()
  {
   return priority;
  }

  public void SetPriority(ConnectionStandard value)
  {
   priority = value;
  }

  public string GetLabel()
  {
   return label;
  }

  public void SetLabel(string value)
  {
   label = value;
  }

  public UserSettings()
  {
   ResetDefaults();
  }

  /// <summary>
  /// Any exception while copying makes the result null. An OverrideId of -1 and widths of 0 are
  /// sent as absent, and every other field is marked present.
  /// </summary>
  public static explicit operator DeviceConfigurator.SettingsSnapshot(UserSettings settings)
  {
   DeviceConfigurator.SettingsSnapshot result = new DeviceConfigurator.SettingsSnapshot();
   try
   {
    if (settings.GetOverrideId() != -1)
    {
     result.HasOverrideId = true;
     result.OverrideId = settings.GetOverrideId();
    }
    else
     result.HasOverrideId = false;

    result.HasMode = true;
    result.Mode = settings.GetMode();
    result.HasCategory = true;
    result.Category = settings.GetCategory();
    result.HasEnabled = true;
    result.Enabled = settings.GetEnabled();
    if (settings.GetMinWidth() > 0)
    {
     result.HasMinWidth = true;
     result.MinWidth = settings.GetMinWidth();
    }
    else
     result.HasMinWidth = false;
    if (settings.GetMaxWidth() > 0)
    {
     result.HasMaxWidth = true;
     result.MaxWidth = settings.GetMaxWidth();
    }
    else
     result.HasMaxWidth = false;
    result.HasShowHeader = true;
    result.ShowHeader = settings.GetShowHeader();
    result.HasShowFooter = true;
    result.ShowFooter = settings.GetShowFooter();
    result.HasAllowEdit = true;
    result.AllowEdit = settings.GetAllowEdit();
    result.HasAutoSave = true;
    result.AutoSave = settings.GetAutoSave();
    result.HasPriority = true;
    result.Priority = settings.GetPriority();
    result.HasLabel = true;
    result.Label = settings.GetLabel();
   }
   catch (Exception)
   {
    result = null;
   }
   return result;
  }


  public void ResolveSettings()
  {
   DeviceConfigurator configurator = new DeviceConfigurator();
   // The snapshot is taken before the note may be filled in below, so it reflects the settings as
   // they were on entry.
   DeviceConfigurator.SettingsSnapshot snapshot = (DeviceConfigurator.SettingsSnapshot) this;
   // An empty or null note falls back to the default modem name, so FindDevice and ParseModemType
   // always get a name.
   if (GetNote() == null || GetNote().Length == 0)
    SetNote(DeviceConfigurator.GetModemName(ModemType.Default));

   IDeviceInfo device = DeviceConfigurator.FindDevice(GetNote());
   profile = DeviceConfigurator.ParseModemType(GetNote());

   // ApplySettings writes title and author directly through out parameters.
   configurator.ApplySettings(device, snapshot, GetFooter(), out title, out author);
  }

  /// <summary>
  /// One method both reads and writes the record, so field order is defined once. Reading or
  /// writing every field in this order keeps the two directions matched. Returns false on failure,
  /// except that a failure after kind is read as something other than 5885 still returns true from
  /// the catch.
  /// </summary>
  public bool Serialize(Stream stream, bool reading)
  {
   bool result;
   try
   {
    if (!BinaryIo.Transfer(ref kind, stream, reading))
     throw new Exception(StringTable.GetString1058());

    // 5885 is the record marker. A profile whose kind was never set (0 after ResetDefaults) cannot
    // be written either.
    if (kind != 5885)
     throw new Exception(StringTable.GetString1058());

    byte titleOffset;
    byte titleLength;
    byte authorOffset;
    byte authorLength;
    byte noteOffset;
    byte noteLength;
    byte footerOffset;
    byte footerLength;
    byte summaryOffset;
    byte summaryLength;
    // The fixed header is 28 bytes: 2 kind, 3 bytes, 2 pageSize, 2 timeout, 4 title/author bytes,
    // flags, 6 more offset/length bytes, 4 maxSize, 4 minSize. The text follows in order.
    byte headerSize = 28;
    if (reading)
    {
     titleOffset = headerSize;
     titleLength = 0;

     authorOffset = headerSize;
     authorLength = 0;

     noteOffset = headerSize;
     noteLength = 0;

     footerOffset = headerSize;
     footerLength = 0;

     summaryOffset = headerSize;
     summaryLength = 0;
    }
    else
    {
     titleOffset = headerSize;
     // Lengths are encoded byte counts, with text cut at a character boundary to fit 255 bytes.
     // Offsets wrap once the total passes 255. Example: title 10 and author 5 put authorOffset at
     // 38 and noteOffset at 43.
     titleLength = title != null ? (byte)EncodeField(title).Length : (byte)0;

     authorOffset = (byte)(titleOffset + titleLength);
     authorLength = author != null ? (byte)EncodeField(author).Length : (byte)0;

     noteOffset = (byte)(authorOffset + authorLength);
     noteLength = note != null ? (byte)EncodeField(note).Length : (byte)0;

     footerOffset = (byte)(noteOffset + noteLength);
     footerLength = footer != null ? (byte)EncodeField(footer).Length : (byte)0;

     summaryOffset = (byte)(footerOffset + footerLength);
     summaryLength = summary != null ? (byte)EncodeField(summary).Length : (byte)0;
    }
    if (!BinaryIo.Transfer(ref level, stream, reading))
     throw new Exception(StringTable.GetString1059());

    if (!BinaryIo.Transfer(ref tier, stream, reading))
     throw new Exception(StringTable.GetString1060());

    if (!BinaryIo.Transfer(ref rank, stream, reading))
     throw new Exception(StringTable.GetString1061());

    if (!BinaryIo.Transfer(ref pageSize, stream, reading))
     throw new Exception(StringTable.GetString1062());

    if (!BinaryIo.Transfer(ref timeout, stream, reading))
     throw new Exception(StringTable.GetString1063());

    if (!BinaryIo.Transfer(ref titleOffset, stream, reading))
     throw new Exception(StringTable.GetString1064());

    if (!BinaryIo.Transfer(ref titleLength, stream, reading))
     throw new Exception(StringTable.GetString1065());

    if (!BinaryIo.Transfer(ref authorOffset, stream, reading))
     throw new Exception(StringTable.GetString1066());

    if (!BinaryIo.Transfer(ref authorLength, stream, reading))
     throw new Exception(StringTable.GetString1067());

    if (!BinaryIo.Transfer(ref flags, stream, reading))
     throw new Exception(StringTable.GetString1068());

    if (!BinaryIo.Transfer(ref noteOffset, stream, reading))
     throw new Exception(StringTable.GetString1069());

    if (!BinaryIo.Transfer(ref noteLength, stream, reading))
     throw new Exception(StringTable.GetString1070());

    if (!BinaryIo.Transfer(ref footerOffset, stream, reading))
     throw new Exception(StringTable.GetString1071());

    if (!BinaryIo.Transfer(ref footerLength, stream, reading))
     throw new Exception(StringTable.GetString1072());

    if (!BinaryIo.Transfer(ref summaryOffset, stream, reading))
     throw new Exception(StringTable.GetString1073());

    if (!BinaryIo.Transfer(ref summaryLength, stream, reading))
     throw new Exception(StringTable.GetString1074());

    if (!BinaryIo.Transfer(ref maxSize, stream, reading))
     throw new Exception(StringTable.GetString1075());

    if (!BinaryIo.Transfer(ref minSize, stream, reading))
     throw new Exception(StringTable.GetString1076());

    // On read the stored offsets are ignored; the strings are taken one after another right after
    // the header, using only the lengths.
    if (reading)
    {
     // 255 bytes is enough for any single length, since each is one byte.
     byte[] buffer = new byte[byte.MaxValue];
     if ((int)stream.Read(buffer, 0, (int)titleLength) != (int)titleLength)
      throw new Exception(StringTable.GetString1077());

     title = Encoding.Default.GetString(buffer, 0, (int)titleLength);
     if ((int)stream.Read(buffer, 0, (int)authorLength) != (int)authorLength)
      throw new Exception(StringTable.GetString1078());

     author = Encoding.Default.GetString(buffer, 0, (int)authorLength);
     if ((int)stream.Read(buffer, 0, (int)noteLength) != (int)noteLength)
      throw new Exception(StringTable.GetString1079());

     note = Encoding.Default.GetString(buffer, 0, (int)noteLength);
     if ((int)stream.Read(buffer, 0, (int)footerLength) != (int)footerLength)
      throw new Exception(StringTable.GetString1080());

     footer = Encoding.Default.GetString(buffer, 0, (int)footerLength);
     if ((int)stream.Read(buffer, 0, (int)summaryLength) != (int)summaryLength)
      throw new Exception(StringTable.GetString1081());

     summary = Encoding.Default.GetString(buffer, 0, (int)summaryLength);
     DeviceConfigurator configurator = new DeviceConfigurator();
     DeviceConfigurator.SettingsSnapshot snapshot;
     IDeviceInfo device = DeviceConfigurator.FindDevice(GetNote());
     // An unknown device name falls back to an empty profile and the default modem type, so
     // LoadSettings still runs.
     if (device == null)
     {
      device = new EmptyProfile();
      profile = ModemType.Default;
     }
     else
      profile = DeviceConfigurator.ParseModemType(GetNote());
     configurator.LoadSettings(device, GetTitle(), GetAuthor(), GetFooter(), out snapshot);
     // Absent snapshot fields get fixed defaults: -1 override, 0 widths, false flags, Auto
     // priority, null label.
     SetOverrideId(snapshot.HasOverrideId ? snapshot.OverrideId : -1);
     SetMode(snapshot.HasMode ? snapshot.Mode : StandardKind.Default);
     SetCategory(snapshot.HasCategory ? snapshot.Category : Direction.Both);
     SetEnabled(snapshot.HasEnabled ? snapshot.Enabled : false);
     int minWidthValue;
     if (!snapshot.HasMinWidth)
      minWidthValue = 0;
     else
      minWidthValue = snapshot.MinWidth;

     SetMinWidth((ushort)minWidthValue);
     int maxWidthValue;
     if (!snapshot.HasMaxWidth)
      maxWidthValue = 0;
     else
      maxWidthValue = snapshot.MaxWidth;

     SetMaxWidth((ushort)maxWidthValue);
     SetShowHeader(snapshot.HasShowHeader ? snapshot.ShowHeader : false);
     SetShowFooter(snapshot.HasShowFooter ? snapshot.ShowFooter : false);
     SetAllowEdit(snapshot.HasAllowEdit ? snapshot.AllowEdit : false);
     SetAutoSave(snapshot.HasAutoSave ? snapshot.AutoSave : false);
     SetPriority(snapshot.HasPriority ? snapshot.Priority : ConnectionStandard.Auto);
     SetLabel(snapshot.HasLabel ? snapshot.Label : null);
     result = true;
    }
    else
    {
     // The encoded text is written with the byte count stored as its length.
     if (title != null)
      stream.Write(EncodeField(title), 0, (int)titleLength);

     if (author != null)
      stream.Write(EncodeField(author), 0, (int)authorLength);

     if (note != null)
      stream.Write(EncodeField(note), 0, (int)noteLength);

     if (footer != null)
      stream.Write(EncodeField(footer), 0, (int)footerLength);

     if (summary != null)
      stream.Write(EncodeField(summary), 0, (int)summaryLength);

     result = true;
    }
   }
   catch (Exception)
   {
    result = kind != 5885;
   }
   return result;
  }

  private static byte[] EncodeField(string value)
  {
   if (value == null)
    return new byte[0];
   int count = value.Length;
   byte[] bytes = Encoding.Default.GetBytes(value);
   while (bytes.Length > byte.MaxValue)
   {
    count--;
    if (count > 0 && char.IsHighSurrogate(value[count - 1]))
     count--;
    bytes = Encoding.Default.GetBytes(value.Substring(0, count));
   }
   return bytes;
  }

  /// <summary>
  /// The checksum covers the written record, header and text, and uses GetBuffer with the stream
  /// length so only the written bytes count.
  /// </summary>
  public ushort ComputeChecksum(ushort seed)
  {
   MemoryStream memoryStream = new MemoryStream();
   Serialize(memoryStream, false);
   return Checksum.Compute(seed, memoryStream.GetBuffer(), (int)memoryStream.Length);
  }

  public void ResetDefaults()
  {
   kind = 0;
   level = 0;
   tier = 0;
   rank = 3;
   // Stored form of page size 10, since pageSize is kept times 334.
   pageSize = 3340;
   timeout = 5010;
   flags = 0;
   // minSize 0 and maxSize uint.MaxValue leave the full size range open by default.
   maxSize = uint.MaxValue;
   minSize = 0U;
   title = StringTable.GetString11();
   author = StringTable.GetString11();
   note = StringTable.GetString11();
   footer = StringTable.GetString11();
   summary = StringTable.GetString11();
  }

  public ushort GetSerializedSize()
  {
   MemoryStream memoryStream = new MemoryStream();
   ushort result;
   // 0 means the record could not be written, for example when kind is not 5885.
   if (Serialize(memoryStream, false))
    result = (ushort)memoryStream.Length;
   else
    result = 0;

   memoryStream.Dispose();
   return result;
  }

  /// <summary>
  /// Maps tier bytes to baud rates. Entries are listed from slowest to fastest, and ApplyGrade
  /// depends on that order.
  /// </summary>
  private static Dictionary<byte, BaudRate> gradeTable = new Dictionary<byte, BaudRate>
  {
   {
    95,
    BaudRate.Baud1200
   },
   {
    47,
    BaudRate.Baud2400
   },
   {
    23,
    BaudRate.Baud4800
   },
   {
    15,
    BaudRate.Baud7200
   },
   {
    11,
    BaudRate.Baud9600
   },
   {
    7,
    BaudRate.Baud14400
   },
   {
    5,
    BaudRate.Baud19200
   },
   {
    3,
    BaudRate.Baud28800
   },
   {
    1,
    BaudRate.Baud57600
   },
   {
    0,
    BaudRate.Baud115200
   }
  };
 }
}

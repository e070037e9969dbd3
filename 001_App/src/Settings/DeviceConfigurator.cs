using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using App.Devices;
using App.Remote;

namespace App.Settings
{
    /// <summary>
    /// Modem catalogue and command builder of the modem profile (UserSettings). The catalogue is
    /// ModemType: each modem is known by its description. The settings travel in two Hayes
    /// command lines: the init line (title) and the dial line (author) that ends in the phone
    /// number (footer). The tokens are not in the code and were chosen here, once:
    /// init = AT [X4|X3 wait for dial tone] [Ln speaker] [B1|B0 modulation] [S7=n] [S30=n]
    /// [&amp;Q5|&amp;Q0 error control] [\N3|\N0 error control on connect] [%C1|%C0 compression]
    /// [&amp;W save] label; dial = ATD [T|P] [prefix,] phone.
    /// </summary>
    public class DeviceConfigurator
    {
        /// <summary>
        /// The settings carried by the command lines; each HasX tells whether X is present.
        /// </summary>
        public class SettingsSnapshot
        {
            public bool HasOverrideId, HasMode, HasCategory, HasEnabled, HasMinWidth, HasMaxWidth;
            public bool HasShowHeader, HasShowFooter, HasAllowEdit, HasAutoSave, HasPriority, HasLabel;
            public int OverrideId;
            public StandardKind Mode;
            public Direction Category;
            public bool Enabled, ShowHeader, ShowFooter, AllowEdit, AutoSave;
            public ushort MinWidth, MaxWidth;
            public ConnectionStandard Priority;
            public string Label;
        }

        private static readonly Regex InitLine = new Regex(@"^AT(X(?<x>[34]))?(L(?<l>\d))?(B(?<b>[01]))?(S7=(?<s7>\d+))?(S30=(?<s30>\d+))?(&Q(?<q>[05]))?(\\N(?<n>[03]))?(%C(?<c>[01]))?(?<w>&W)?(?<label>.*)$");
        private static readonly Regex DialLine = new Regex(@"^ATD(?<m>[TP])((?<o>-?\d+),)?$");

        private static IEnumerable<FieldInfo> Catalogue()
        {
            foreach (FieldInfo field in typeof(ModemType).GetFields(BindingFlags.Public | BindingFlags.Static))
                if (field.IsDefined(typeof(DescriptionAttribute), false))
                    yield return field;
        }

        private static string Describe(FieldInfo field)
        {
            return ((DescriptionAttribute)field.GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description;
        }

        public static string GetModemName(ModemType type)
        {
            foreach (FieldInfo field in Catalogue())
                if ((ModemType)field.GetValue(null) == type)
                    return Describe(field);
            return null;
        }

        /// <summary>
        /// Unknown names give Unknown.
        /// </summary>
        public static ModemType ParseModemType(string name)
        {
            foreach (FieldInfo field in Catalogue())
                if (Describe(field) == name)
                    return (ModemType)field.GetValue(null);
            return ModemType.Unknown;
        }

        /// <summary>
        /// The profile of a catalogued modem, or null for an unknown name.
        /// </summary>
        public static IDeviceInfo FindDevice(string name)
        {
            ModemType type = ParseModemType(name);
            return (type == ModemType.Unknown) ? null : new EmptyProfile(type, name);
        }

        public void ApplySettings(IDeviceInfo device, SettingsSnapshot settings, string phone, out string init, out string dial)
        {
            init = "AT";
            if (settings.HasEnabled) init += settings.Enabled ? "X4" : "X3";
            if (settings.HasCategory) init += "L" + (int)settings.Category;
            if (settings.HasPriority && (settings.Priority != ConnectionStandard.Auto))
                init += (settings.Priority == ConnectionStandard.NonStandard) ? "B1" : "B0";
            if (settings.HasMinWidth) init += "S7=" + settings.MinWidth;
            if (settings.HasMaxWidth) init += "S30=" + settings.MaxWidth;
            if (settings.HasShowHeader) init += settings.ShowHeader ? "&Q5" : "&Q0";
            if (settings.HasShowFooter) init += settings.ShowFooter ? "\\N3" : "\\N0";
            if (settings.HasAllowEdit) init += settings.AllowEdit ? "%C1" : "%C0";
            if (settings.HasAutoSave && settings.AutoSave) init += "&W";
            if (settings.HasLabel) init += settings.Label;
            dial = "ATD" + ((settings.HasMode && (settings.Mode == StandardKind.NonStandard)) ? "P" : "T");
            if (settings.HasOverrideId) dial += settings.OverrideId + ",";
            dial += phone;
        }

        /// <summary>
        /// Reads the settings back from the two command lines; a line that does not parse leaves
        /// its settings absent.
        /// </summary>
        public void LoadSettings(IDeviceInfo device, string init, string dial, string phone, out SettingsSnapshot settings)
        {
            settings = new SettingsSnapshot();
            Match line = InitLine.Match(init ?? string.Empty);
            if (line.Success)
            {
                settings.HasEnabled = line.Groups["x"].Success;
                settings.Enabled = line.Groups["x"].Value == "4";
                settings.HasCategory = line.Groups["l"].Success;
                settings.Category = settings.HasCategory ? (Direction)int.Parse(line.Groups["l"].Value) : Direction.None;
                settings.HasPriority = line.Groups["b"].Success;
                settings.Priority = (line.Groups["b"].Value == "1") ? ConnectionStandard.NonStandard : ConnectionStandard.Standard;
                settings.HasMinWidth = line.Groups["s7"].Success && ushort.TryParse(line.Groups["s7"].Value, out settings.MinWidth);
                settings.HasMaxWidth = line.Groups["s30"].Success && ushort.TryParse(line.Groups["s30"].Value, out settings.MaxWidth);
                settings.HasShowHeader = line.Groups["q"].Success;
                settings.ShowHeader = line.Groups["q"].Value == "5";
                settings.HasShowFooter = line.Groups["n"].Success;
                settings.ShowFooter = line.Groups["n"].Value == "3";
                settings.HasAllowEdit = line.Groups["c"].Success;
                settings.AllowEdit = line.Groups["c"].Value == "1";
                settings.HasAutoSave = true;
                settings.AutoSave = line.Groups["w"].Success;
                settings.Label = line.Groups["label"].Value;
                settings.HasLabel = settings.Label.Length > 0;
            }
            dial = dial ?? string.Empty;
            if (!string.IsNullOrEmpty(phone) && dial.EndsWith(phone))
                dial = dial.Substring(0, dial.Length - phone.Length);
            line = DialLine.Match(dial);
            if (line.Success)
            {
                settings.HasMode = true;
                settings.Mode = (line.Groups["m"].Value == "P") ? StandardKind.NonStandard : StandardKind.Standard;
                settings.HasOverrideId = line.Groups["o"].Success && int.TryParse(line.Groups["o"].Value, out settings.OverrideId);
            }
        }
    }

    /// <summary>
    /// Device profile that holds only the modem's identity; every other value is empty. Without a
    /// type it stands for an unknown modem.
    /// </summary>
    public class EmptyProfile : IDeviceInfo
    {
        private readonly ModemType type;
        private readonly string model;

        public EmptyProfile() : this(ModemType.Unknown, string.Empty)
        {
        }

        public EmptyProfile(ModemType type, string model)
        {
            this.type = type;
            this.model = model;
        }

        public bool IsValid { get { return this.type != ModemType.Unknown; } }
        public int ModelCode { get { return (int)this.type; } }
        public string Model { get { return this.model; } }
        public string Description { get { return this.model; } }
        public string SerialNumber { get { return string.Empty; } }
        public byte Revision { get { return 0; } }
        public string Firmware { get { return string.Empty; } }
        public string Hardware { get { return string.Empty; } }
        public string Manufacturer { get { return string.Empty; } }
        public byte[] Identifier { get { return new byte[0]; } }
        public byte[] Key { get { return new byte[0]; } }
        public byte Battery { get { return 0; } }
        public string Address { get { return string.Empty; } }
        public string Gateway { get { return string.Empty; } }
        public string Mask { get { return string.Empty; } }
        public string Dns { get { return string.Empty; } }
        public string Apn { get { return string.Empty; } }
        public string User { get { return string.Empty; } }
        public string Phone { get { return string.Empty; } }
        public byte[] Config { get { return new byte[0]; } }
        public string Label { get { return string.Empty; } }
        public byte[] Data { get { return new byte[0]; } }
        public string[] Lines { get { return new string[0]; } }
        public string[] Alarms { get { return new string[0]; } }
        public string[] Events { get { return new string[0]; } }
        public string[] Commands { get { return new string[0]; } }
        public IDictionary<string, string> Properties { get { return new Dictionary<string, string>(); } }
    }
}

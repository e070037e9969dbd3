using App.Devices;
using App.Hardware;

namespace App.Settings
{
    /// <summary>
    /// The program section of a device image as GuardusDataConverter names its parts: it is the
    /// ArchiveStore (program header, events, label strings, keyboard entries, profile, groups,
    /// network and modem programming).
    /// </summary>
    public class CProgram : ArchiveStore
    {
        public ProgramVersion GetProgramHeader() { return this.HeaderData(); }
        public RecordList<IdentityRecord> GetSemanticEvents() { return this.RowTable(); }
        public RecordList<IdentityRecord> GetSemanticStrings() { return this.PageTable(); }
        public RecordList<AddressRecord> GetSemanticKeyBoards() { return this.EntryTable(); }
        public ChecksumSection GetStructProfile() { return this.Checksum(); }
        public RecordList<DeviceRecord> GetGroupMask() { return this.ValueTable(); }
        public NetworkProgramming GetNetworkConfig() { return this.Header(); }
        public void SetNetworkConfig(NetworkProgramming value) { this.SetHeader(value); }
        public UserSettings GetGSMConfig() { return this.Options(); }
        public void SetGSMConfig(UserSettings value) { this.SetOptions(value); }
        public void Clear() { this.Reset(); }
        public void AdjustCursors() { this.Write(); }
        public int GetSize() { return this.MeasureSize(); }
        public string ConvertToStringAccordingToFamily(Setting kind, byte index) { return this.GetLabel(kind, index); }
        public bool CheckPointBeginEvent(int code) { return this.HasTabEntry(code); }
    }
}

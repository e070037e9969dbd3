// The other half of the "Data" schema (see Program.xsd.cs and _DownloadAttributesRec.cs): the
// program's parameters, circuits, holidays, profile, groups and interfaces. Only the members the
// converters use; every value is a string attribute, every list a "Rec" array.
namespace Priteren.Data.Xml {
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ParametersProgramAttributesRec {
        [System.Xml.Serialization.XmlAttributeAttribute()] public string AcceptAnyIdentifier { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string AcceptCheckPointOutOfSchedule { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Added { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string BadStatusTolerance { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string CanReadCheckPointAgain { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string CleanDataAfterDownload { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string DateTimeProgram { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string DelayBetweenReadSameIdentifier { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string FailTolerance { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string FirstSound { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string InformPatrolStatusAfterIdentification { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string IntervalBetweenInformBeginPatrol { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Language { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string LearnMode { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Learned { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string LightBeginPatrol { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string LightEndPatrol { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string LowBattThreshold { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ModeSilence { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string NTPServerAddress { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string NTPServerEnabled { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string NTPServerPort { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string NotifyReaderShortCircuit { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Password { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PasswordProtected { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PatrolTimeout { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PlayRemoteSignaling { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ProgramSoftwareName { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ProgramSoftwareVersion { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ReadTMEX { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ReceiveTimeout { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string RecordsToSend { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string RequirePatrolOfficer { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string SecondSound { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string SendTimeout { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string SoundAfterReadIdentifier { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string SoundBeginPatrol { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string SoundEndPatrol { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string TMEXFileName { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string TimeToCheck { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string TimeZoneOffset { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string UseMaximumCompressionData { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string UserName { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Volume { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PatrolCircuitItem {
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)] public ParametersPatrolCircuitAttributesRec[] ParametersCircuit { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)] public CircuitCheckPointTableRec[] CircuitCheckPointTable { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ParametersPatrolCircuitAttributesRec {
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Type { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string BeginTime { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string EndTime { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PatrolNumbers { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string MaxDuration { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string AnyPointsCount { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string SequenceExecution { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string MinimalDifferentPatrol { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ConnectiType { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CircuitCheckPointTableRec {
        [System.Xml.Serialization.XmlAttributeAttribute()] public string CheckPoint { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class HolidayRec {
        [System.Xml.Serialization.XmlAttributeAttribute()] public string DateTime { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GroupsTableRec {
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Identifier { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Name { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Type { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ProfileAttributesRec {
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Name { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ReportHeader { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Checkpoint { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Checkpoints { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Employee { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Employees { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Event { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Events { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string MasterButton { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string MasterButtons { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PatrolOfficer { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PatrolOfficers { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string AdditionalButton { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string AdditionalButtons { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PatrolSuccess { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PatrolFailure { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PatrolNotPerformed { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string IncompletePatrol { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Interface {
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)] public ModemRec[] Modem { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)] public NetworkRec[] Network { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ModemRec {
        [System.Xml.Serialization.XmlAttributeAttribute()] public string InterfaceCode { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Description { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string AreaCode { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string CountryCode { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string CountryId { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PrefixPhoneNumber { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PhoneNumber { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string RetryCount { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string RetryInterval { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string TonePulse { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string SpeakerVolume { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Speed { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string WaitSignalBeforeDial { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string TimeCancelCallNotConnected { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string TimeCancelCallIdle { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string UseErrorControl { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string UseErrorControlRequestToConnection { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string UseErrorControlCompactData { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string UseErrorControlCellularProtocol { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ModulationType { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ExtraConfiguration { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NetworkRec {
        [System.Xml.Serialization.XmlAttributeAttribute()] public string InterfaceCode { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Description { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Host { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Port { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string AreaCode { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string CountryCode { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string CountryId { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PrefixPhoneNumber { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string PhoneNumber { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string RetryCount { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string RetryInterval { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string User { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Password { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Authentic { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string TonePulse { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string SpeakerVolume { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Speed { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string WaitSignalBeforeDial { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string TimeCancelCallIdle { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string UseErrorControl { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string UseErrorControlRequestToConnection { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string UseErrorControlCompactData { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string ModulationType { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ProgramDestinationRec {
    }
}

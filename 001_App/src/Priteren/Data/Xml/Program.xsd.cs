namespace Priteren.Data.Xml {
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Program {
        
        private ParametersProgramAttributesRec[] parametersProgramField;
        
        private PatrolCircuitItem[] scheduleField;
        
        private HolidayRec[] holidayField;
        
        private ProfileAttributesRec[] profileField;
        
        private Interface interfaceField;
        
        private GroupsTableRec[] groupsTableField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public ParametersProgramAttributesRec[] ParametersProgram {
            get {
                return this.parametersProgramField;
            }
            set {
                this.parametersProgramField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("PatrolCircuit", IsNullable=false)]
        public PatrolCircuitItem[] Schedule {
            get {
                return this.scheduleField;
            }
            set {
                this.scheduleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public HolidayRec[] Holiday {
            get {
                return this.holidayField;
            }
            set {
                this.holidayField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public ProfileAttributesRec[] Profile {
            get {
                return this.profileField;
            }
            set {
                this.profileField = value;
            }
        }
        
        public Interface Interface {
            get {
                return this.interfaceField;
            }
            set {
                this.interfaceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public GroupsTableRec[] GroupsTable {
            get {
                return this.groupsTableField;
            }
            set {
                this.groupsTableField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class FullReportRec {
        
        private string typeField;
        
        private string subTypeField;
        
        private string dateTimeField;
        
        private string identifierField;
        
        private string eventCodeField;
        
        private string valueField;
        
        private string temperatureField;
        
        private string moduleCodeField;
        
        private string batteryField;
        
        private byte[] imageField;
        
        private string readerSerialNumberField;
        
        private string readerModelField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SubType {
            get {
                return this.subTypeField;
            }
            set {
                this.subTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DateTime {
            get {
                return this.dateTimeField;
            }
            set {
                this.dateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EventCode {
            get {
                return this.eventCodeField;
            }
            set {
                this.eventCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Temperature {
            get {
                return this.temperatureField;
            }
            set {
                this.temperatureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ModuleCode {
            get {
                return this.moduleCodeField;
            }
            set {
                this.moduleCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Battery {
            get {
                return this.batteryField;
            }
            set {
                this.batteryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="hexBinary")]
        public byte[] Image {
            get {
                return this.imageField;
            }
            set {
                this.imageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReaderSerialNumber {
            get {
                return this.readerSerialNumberField;
            }
            set {
                this.readerSerialNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReaderModel {
            get {
                return this.readerModelField;
            }
            set {
                this.readerModelField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EventTableRec {
        
        private string codeField;
        
        private string descriptionField;
        
        private string unitField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Unit {
            get {
                return this.unitField;
            }
            set {
                this.unitField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class IdentifierTableRec {
        
        private string typeField;
        
        private string descriptionField;
        
        private string identifierField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class InformationAttributesRec {
        
        private string descriptionField;
        
        private string serialNumberField;
        
        private string modelField;

        private string hardwareVersionField;
        
        private string firmwareVersionField;
        
        private string batteryField;
        
        private string lowBatteryField;
        
        private string veryLowBatteryField;
        
        private string maxBatteryField;
        
        private string totalProgramMemoryField;
        
        private string totalDataMemoryField;
        
        private string dateTimeField;
        
        private string strongImpactCountTotalField;
        
        private string strongImpactCountPartialField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SerialNumber {
            get {
                return this.serialNumberField;
            }
            set {
                this.serialNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Model {
            get {
                return this.modelField;
            }
            set {
                this.modelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string HardwareVersion {
            get {
                return this.hardwareVersionField;
            }
            set {
                this.hardwareVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FirmwareVersion {
            get {
                return this.firmwareVersionField;
            }
            set {
                this.firmwareVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Battery {
            get {
                return this.batteryField;
            }
            set {
                this.batteryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LowBattery {
            get {
                return this.lowBatteryField;
            }
            set {
                this.lowBatteryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string VeryLowBattery {
            get {
                return this.veryLowBatteryField;
            }
            set {
                this.veryLowBatteryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxBattery {
            get {
                return this.maxBatteryField;
            }
            set {
                this.maxBatteryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TotalProgramMemory {
            get {
                return this.totalProgramMemoryField;
            }
            set {
                this.totalProgramMemoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TotalDataMemory {
            get {
                return this.totalDataMemoryField;
            }
            set {
                this.totalDataMemoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DateTime {
            get {
                return this.dateTimeField;
            }
            set {
                this.dateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StrongImpactCountTotal {
            get {
                return this.strongImpactCountTotalField;
            }
            set {
                this.strongImpactCountTotalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StrongImpactCountPartial {
            get {
                return this.strongImpactCountPartialField;
            }
            set {
                this.strongImpactCountPartialField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Reader {
        
        private InformationAttributesRec[] informationField;
        
        private IdentifierTableRec[] identifierTableField;
        
        private EventTableRec[] eventTableField;
        
        private FullReportRec[] fullReportField;

        private string programmingReportField;
        
        private Program programField;

        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public InformationAttributesRec[] Information {
            get {
                return this.informationField;
            }
            set {
                this.informationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public IdentifierTableRec[] IdentifierTable {
            get {
                return this.identifierTableField;
            }
            set {
                this.identifierTableField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public EventTableRec[] EventTable {
            get {
                return this.eventTableField;
            }
            set {
                this.eventTableField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public FullReportRec[] FullReport {
            get {
                return this.fullReportField;
            }
            set {
                this.fullReportField = value;
            }
        }
        
        public string ProgrammingReport {
            get {
                return this.programmingReportField;
            }
            set {
                this.programmingReportField = value;
            }
        }
        
        public Program Program {
            get {
                return this.programField;
            }
            set {
                this.programField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EnterpriseAttributesRec {
        
        private string codeField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadAttributesRec {
        
        private string interfaceCodeField;
        
        private string monFwVersionField;
        
        private string appFwVersionField;
        
        private string serialNumberField;
        
        private string remoteIDField;
        
        private string interfaceDateTimeField;
        
        private string softwareDateTimeField;
        
        private string clockRemoteXUpdateField;
        
        private string clockGuardusUpdateField;
        
        private string softwareNameField;
        
        private string softwareVersionField;
        
        private string moduleNameField;
        
        private string moduleVersionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InterfaceCode {
            get {
                return this.interfaceCodeField;
            }
            set {
                this.interfaceCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MonFwVersion {
            get {
                return this.monFwVersionField;
            }
            set {
                this.monFwVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AppFwVersion {
            get {
                return this.appFwVersionField;
            }
            set {
                this.appFwVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SerialNumber {
            get {
                return this.serialNumberField;
            }
            set {
                this.serialNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RemoteID {
            get {
                return this.remoteIDField;
            }
            set {
                this.remoteIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InterfaceDateTime {
            get {
                return this.interfaceDateTimeField;
            }
            set {
                this.interfaceDateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SoftwareDateTime {
            get {
                return this.softwareDateTimeField;
            }
            set {
                this.softwareDateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ClockRemoteXUpdate {
            get {
                return this.clockRemoteXUpdateField;
            }
            set {
                this.clockRemoteXUpdateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ClockGuardusUpdate {
            get {
                return this.clockGuardusUpdateField;
            }
            set {
                this.clockGuardusUpdateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SoftwareName {
            get {
                return this.softwareNameField;
            }
            set {
                this.softwareNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SoftwareVersion {
            get {
                return this.softwareVersionField;
            }
            set {
                this.softwareVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ModuleName {
            get {
                return this.moduleNameField;
            }
            set {
                this.moduleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ModuleVersion {
            get {
                return this.moduleVersionField;
            }
            set {
                this.moduleVersionField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ProgramScheduleRec {
        
        private string enterpriseCodeField;
        
        private string readerCodeField;
        
        private string serverCodeField;
        
        private string dateTimeProgramField;
        
        private string dateTimeToProgramField;
        
        private string dateTimeScheduleField;
        
        private string dateTimeExpireField;
        
        private string hostField;
        
        private string portField;
        
        private string freeProgramField;
        
        private string updateClockField;
        
        private string updateClockTimeField;
        
        private string restDayField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EnterpriseCode {
            get {
                return this.enterpriseCodeField;
            }
            set {
                this.enterpriseCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReaderCode {
            get {
                return this.readerCodeField;
            }
            set {
                this.readerCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ServerCode {
            get {
                return this.serverCodeField;
            }
            set {
                this.serverCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DateTimeProgram {
            get {
                return this.dateTimeProgramField;
            }
            set {
                this.dateTimeProgramField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DateTimeToProgram {
            get {
                return this.dateTimeToProgramField;
            }
            set {
                this.dateTimeToProgramField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DateTimeSchedule {
            get {
                return this.dateTimeScheduleField;
            }
            set {
                this.dateTimeScheduleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DateTimeExpire {
            get {
                return this.dateTimeExpireField;
            }
            set {
                this.dateTimeExpireField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FreeProgram {
            get {
                return this.freeProgramField;
            }
            set {
                this.freeProgramField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UpdateClock {
            get {
                return this.updateClockField;
            }
            set {
                this.updateClockField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UpdateClockTime {
            get {
                return this.updateClockTimeField;
            }
            set {
                this.updateClockTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RestDay {
            get {
                return this.restDayField;
            }
            set {
                this.restDayField = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DataProgramDestination {
        
        private ProgramDestinationRec[] recField;
        
        [System.Xml.Serialization.XmlElementAttribute("Rec")]
        public ProgramDestinationRec[] Rec {
            get {
                return this.recField;
            }
            set {
                this.recField = value;
            }
        }
    }
}

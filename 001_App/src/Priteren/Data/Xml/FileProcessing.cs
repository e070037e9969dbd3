using System;
using System.Xml.Serialization;
using System.Diagnostics;
using System.ComponentModel;

namespace Priteren.Data.Xml
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadInfoDownloadSoftware
    {

        private string nameField;

        private string versionField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadInfoEnterprise
    {

        private string codeField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadInfoProbe
    {

        private DownloadInfoProbeGuardusId guardusIdField;

        private DownloadInfoProbeBattery batteryField;

        private DownloadInfoProbeStrongImpactCount strongImpactCountField;

        private string descriptionField;

        public DownloadInfoProbeGuardusId GuardusId
        {
            get
            {
                return this.guardusIdField;
            }
            set
            {
                this.guardusIdField = value;
            }
        }

        public DownloadInfoProbeBattery Battery
        {
            get
            {
                return this.batteryField;
            }
            set
            {
                this.batteryField = value;
            }
        }

        public DownloadInfoProbeStrongImpactCount StrongImpactCount
        {
            get
            {
                return this.strongImpactCountField;
            }
            set
            {
                this.strongImpactCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadInfoProbeGuardusId
    {

        private string modelField;

        private string hardwareVersionField;

        private string firmwareMonitorVersionField;

        private string firmwareApplicationVersionField;

        private string regionField;

        private string serialNumberField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Model
        {
            get
            {
                return this.modelField;
            }
            set
            {
                this.modelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string HardwareVersion
        {
            get
            {
                return this.hardwareVersionField;
            }
            set
            {
                this.hardwareVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FirmwareMonitorVersion
        {
            get
            {
                return this.firmwareMonitorVersionField;
            }
            set
            {
                this.firmwareMonitorVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FirmwareApplicationVersion
        {
            get
            {
                return this.firmwareApplicationVersionField;
            }
            set
            {
                this.firmwareApplicationVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Region
        {
            get
            {
                return this.regionField;
            }
            set
            {
                this.regionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SerialNumber
        {
            get
            {
                return this.serialNumberField;
            }
            set
            {
                this.serialNumberField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadInfoProbeBattery
    {

        private string valueField;

        private string lowBatteryField;

        private string veryLowBatteryField;

        private string maxBatteryField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LowBattery
        {
            get
            {
                return this.lowBatteryField;
            }
            set
            {
                this.lowBatteryField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string VeryLowBattery
        {
            get
            {
                return this.veryLowBatteryField;
            }
            set
            {
                this.veryLowBatteryField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxBattery
        {
            get
            {
                return this.maxBatteryField;
            }
            set
            {
                this.maxBatteryField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadInfoProbeStrongImpactCount
    {

        private string partialField;

        private string totalField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Partial
        {
            get
            {
                return this.partialField;
            }
            set
            {
                this.partialField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Total
        {
            get
            {
                return this.totalField;
            }
            set
            {
                this.totalField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadInfo
    {
        public DownloadInfoDownload Download { get; set; }
        public DownloadInfoEnterprise Enterprise { get; set; }
        public DownloadInfoProbe Probe { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable = false)]
        public FileAttributesRec[] File { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadInfoDownload
    {
        public DownloadInfoDownloadInterface Interface { get; set; }
        public DownloadInfoDownloadSoftware Software { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DownloadInfoDownloadInterface
    {
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Code { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string DateTime { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string Descrition { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string MonFwVersion { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string AppFwVersion { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()] public string SerialNumber { get; set; }
    }
}

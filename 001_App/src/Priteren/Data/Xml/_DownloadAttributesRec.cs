using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace Priteren.Data.Xml {
    /// <remarks/>
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategoryAttribute("code")]
    public class Data {
        
        private FileAttributesRec[] fileField;
        
        private ProgramScheduleRec[] programScheduleField;
        
        private DownloadAttributesRec[] downloadField;
        
        private EnterpriseAttributesRec[] enterpriseField;
        
        private Reader readerField;
        
        private DataProgramDestination programDestinationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public FileAttributesRec[] File {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public ProgramScheduleRec[] ProgramSchedule {
            get {
                return this.programScheduleField;
            }
            set {
                this.programScheduleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public DownloadAttributesRec[] Download {
            get {
                return this.downloadField;
            }
            set {
                this.downloadField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Rec", IsNullable=false)]
        public EnterpriseAttributesRec[] Enterprise {
            get {
                return this.enterpriseField;
            }
            set {
                this.enterpriseField = value;
            }
        }
        
        /// <remarks/>
        public Reader Reader {
            get {
                return this.readerField;
            }
            set {
                this.readerField = value;
            }
        }
        
        /// <remarks/>
        public DataProgramDestination ProgramDestination {
            get {
                return this.programDestinationField;
            }
            set {
                this.programDestinationField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategoryAttribute("code")]
    public class FileAttributesRec {
        
        private string versionField;
        
        private string dateTimeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DateTime {
            get {
                return this.dateTimeField;
            }
            set {
                this.dateTimeField = value;
            }
        }
    }
}

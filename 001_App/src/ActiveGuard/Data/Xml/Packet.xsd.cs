namespace ActiveGuard.Data.Xml {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("packet", Namespace="", IsNullable=false)]
    public partial class xml_csPacket {
        
        private xml_csPacketMsg[] msgField;
        
        [System.Xml.Serialization.XmlElementAttribute("msg")]
        public xml_csPacketMsg[] msg {
            get {
                return this.msgField;
            }
            set {
                this.msgField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class xml_csPacketMsg {
        
        private ulong snField;
        
        private string dtField;
        
        private string evtField;
        
        private string evtDataField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ulong sn {
            get {
                return this.snField;
            }
            set {
                this.snField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string dt {
            get {
                return this.dtField;
            }
            set {
                this.dtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string evt {
            get {
                return this.evtField;
            }
            set {
                this.evtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string evtData {
            get {
                return this.evtDataField;
            }
            set {
                this.evtDataField = value;
            }
        }
    }
}

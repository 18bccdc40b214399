namespace SubversionNotify.Integration.ItemTracking {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fentabex.com/SubversionNotifyConfig.xsd")]
    public partial class ItemTrackBase {
        
        private string itemLinkURLField;
        
        private string itemPatternField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemLinkURL {
            get {
                return this.itemLinkURLField;
            }
            set {
                this.itemLinkURLField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ItemPattern {
            get {
                return this.itemPatternField;
            }
            set {
                this.itemPatternField = value;
            }
        }
    }
}

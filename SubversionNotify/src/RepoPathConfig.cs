namespace SubversionNotify {
    using System;
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Collections.Generic;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.fentabex.com/SubversionNotifyConfig.xsd")]
    public partial class RepoPathConfig {
        
        private MailTo[] mailToField;
        
        private Execute[] executeField;
        
        private DefaultLogMessage defaultLogMessageField;
        
        private CommitRequirements commitRequirementsField;
        
        private CommitterExclude[] committerExclusionsField;
        
        private object[] itemTrackersField;
        
        private string controlledPathsField;
        
        private string controlledReposField;
        
        private bool excludeFromPrecedenceFilterField;
        
        public RepoPathConfig() {
            this.controlledPathsField = "/";
            this.controlledReposField = "";
            this.excludeFromPrecedenceFilterField = false;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MailTo")]
        public MailTo[] MailTo {
            get {
                return this.mailToField;
            }
            set {
                this.mailToField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Execute")]
        public Execute[] Execute {
            get {
                return this.executeField;
            }
            set {
                this.executeField = value;
            }
        }
        
        /// <remarks/>
        public DefaultLogMessage DefaultLogMessage {
            get {
                return this.defaultLogMessageField;
            }
            set {
                this.defaultLogMessageField = value;
            }
        }
        
        /// <remarks/>
        public CommitRequirements CommitRequirements {
            get {
                return this.commitRequirementsField;
            }
            set {
                this.commitRequirementsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public CommitterExclude[] CommitterExclusions {
            get {
                return this.committerExclusionsField;
            }
            set {
                this.committerExclusionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ItemTracker", IsNullable=false)]
        public object[] ItemTrackers {
            get {
                return this.itemTrackersField;
            }
            set {
                this.itemTrackersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("/")]
        public string ControlledPaths {
            get {
                return this.controlledPathsField;
            }
            set {
                this.controlledPathsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string ControlledRepos {
            get {
                return this.controlledReposField;
            }
            set {
                this.controlledReposField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ExcludeFromPrecedenceFilter {
            get {
                return this.excludeFromPrecedenceFilterField;
            }
            set {
                this.excludeFromPrecedenceFilterField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        private List<string> controlledPathCollection = null;

        [System.Xml.Serialization.XmlIgnore]
        private List<string> controlledReposCollection = null;

        [XmlIgnore]
        public List<string> ControlledPathCollection
        {
            get
            {
                if (controlledPathCollection == null)
                {
                    controlledPathCollection = new List<string>();
                    controlledPathCollection.AddRange(ControlledPaths.Split(Program.DelimiterChars, StringSplitOptions.RemoveEmptyEntries));
                }
                return controlledPathCollection;
            }
            set
            {
                controlledPathCollection = value;
            }
        }
        [XmlIgnore]
        public List<string> ControlledReposCollection
        {
            get
            {
                if (controlledReposCollection == null)
                {
                    controlledReposCollection = new List<string>();
                    controlledReposCollection.AddRange(ControlledRepos.Split(Program.DelimiterChars, StringSplitOptions.RemoveEmptyEntries));
                }
                return controlledReposCollection;
            }
            set
            {
                controlledReposCollection = value;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        private List<string> relevantCommittedFiles = new List<string>();
        [XmlIgnore]
        public List<string> RelevantCommittedFiles
        {
            get
            {
                return relevantCommittedFiles;
            }
            set
            {
                relevantCommittedFiles = value;
            }
        }
    }
}

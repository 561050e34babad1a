using System;
using System.Xml.Serialization;

namespace Grouper0700
{
    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:hl7-org:v3", TypeName = "FICR_MT900101NL01.AanspraakZVW")]
    public class FICR_MT900101NL01AanspraakZVW
    {

        private CS[] realmCodeField;

        private allInfrastructureRoottypeId typeIdField;

        private allInfrastructureRoottemplateId[] templateIdField;

        private CV codeField;

        private BL valueField;

        private cs_NullFlavor nullFlavorField;

        private bool nullFlavorFieldSpecified;

        private string classCodeField;

        private string moodCodeField;

        public FICR_MT900101NL01AanspraakZVW()
        {
            this.classCodeField = "OBS";
            this.moodCodeField = "EVN";
        }

        [XmlElement("realmCode")]
        public CS[] realmCode
        {
            get
            {
                return this.realmCodeField;
            }
            set
            {
                this.realmCodeField = value;
            }
        }

        public allInfrastructureRoottypeId typeId
        {
            get
            {
                return this.typeIdField;
            }
            set
            {
                this.typeIdField = value;
            }
        }

        [XmlElement("templateId")]
        public allInfrastructureRoottemplateId[] templateId
        {
            get
            {
                return this.templateIdField;
            }
            set
            {
                this.templateIdField = value;
            }
        }

        public CV code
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

        [XmlElement(IsNullable = true)]
        public BL value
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

        [XmlAttribute()]
        public cs_NullFlavor nullFlavor
        {
            get
            {
                return this.nullFlavorField;
            }
            set
            {
                this.nullFlavorField = value;
            }
        }

        [XmlIgnore()]
        public bool nullFlavorSpecified
        {
            get
            {
                return this.nullFlavorFieldSpecified;
            }
            set
            {
                this.nullFlavorFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public string classCode
        {
            get
            {
                return this.classCodeField;
            }
            set
            {
                this.classCodeField = value;
            }
        }

        [XmlAttribute()]
        public string moodCode
        {
            get
            {
                return this.moodCodeField;
            }
            set
            {
                this.moodCodeField = value;
            }
        }
    }
}

using System;
using System.Xml.Serialization;

namespace Grouper0700
{
    // The HL7 v3 data types of FICR_MT900101NL01AanspraakZVW's properties. Nothing reads their
    // members, so none are generated here.

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class CS
    {
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class CV
    {
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class BL
    {
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:hl7-org:v3")]
    public class allInfrastructureRoottypeId
    {
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "urn:hl7-org:v3")]
    public class allInfrastructureRoottemplateId
    {
    }

    /// <summary>
    /// The grouper's answer message, the Result of the getDeclaratieResult event arguments.
    /// </summary>
    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "urn:hl7-org:v3", TypeName = "FICR_IN910101NL01.MCCI_MT000300Message")]
    public class FICR_IN910101NL01MCCI_MT000300Message
    {
    }
}

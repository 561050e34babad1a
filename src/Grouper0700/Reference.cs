namespace Grouper0700
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false, Namespace="urn:hl7-org:v3")]
    public enum ItemsChoiceType {
        
        /// <remarks/>
        center,
        
        /// <remarks/>
        high,
        
        /// <remarks/>
        low,
        
        /// <remarks/>
        width,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false, Namespace="urn:hl7-org:v3")]
    public enum ItemsChoiceType1 {
        
        /// <remarks/>
        center,
        
        /// <remarks/>
        high,
        
        /// <remarks/>
        low,
        
        /// <remarks/>
        width,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false, Namespace="urn:hl7-org:v3")]
    public enum ItemsChoiceType2 {
        
        /// <remarks/>
        center,
        
        /// <remarks/>
        high,
        
        /// <remarks/>
        low,
        
        /// <remarks/>
        width,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_AddressPartType {
        
        /// <remarks/>
        DEL,
        
        /// <remarks/>
        CNT,
        
        /// <remarks/>
        STA,
        
        /// <remarks/>
        CPA,
        
        /// <remarks/>
        CTY,
        
        /// <remarks/>
        ZIP,
        
        /// <remarks/>
        SAL,
        
        /// <remarks/>
        BNR,
        
        /// <remarks/>
        BNN,
        
        /// <remarks/>
        DIR,
        
        /// <remarks/>
        STR,
        
        /// <remarks/>
        STB,
        
        /// <remarks/>
        STTYP,
        
        /// <remarks/>
        ADL,
        
        /// <remarks/>
        UNID,
        
        /// <remarks/>
        UNIT,
        
        /// <remarks/>
        CAR,
        
        /// <remarks/>
        CEN,
        
        /// <remarks/>
        DESC,
        
        /// <remarks/>
        ADDRK,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_BinaryDataEncoding {
        
        /// <remarks/>
        B64,
        
        /// <remarks/>
        TXT,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_CalendarCycle {
        
        /// <remarks/>
        CY,
        
        /// <remarks/>
        MY,
        
        /// <remarks/>
        CM,
        
        /// <remarks/>
        CW,
        
        /// <remarks/>
        WY,
        
        /// <remarks/>
        DM,
        
        /// <remarks/>
        CD,
        
        /// <remarks/>
        DY,
        
        /// <remarks/>
        DW,
        
        /// <remarks/>
        HD,
        
        /// <remarks/>
        CH,
        
        /// <remarks/>
        NH,
        
        /// <remarks/>
        CN,
        
        /// <remarks/>
        SN,
        
        /// <remarks/>
        CS,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_CompressionAlgorithm {
        
        /// <remarks/>
        DF,
        
        /// <remarks/>
        GZ,
        
        /// <remarks/>
        ZL,
        
        /// <remarks/>
        Z,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_EntityNamePartQualifier {
        
        /// <remarks/>
        BR,
        
        /// <remarks/>
        SP,
        
        /// <remarks/>
        VV,
        
        /// <remarks/>
        AC,
        
        /// <remarks/>
        PR,
        
        /// <remarks/>
        LS,
        
        /// <remarks/>
        CL,
        
        /// <remarks/>
        IN,
        
        /// <remarks/>
        TITLE,
        
        /// <remarks/>
        NB,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_EntityNamePartType {
        
        /// <remarks/>
        FAM,
        
        /// <remarks/>
        GIV,
        
        /// <remarks/>
        PFX,
        
        /// <remarks/>
        SFX,
        
        /// <remarks/>
        DEL,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_EntityNameUse {
        
        /// <remarks/>
        L,
        
        /// <remarks/>
        A,
        
        /// <remarks/>
        I,
        
        /// <remarks/>
        R,
        
        /// <remarks/>
        ABC,
        
        /// <remarks/>
        SYL,
        
        /// <remarks/>
        IDE,
        
        /// <remarks/>
        OR,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("PREVIOUS-BIRTH")]
        PREVIOUSBIRTH,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("PREVIOUS-MAIDEN")]
        PREVIOUSMAIDEN,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("PREVIOUS-BACHELOR")]
        PREVIOUSBACHELOR,
        
        /// <remarks/>
        PREVIOUS,
        
        /// <remarks/>
        PREFERRED,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_IntegrityCheckAlgorithm {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("SHA-1")]
        SHA1,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("SHA-256")]
        SHA256,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_NullFlavor {
        
        /// <remarks/>
        NI,
        
        /// <remarks/>
        NA,
        
        /// <remarks/>
        UNK,
        
        /// <remarks/>
        NASK,
        
        /// <remarks/>
        ASKU,
        
        /// <remarks/>
        NAV,
        
        /// <remarks/>
        OTH,
        
        /// <remarks/>
        PINF,
        
        /// <remarks/>
        NINF,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_PostalAddressUse {
        
        /// <remarks/>
        PHYS,
        
        /// <remarks/>
        PST,
        
        /// <remarks/>
        TMP,
        
        /// <remarks/>
        BAD,
        
        /// <remarks/>
        H,
        
        /// <remarks/>
        HP,
        
        /// <remarks/>
        HV,
        
        /// <remarks/>
        WP,
        
        /// <remarks/>
        ABC,
        
        /// <remarks/>
        SYL,
        
        /// <remarks/>
        IDE,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_SetOperator {
        
        /// <remarks/>
        I,
        
        /// <remarks/>
        E,
        
        /// <remarks/>
        A,
        
        /// <remarks/>
        H,
        
        /// <remarks/>
        P,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_TelecommunicationAddressUse {
        
        /// <remarks/>
        H,
        
        /// <remarks/>
        HP,
        
        /// <remarks/>
        HV,
        
        /// <remarks/>
        WP,
        
        /// <remarks/>
        AS,
        
        /// <remarks/>
        EC,
        
        /// <remarks/>
        PG,
        
        /// <remarks/>
        MC,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:hl7-org:v3")]
    public enum cs_UpdateMode {
        
        /// <remarks/>
        added,
        
        /// <remarks/>
        altered,
        
        /// <remarks/>
        removed,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    public delegate void getDeclaratieResult02CompletedEventHandler(object sender, getDeclaratieResult02CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    public delegate void getDeclaratieResult03CompletedEventHandler(object sender, getDeclaratieResult03CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    public delegate void getDeclaratieResult04CompletedEventHandler(object sender, getDeclaratieResult04CompletedEventArgs e);
}

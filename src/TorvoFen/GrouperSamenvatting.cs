/*
 * Builds an XML request message in the urn:hl7-org:v3 namespace from the patient, trajectory,
 * diagnosis and institution objects set on GrouperSamenvatting, then writes it to a file or stores
 * it as text in a GrouperRequests table. Compileer must run first: it checks its inputs, creates a
 * new XmlDocument, fills in the envelope and calls _SchrijfOrganisatie. That call descends through
 * _SchrijfDeclaratieSet, _SchrijfPatient and _SchrijfZorgComponent, and each one appends its
 * subtree to the element it is handed. SchrijfNaar and SchrijfGrouperRequest only read the
 * finished m_Document. SpecialismeCode is shared state: _SchrijfZorgTraject loads it from the
 * database, and _SchrijfDiagnose then reads it to choose the width of the diagnosis code.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using ZendatixUtil;
using BeterSysUtil;


namespace TorvoFen
{
    /// <summary>
    /// Takes its inputs from public properties and fields and keeps the document being built in
    /// m_Document. All the _Schrijf methods write into that one document, so each Compileer call
    /// produces one message.
    /// </summary>
    internal class GrouperSamenvatting
    {
        protected bool m_Testing;
        protected string m_BestandsNaam;
        protected GrouperDiagnose m_Diagnose;
        protected GrouperPatient m_Patient;
        protected GrouperZorgTraject m_Traject;
        protected GrouperZorgInstelling m_Instelling;
        /// <summary>
        /// Sent as the device id extension in _SchrijfOrganisatie. Compileer stops when it is an
        /// empty string.
        /// </summary>
        protected string m_GrouperCert;
        /// <summary>
        /// Sent as the Organization id extension in _SchrijfOrganisatie. Compileer stops when it is
        /// an empty string.
        /// </summary>
        protected string m_GrouperURA;

        protected string m_Namespace;
        /// <summary>
        /// Created, used and closed only inside SchrijfNaar.
        /// </summary>
        protected XmlWriter m_Writer;
        /// <summary>
        /// Stays null until Compileer succeeds. SchrijfGrouperRequest skips its insert while it is
        /// null, and SchrijfNaar dereferences it.
        /// </summary>
        protected XmlDocument m_Document;
        protected XmlElement m_Envelop;
        protected int m_Vestiging;

        public string Gebruiker;
        /// <summary>
        /// Written as the subtraject id and used by _SchrijfZorgTraject to look up the specialism
        /// row. A value of 0 shows a warning, but the build goes on.
        /// </summary>
        public int ZorgSubTrajectNummer;
        /// <summary>
        /// Must be non-zero before Compileer, which writes it as the message id extension.
        /// SchrijfGrouperRequest has its own parameter with this name and neither reads nor updates
        /// this field.
        /// </summary>
        public int RequestNumber;

        /// <summary>
        /// Written in lower case as the aanspraakZVW value, except that Testing forces true.
        /// </summary>
        public bool AanspraakZVW { get; set; }
        /// <summary>
        /// Written as the reasonCode in _SchrijfAfsluiting.
        /// </summary>
        protected string m_AfsluitReden = "10";

        /// <summary>
        /// Stays at this default until _SchrijfZorgTraject finds a ZorgSubTrajecten row. When no
        /// row is found, it keeps whatever value it already had.
        /// </summary>
        private string SpecialismeCode = "0310";
        /// <summary>
        /// The number of digits a diagnosis code is zero-padded to depends on the specialism. For
        /// example, code 7 becomes "07" for 0310 and "007" for 0304. SpecialismeCode is only set in
        /// _SchrijfZorgTraject, so the padding depends on that method having run first.
        /// </summary>
        private int LengteDiagnoseCode
        {
            get
            {
                switch(SpecialismeCode)
                {
                    case "0310": return 2;
                    case "0304": return 3;
                    // An unknown specialism falls back to two digits, the same as 0310.
                    default: return 2;
                }
            }
        }


        public int Vestiging { get { return m_Vestiging; } set { m_Vestiging = value; } }
        public string GrouperCert { get { return m_GrouperCert; } set { m_GrouperCert = value; } }
        public string GrouperURA { get { return m_GrouperURA; } set { m_GrouperURA = value; } }
        public bool Testing { get { return m_Testing; } set { m_Testing = value; } }
        public string AfsluitReden { get { return m_AfsluitReden; } set { m_AfsluitReden = value; } }
        public string DoelBestandsNaam { get { return m_BestandsNaam; } set { m_BestandsNaam = value; } }
        public GrouperPatient Patient { get { return m_Patient; } set { m_Patient = value; } }
        public GrouperDiagnose Diagnose { get { return m_Diagnose; } set { m_Diagnose = value; } }
        public GrouperZorgTraject Traject { get { return m_Traject; } set { m_Traject = value; } }
        public GrouperZorgInstelling Instelling { get { return m_Instelling; } set { m_Instelling = value; } }

        /// <summary>
        /// Used in Compileer both as the root element name and as the interactionId extension.
        /// SchrijfGrouperRequest may switch it to the NL03 variant, which affects only documents
        /// compiled after that call.
        /// </summary>
        public string m_FICRCode = "FICR_IN900101NL01";
        
        /// <summary>
        /// Shows a message and returns false when the certificate or URA is the empty string or
        /// RequestNumber is 0. On success it replaces m_Document with a new document, so any
        /// earlier content is dropped.
        /// </summary>
        public bool Compileer()
        {
            if (m_GrouperCert == "")
            {
                ZendatixMessageBoxNew.Show("UZI nummer servercertificaat is niet gevuld, procedure afgebroken");
                return false;
            }
            if (m_GrouperURA == "")
            {
                ZendatixMessageBoxNew.Show("URA code (UZI register abonneecode) nog niet gevuld");
                return false;
            }

            if (RequestNumber == 0)
            {
                ZendatixMessageBoxNew.Show("RequestNumber is niet gezet, procedure is afgebroken");
                return false;
            }

            // Every element below, including those made in the _Schrijf methods, is created in
            // this namespace, so it must be set before the first CreateElement call.
            m_Namespace = "urn:hl7-org:v3";

            m_Document = new XmlDocument();
            m_Envelop = m_Document.CreateElement(m_FICRCode, m_Namespace);

            // schemaLocation pairs the namespace with a relative schema path named after
            // m_FICRCode, for example urn:hl7-org:v3 ../schemas/FICR_IN900101NL01.xsd.
            XmlAttribute att = m_Document.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
            att.Value = m_Namespace + " ../schemas/" + m_FICRCode + ".xsd";
            m_Envelop.SetAttributeNode(att);

            XmlElement Id = m_Document.CreateElement("id", m_Namespace);
            Id.SetAttribute("extension", RequestNumber.ToString());
            Id.SetAttribute("root", "2.16.528.1.1007.3.3.4021.1.1");
            m_Envelop.AppendChild(Id);

            XmlElement CreationTime = m_Document.CreateElement("creationTime", m_Namespace);
            // Local clock time, from the four-digit year down to seconds, with no separators.
            CreationTime.SetAttribute("value", DateTime.Now.ToString("yyyyMMddHHmmss"));
            m_Envelop.AppendChild(CreationTime);

            XmlElement VersionCode = m_Document.CreateElement("versionCode", m_Namespace);
            VersionCode.SetAttribute("code", "NICTIZEd2005-Okt");
            m_Envelop.AppendChild(VersionCode);

            XmlElement InteractionId = m_Document.CreateElement("interactionId", m_Namespace);
            InteractionId.SetAttribute("extension", m_FICRCode);
            InteractionId.SetAttribute("root", "2.16.840.1.113883.1.6");
            m_Envelop.AppendChild(InteractionId);


            XmlElement ProfileId = m_Document.CreateElement("profileId", m_Namespace);
            ProfileId.SetAttribute("root", "2.16.840.1.113883.2.4.3.27.15.12");
            ProfileId.SetAttribute("extension", "2.0");
            m_Envelop.AppendChild(ProfileId);


            XmlElement ProcessingCode = m_Document.CreateElement("processingCode", m_Namespace);
            // Testing selects T; otherwise P is written.
            ProcessingCode.SetAttribute("code", m_Testing ? "T" : "P");
            m_Envelop.AppendChild(ProcessingCode);

            XmlElement ProcessingModeCode = m_Document.CreateElement("processingModeCode", m_Namespace);
            ProcessingModeCode.SetAttribute("code", "T");
            m_Envelop.AppendChild(ProcessingModeCode);

            XmlElement AcceptAckCode = m_Document.CreateElement("acceptAckCode", m_Namespace);
            AcceptAckCode.SetAttribute("code", "NE");
            m_Envelop.AppendChild(AcceptAckCode);

            // The receiver and sender devices carry nullFlavor NA instead of a real id.
            XmlElement Receiver = m_Document.CreateElement("receiver", m_Namespace);

            XmlElement RDevice = m_Document.CreateElement("device", m_Namespace);
            XmlElement RDId = m_Document.CreateElement("id", m_Namespace);
            RDId.SetAttribute("nullFlavor", "NA");
            RDevice.AppendChild(RDId);
            Receiver.AppendChild(RDevice);
            m_Envelop.AppendChild(Receiver);

            XmlElement Sender = m_Document.CreateElement("sender", m_Namespace);

            XmlElement SDevice = m_Document.CreateElement("device", m_Namespace);
            XmlElement SDId = m_Document.CreateElement("id", m_Namespace);
            SDId.SetAttribute("nullFlavor", "NA");
            XmlElement SName = m_Document.CreateElement("softwareName", m_Namespace);
            SName.InnerText = "BeterSys 1.1";
            SDevice.AppendChild(SDId);
            SDevice.AppendChild(SName);
            Sender.AppendChild(SDevice);


            m_Envelop.AppendChild(Sender);

            // Builds the whole ControlActProcess subtree inside the envelope before the envelope
            // is attached to the document. The order of the AppendChild calls sets the element
            // order in the output.
            _SchrijfOrganisatie(m_Envelop);
            m_Document.AppendChild(m_Envelop);

            return true;
        }


        /// <summary>
        /// Stores the path in DoelBestandsNaam and serialises the current m_Document to it.
        /// Compileer must have succeeded first; otherwise m_Document is null and the WriteContentTo
        /// call throws.
        /// </summary>
        public void SchrijfNaar(string a_BestandsNaam)
        {
            DoelBestandsNaam = a_BestandsNaam;

            var writerSettings = new XmlWriterSettings();
            // Passing false means no byte order mark is written. Together with OmitXmlDeclaration,
            // the file starts directly at the root element, indented with tabs.
            writerSettings.Encoding = new UTF8Encoding(false);
            writerSettings.Indent = true;
            writerSettings.IndentChars = "\t";
            writerSettings.OmitXmlDeclaration = true;

            m_Writer = XmlWriter.Create(m_BestandsNaam, writerSettings);
            // WriteContentTo writes the document's child nodes, which here is just the root
            // element.
            m_Document.WriteContentTo(m_Writer);

            m_Writer.Close();
        }

        /// <summary>
        /// Prepares a value for placing between single quotes in SQL text. Null becomes empty, and
        /// each backslash and each single quote is doubled; for example, O'Brien becomes O''Brien
        /// and a\b becomes a\\b.
        /// </summary>
        private static string MaakSqlTekst(string a_Waarde)
        {
            if (a_Waarde == null) return "";
            return a_Waarde.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Inserts the compiled m_Document as XML text into the GrouperRequests table for the
        /// current location and returns the request number it used. The parameters hide the fields
        /// of the same names, so those fields are not touched here; only Gebruiker is assigned.
        /// </summary>
        public async Task<int> SchrijfGrouperRequest(string PatientNummerString, int RequestNumber, bool Test, int ZorgTrajectNummer, int ZorgSubTrajectNummer, DateTime ZorgSubTrajectStartDatum)
        {
            // bepaal SOAPAction
            String SOAPAction = "getDeclaratieResult02";
            // A start date on or after the fixed cutoff selects the 03 SOAP action and switches
            // m_FICRCode to NL03. The document already in m_Document keeps the code it was
            // compiled with.
            if (ZorgSubTrajectStartDatum >= new DateTime(2014, 06, 01))
            {
                SOAPAction = "getDeclaratieResult03";
                m_FICRCode = "FICR_IN900101NL03";
            }

            // A zero request number is replaced by the GrouperRequestNumber system table value.
            // That value is returned even when no row is inserted.
            if (RequestNumber == 0)
            {
                RequestNumber = await DataTabellen.HaalSysteemTabelIntOpNaam("GrouperRequestNumber");               
            }

            // When no document has been compiled, nothing is inserted.
            if (m_Document != null)
            {
                // An empty patient number is stored as 0.
                if (PatientNummerString == "") PatientNummerString = "0";

                Gebruiker = Program.Gebruiker;

                // Productie gets the negation of Test through bool.ToString, so it reads True or
                // False. The XML, the user and the patient number pass through MaakSqlTekst before
                // being quoted.
                await Formulieren.RunSQLAsync("Insert into BS" + Program.VestigingString + "GrouperRequests (RequestNumber, Request, Gebruiker, Datum, ZorgTrajectNummer, ZorgSubTrajectNummer, PatientNummer, Productie, SoapAction) values (" +
                   RequestNumber.ToString() + ",'" + MaakSqlTekst(m_Document.InnerXml) +"', '" + MaakSqlTekst(Gebruiker) + "', " + ZendatixMySql.MaakMySqlDatumTijd(System.DateTime.Now, true) + ", " + ZorgTrajectNummer.ToString() + ", " + ZorgSubTrajectNummer.ToString() + ",'" + MaakSqlTekst(PatientNummerString) + "', " + (!Test).ToString() + ", '" + SOAPAction + "'); ", true);
            }

            return RequestNumber;
        }



        /// <summary>
        /// Builds ControlActProcess with the author device (the certificate id) and the
        /// organisation (URA and institution name), then a subject holding the whole declaration
        /// set, and appends it to a_Target. m_Instelling must be set, because its Naam is read.
        /// </summary>
        protected void _SchrijfOrganisatie(XmlElement a_Target)
        {

            XmlElement ControlActProcess = m_Document.CreateElement("ControlActProcess", m_Namespace);
            ControlActProcess.SetAttribute("moodCode", "EVN");

            XmlElement AuthorOrPerformer = m_Document.CreateElement("authorOrPerformer", m_Namespace);
            AuthorOrPerformer.SetAttribute("typeCode", "AUT");

            XmlElement Participant = m_Document.CreateElement("participant", m_Namespace);
            XmlElement AssignedDevice = m_Document.CreateElement("AssignedDevice", m_Namespace);

            XmlElement DeviceId = m_Document.CreateElement("id", m_Namespace);
            DeviceId.SetAttribute("extension", m_GrouperCert);
            DeviceId.SetAttribute("root", "2.16.528.1.1007.3.2");
            AssignedDevice.AppendChild(DeviceId);

            XmlElement Organization = m_Document.CreateElement("Organization", m_Namespace);
            XmlElement OrganizationId = m_Document.CreateElement("id", m_Namespace);
            OrganizationId.SetAttribute("extension", m_GrouperURA);
            OrganizationId.SetAttribute("root", "2.16.528.1.1007.3.3");
            Organization.AppendChild(OrganizationId);

            XmlElement OrganizationName = m_Document.CreateElement("name", m_Namespace);
            OrganizationName.InnerText = m_Instelling.Naam;
            Organization.AppendChild(OrganizationName);


            AssignedDevice.AppendChild(Organization);
            Participant.AppendChild(AssignedDevice);
            AuthorOrPerformer.AppendChild(Participant);
            ControlActProcess.AppendChild(AuthorOrPerformer);

            XmlElement Subject = m_Document.CreateElement("subject", m_Namespace);
            _SchrijfDeclaratieSet(Subject);
            ControlActProcess.AppendChild(Subject);
            a_Target.AppendChild(ControlActProcess);
        }

        /// <summary>
        /// Builds Declaratiedataset with an id from the trajectory identifier, a fixed code and
        /// status, and the author organisation by AGBZNummer. It then adds the patient, the care
        /// component and the aanspraak observation, in that order.
        /// </summary>
        protected void _SchrijfDeclaratieSet(XmlElement a_Target)
        {
            XmlElement DeclaratieSet = m_Document.CreateElement("Declaratiedataset", m_Namespace);
            DeclaratieSet.SetAttribute("classCode", "ADJUD");
            DeclaratieSet.SetAttribute("moodCode", "RQO");

            XmlElement DeclaratieSetID = m_Document.CreateElement("id", m_Namespace);
            DeclaratieSetID.SetAttribute("root", "2.16.528.1.1007.3.3.4021.14.8");
            // Left-padded with zeros to at least ten characters: 12345 becomes 0000012345, and
            // longer values are kept whole.
            DeclaratieSetID.SetAttribute("extension", m_Traject.Identifier.PadLeft(10, '0'));
            DeclaratieSet.AppendChild(DeclaratieSetID);

            XmlElement DeclaratieSetCode = m_Document.CreateElement("code", m_Namespace);
            DeclaratieSetCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
            DeclaratieSetCode.SetAttribute("code", "GROUPER");
            DeclaratieSet.AppendChild(DeclaratieSetCode);

            XmlElement DeclaratieStatusCode = m_Document.CreateElement("statusCode", m_Namespace);
            DeclaratieStatusCode.SetAttribute("code", "active");
            DeclaratieSet.AppendChild(DeclaratieStatusCode);

            XmlElement Author = m_Document.CreateElement("author", m_Namespace);
            Author.SetAttribute("typeCode", "AUT");
            XmlElement AssignedOrganization = m_Document.CreateElement("assignedOrganization", m_Namespace);
            XmlElement AssignedOrganizationId = m_Document.CreateElement("id", m_Namespace);
            AssignedOrganizationId.SetAttribute("root", "2.16.840.1.113883.2.4.6.1");
            AssignedOrganizationId.SetAttribute("extension", m_Instelling.AGBZNummer);
            AssignedOrganization.AppendChild(AssignedOrganizationId);
            Author.AppendChild(AssignedOrganization);
            DeclaratieSet.AppendChild(Author); 

            XmlElement DeclaratieSubject = m_Document.CreateElement("subject", m_Namespace);
            DeclaratieSubject.SetAttribute("typeCode", "SBJ");
            _SchrijfPatient(DeclaratieSubject);
            DeclaratieSet.AppendChild(DeclaratieSubject);

            XmlElement Component = m_Document.CreateElement("component", m_Namespace);
            Component.SetAttribute("typeCode", "COMP");
            _SchrijfZorgComponent(Component, m_Traject);
            DeclaratieSet.AppendChild(Component);

            XmlElement SubjectOf = m_Document.CreateElement("subjectOf", m_Namespace);
            SubjectOf.SetAttribute("typeCode", "SUBJ");
            XmlElement AanspraakZVW = m_Document.CreateElement("aanspraakZVW", m_Namespace);
            AanspraakZVW.SetAttribute("classCode", "OBS");
            AanspraakZVW.SetAttribute("moodCode", "EVN");
            XmlElement AanspraakZVWCode = m_Document.CreateElement("code", m_Namespace);
            AanspraakZVWCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
            AanspraakZVWCode.SetAttribute("code", "AANSPRAAK");
            XmlElement AanspraakZVWValue = m_Document.CreateElement("value", m_Namespace);

            // bool.ToString gives True or False, which is lowered here to true or false.
            String aanspraakTrueFalse = this.AanspraakZVW.ToString().ToLower();
            // In test mode the value is always true, whatever AanspraakZVW holds.
            if (m_Testing)
            {
                AanspraakZVWValue.SetAttribute("value", "true");
            }
            else
            {
                AanspraakZVWValue.SetAttribute("value", aanspraakTrueFalse);
            }

            AanspraakZVW.AppendChild(AanspraakZVWCode);
            AanspraakZVW.AppendChild(AanspraakZVWValue);
            SubjectOf.AppendChild(AanspraakZVW);
            DeclaratieSet.AppendChild(SubjectOf);

            a_Target.AppendChild(DeclaratieSet);
        }


        /// <summary>
        /// Writes the patient's gender code and age. The age value carries xsi:type INT, which
        /// marks its value attribute as an integer.
        /// </summary>
        protected void _SchrijfPatient(XmlElement a_Target)
        {
            XmlElement Patient = m_Document.CreateElement("patient", m_Namespace);
            Patient.SetAttribute("classCode", "PAT");

            XmlElement PatientPerson = m_Document.CreateElement("patientPerson", m_Namespace);
            XmlElement Geslachtscode = m_Document.CreateElement("administrativeGenderCode", m_Namespace);
            Geslachtscode.SetAttribute("codeSystem", "2.16.840.1.113883.5.1");
            // Written through ToString, so the code is whatever text Geslacht's type produces.
            Geslachtscode.SetAttribute("code", m_Patient.Geslacht.ToString() );
            PatientPerson.AppendChild(Geslachtscode);
            Patient.AppendChild(PatientPerson);

            XmlElement PatientSubjectOf = m_Document.CreateElement("subjectOf", m_Namespace);
            PatientSubjectOf.SetAttribute("typeCode", "SBJ");

            XmlElement Leeftijd = m_Document.CreateElement("leeftijd", m_Namespace);
            Leeftijd.SetAttribute("classCode", "OBS");
            Leeftijd.SetAttribute("moodCode", "EVN");
            XmlElement LeeftijdCode = m_Document.CreateElement("code", m_Namespace);
            LeeftijdCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
            LeeftijdCode.SetAttribute("code", "LEEFTIJD");
            XmlElement LeeftijdValue = m_Document.CreateElement("value", m_Namespace);
            XmlAttribute LeeftijdValueAttribute = m_Document.CreateAttribute("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance");
            LeeftijdValueAttribute.Value = "INT";
            LeeftijdValue.SetAttributeNode(LeeftijdValueAttribute);
            LeeftijdValue.SetAttribute("value", m_Patient.Leeftijd.ToString());
            Leeftijd.AppendChild(LeeftijdCode);
            Leeftijd.AppendChild(LeeftijdValue);
            PatientSubjectOf.AppendChild(Leeftijd);

            Patient.AppendChild(PatientSubjectOf);

            a_Target.AppendChild(Patient);
        }


        /// <summary>
        /// Builds the subtraject element: id, code, status and period, then one debit per activity,
        /// the derivedFrom trajectory, the diagnosis when present, and the closing. Keeping
        /// _SchrijfZorgTraject ahead of _SchrijfDiagnose is what gives the diagnosis code the width
        /// of the looked-up specialism.
        /// </summary>
        protected void _SchrijfZorgComponent(XmlElement a_Target, GrouperZorgTraject a_Traject)
        {
            // Only a main trajectory gets priorityNumber 1; for any other trajectory the element
            // is left out.
            if (a_Traject.HoofdTraject)
            {
                XmlElement PriorityNumber = m_Document.CreateElement("priorityNumber", m_Namespace);
                PriorityNumber.SetAttribute("value", "1");
                a_Target.AppendChild(PriorityNumber);
            }

            // sub traject
            XmlElement SubTraject = m_Document.CreateElement("subtraject", m_Namespace);
            SubTraject.SetAttribute("classCode", "ACCT");
            SubTraject.SetAttribute("moodCode", "EVN");

            XmlElement SubTrajectId = m_Document.CreateElement("id", m_Namespace);
            SubTrajectId.SetAttribute("root", "2.16.528.1.1007.3.3.4021.14.3");
            SubTrajectId.SetAttribute("extension", ZorgSubTrajectNummer.ToString());
            // After the warning, a zero number is still written as extension 0.
            if ( ZorgSubTrajectNummer == 0) ZendatixMessageBoxNew.Show("ZorgSubTrajectNummer is nul. Dit is een fout, waarschuw Zendatix Consultancy!");

            XmlElement SubTrajectCode = m_Document.CreateElement("code", m_Namespace);
            SubTrajectCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.2");
            SubTrajectCode.SetAttribute("code", a_Traject.ZorgTypeCode);
            
            XmlElement SubTrajectStatusCode = m_Document.CreateElement("statusCode", m_Namespace);
            // The status is written as completed in every case.
            SubTrajectStatusCode.SetAttribute("code", "completed");

            XmlElement SubTrajectEffectiveTime = m_Document.CreateElement("effectiveTime", m_Namespace);
            XmlElement SubTrajectLow = m_Document.CreateElement("low", m_Namespace);
            // Dates are written as yyyyMMdd, with no time part.
            SubTrajectLow.SetAttribute("value", a_Traject.DatumVan.ToString("yyyyMMdd"));
            SubTrajectEffectiveTime.AppendChild(SubTrajectLow);
            XmlElement SubTrajectHigh = m_Document.CreateElement("high", m_Namespace);
            SubTrajectHigh.SetAttribute("value", a_Traject.DatumTot.ToString("yyyyMMdd"));
            SubTrajectEffectiveTime.AppendChild(SubTrajectHigh);

            SubTraject.AppendChild(SubTrajectId);
            SubTraject.AppendChild(SubTrajectCode);
            SubTraject.AppendChild(SubTrajectStatusCode);
            SubTraject.AppendChild(SubTrajectEffectiveTime);

            // Each activity adds its own debit element; an empty list adds none.
            foreach (GrouperZorgActiviteit Activiteit in a_Traject.Activiteiten)
            {
                _SchrijfZorgActiviteit(SubTraject, Activiteit);
            }
            _SchrijfZorgTraject(SubTraject);

            // Without a diagnosis, the pertinentInformation1 element is left out.
            if (m_Diagnose != null)
            {
                _SchrijfDiagnose(SubTraject, m_Diagnose);
            }

            _SchrijfAfsluiting(SubTraject);

            a_Target.AppendChild(SubTraject);

        }

        /// <summary>
        /// Wraps one activity in a debit element: id, activity code, date, count as repeatNumber,
        /// the performer's code, and the requester's code under inFulfillmentOf.
        /// </summary>
        protected void _SchrijfZorgActiviteit(XmlElement a_Target, GrouperZorgActiviteit a_Activiteit )
        {
            XmlElement Debit = m_Document.CreateElement("debit", m_Namespace);
            Debit.SetAttribute("typeCode", "DEBIT");



            XmlElement ZorgActiviteit = m_Document.CreateElement("zorgactiviteit", m_Namespace);
            ZorgActiviteit.SetAttribute("classCode", "XACT");
            ZorgActiviteit.SetAttribute("moodCode", "EVN");


            XmlElement ActiviteitId = m_Document.CreateElement("id", m_Namespace);
            ActiviteitId.SetAttribute("root", "2.16.528.1.1007.3.3.4021.1.12");
            ActiviteitId.SetAttribute("extension", a_Activiteit.UniekID);
            ZorgActiviteit.AppendChild(ActiviteitId);

            XmlElement ActiviteitCode = m_Document.CreateElement("code", m_Namespace);
            ActiviteitCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.5");
            ActiviteitCode.SetAttribute("code", a_Activiteit.CodeActiviteit);
            ZorgActiviteit.AppendChild(ActiviteitCode);

            XmlElement ActiviteitEffectiveTime = m_Document.CreateElement("effectiveTime", m_Namespace);
            ActiviteitEffectiveTime.SetAttribute("value", a_Activiteit.Datum.ToString("yyyyMMdd"));
            ZorgActiviteit.AppendChild(ActiviteitEffectiveTime);

            XmlElement ActiviteitRepeatNumber = m_Document.CreateElement("repeatNumber", m_Namespace);
            // Aantal goes in as its ToString text, for example 3 becomes "3".
            ActiviteitRepeatNumber.SetAttribute("value", a_Activiteit.Aantal.ToString());
            ZorgActiviteit.AppendChild(ActiviteitRepeatNumber);

            XmlElement ActiviteitPerformer = m_Document.CreateElement("performer", m_Namespace);
            ActiviteitPerformer.SetAttribute("typeCode", "PRF");
            XmlElement AssignedPerson = m_Document.CreateElement("assignedPerson", m_Namespace);
            AssignedPerson.SetAttribute("classCode", "ASSIGNED");
            XmlElement PerformerCode = m_Document.CreateElement("code", m_Namespace);
            PerformerCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.30.4.16");
            PerformerCode.SetAttribute("code", a_Activiteit.CodeUitvoerder);
            AssignedPerson.AppendChild(PerformerCode);     
            
            ActiviteitPerformer.AppendChild(AssignedPerson);
            ZorgActiviteit.AppendChild(ActiviteitPerformer);

            XmlElement ActiviteitFulfillmentOf = m_Document.CreateElement("inFulfillmentOf", m_Namespace);
            ActiviteitFulfillmentOf.SetAttribute("typeCode", "FLFS");
            XmlElement Aanvraag = m_Document.CreateElement("aanvraag", m_Namespace);
            Aanvraag.SetAttribute("classCode", "ACT");
            Aanvraag.SetAttribute("moodCode", "RQO");
            XmlElement Author = m_Document.CreateElement("author", m_Namespace);
            Author.SetAttribute("typeCode", "AUT");
            XmlElement PersonAssigned = m_Document.CreateElement("assignedPerson", m_Namespace);
            PersonAssigned.SetAttribute("classCode", "ASSIGNED");
            XmlElement AuthorCode = m_Document.CreateElement("code", m_Namespace);
            AuthorCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.30.4.16");
            AuthorCode.SetAttribute("code", a_Activiteit.CodeAanvrager);
            PersonAssigned.AppendChild(AuthorCode);
            Author.AppendChild(PersonAssigned);
            Aanvraag.AppendChild(Author);
            ActiviteitFulfillmentOf.AppendChild(Aanvraag);
            ZorgActiviteit.AppendChild(ActiviteitFulfillmentOf);

            Debit.AppendChild(ZorgActiviteit);
            a_Target.AppendChild(Debit);
        }


        /// <summary>
        /// Looks up the subtraject row to set SpecialismeCode, then appends derivedFrom with the
        /// trajectory id, the responsible specialism and, when present, the care demand.
        /// </summary>
        protected void _SchrijfZorgTraject(XmlElement a_Target)
        {

            // The table name is BS plus the location padded to two digits; for example, location 3
            // reads BS03ZorgSubTrajecten.
            DataTable dt = DataTabellen.dtAlgemeen("Select * from BS" + Vestiging.ToString().PadLeft(2, '0') + "ZorgSubTrajecten  where ZorgSubTrajectNummer = " + ZorgSubTrajectNummer.ToString(),1);
            // Without a row, nothing is appended and SpecialismeCode keeps its earlier value, so
            // the diagnosis padding then uses that earlier value.
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }

            // Left-padded to four digits, for example 310 becomes 0310, so it matches the cases in
            // LengteDiagnoseCode.
            SpecialismeCode = dt.Rows[0]["SpecialismeCode"].ToString().PadLeft(4, '0');


            {
                XmlElement DerivedFrom = m_Document.CreateElement("derivedFrom", m_Namespace);
                DerivedFrom.SetAttribute("typeCode", "DRIV");

                XmlElement Zorgtraject = m_Document.CreateElement("zorgtraject", m_Namespace);
                XmlElement ZorgTrajectId = m_Document.CreateElement("id", m_Namespace);
                ZorgTrajectId.SetAttribute("root", "2.16.528.1.1007.3.3.4021.14.2");
                ZorgTrajectId.SetAttribute("extension", m_Traject.ZorgTraject);
                Zorgtraject.AppendChild(ZorgTrajectId);



                XmlElement ZorgAanbieder = m_Document.CreateElement("responsibleParty", m_Namespace);
                XmlElement AssignedPerson = m_Document.CreateElement("assignedPerson", m_Namespace);
                XmlElement AssignedPersonCode = m_Document.CreateElement("code", m_Namespace);
                AssignedPersonCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.30.4.16");

                // If reading the column throws, a message is shown and 0310 is written as the
                // code. The catch does not change SpecialismeCode itself.
                try
                {
                    SpecialismeCode = dt.Rows[0]["SpecialismeCode"].ToString().PadLeft(4, '0');
                    AssignedPersonCode.SetAttribute("code", SpecialismeCode);
                }
                catch
                {
                    ZendatixMessageBoxNew.Show("Geen zorgsubtraject ?");
                    AssignedPersonCode.SetAttribute("code", "0310");
                }

                AssignedPerson.AppendChild(AssignedPersonCode);
                ZorgAanbieder.AppendChild(AssignedPerson);
                Zorgtraject.AppendChild(ZorgAanbieder);
                DerivedFrom.AppendChild(Zorgtraject);



                // The reason element is added only when ZorgVraagCode is not the empty string.
                if (m_Traject.ZorgVraagCode != "")
                {
                    XmlElement Reason = m_Document.CreateElement("reason", m_Namespace);
                    XmlElement ZorgVraag = m_Document.CreateElement("zorgvraag", m_Namespace);
                    XmlElement ZorgVraagCode = m_Document.CreateElement("code", m_Namespace);
                    ZorgVraagCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
                    ZorgVraagCode.SetAttribute("code", "ZORGVRAAG");
                    XmlElement ZorgVraagWaarde = m_Document.CreateElement("value", m_Namespace);
                    ZorgVraagWaarde.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.3.306");
                    ZorgVraagWaarde.SetAttribute("code", m_Traject.ZorgVraagCode);
                    ZorgVraag.AppendChild(ZorgVraagCode);
                    ZorgVraag.AppendChild(ZorgVraagWaarde);
                    Reason.AppendChild(ZorgVraag);
                    Zorgtraject.AppendChild(Reason);
                }

                a_Target.AppendChild(DerivedFrom);
            }

        }



        /// <summary>
        /// Writes the typerendeDiagnose element with priority 1. The code system id ends in the
        /// diagnosis's own SpecialismeCode, while the code width comes from the subtraject's
        /// SpecialismeCode through LengteDiagnoseCode.
        /// </summary>
        protected void _SchrijfDiagnose(XmlElement a_Target, GrouperDiagnose a_Diagnose)
        {
            XmlElement Diagnose = m_Document.CreateElement("pertinentInformation1", m_Namespace);
            Diagnose.SetAttribute("typeCode", "PERT");

            XmlElement DiagnosePriorityNumber = m_Document.CreateElement("priorityNumber", m_Namespace);
            DiagnosePriorityNumber.SetAttribute("value", "1");
            Diagnose.AppendChild(DiagnosePriorityNumber);

            XmlElement DiagnoseItem = m_Document.CreateElement("typerendeDiagnose", m_Namespace);
            DiagnoseItem.SetAttribute("classCode", "OBS");
            DiagnoseItem.SetAttribute("moodCode", "EVN");
            XmlElement DiagnoseCodeType = m_Document.CreateElement("code", m_Namespace);
            DiagnoseCodeType.SetAttribute("codeSystem", "2.16.840.1.113883.5.4");
            DiagnoseCodeType.SetAttribute("code", "DX");

            XmlElement DiagnoseCode = m_Document.CreateElement("value", m_Namespace);
            DiagnoseCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.4." + a_Diagnose.SpecialismeCode.ToString());
            // PadLeft only widens: with width 3, code 7 becomes 007, while 1234 stays 1234.
            DiagnoseCode.SetAttribute("code", a_Diagnose.DiagnoseCode.ToString().PadLeft(LengteDiagnoseCode,'0'));
            DiagnoseItem.AppendChild(DiagnoseCodeType);
            DiagnoseItem.AppendChild(DiagnoseCode);

            Diagnose.AppendChild(DiagnoseItem);
            a_Target.AppendChild(Diagnose);
        }


        /// <summary>
        /// Appends the closing observation with m_AfsluitReden as its reason code. displayName is
        /// fixed text and does not change with the code.
        /// </summary>
        protected void _SchrijfAfsluiting(XmlElement a_Target)
        {
            XmlElement Afsluiting = m_Document.CreateElement("subjectOf", m_Namespace);

            XmlElement AfsluitingItem = m_Document.CreateElement("afsluiting", m_Namespace);
            XmlElement AfsluitingCode = m_Document.CreateElement("code", m_Namespace);
            AfsluitingCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
            AfsluitingCode.SetAttribute("code", "AFSLUITING");

            XmlElement AfsluitingReasonCode = m_Document.CreateElement("reasonCode", m_Namespace);
            AfsluitingReasonCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.11");
            AfsluitingReasonCode.SetAttribute("code", m_AfsluitReden);
            AfsluitingReasonCode.SetAttribute("displayName", "Het subtraject is automatisch gesloten door het systeem, maar het zorgtraject blijft open");

            AfsluitingItem.AppendChild(AfsluitingCode);
            AfsluitingItem.AppendChild(AfsluitingReasonCode);

            Afsluiting.AppendChild(AfsluitingItem);
            a_Target.AppendChild(Afsluiting);

        }
    }

}

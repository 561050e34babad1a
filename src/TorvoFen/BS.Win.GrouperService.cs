/*
 * Builds an HL7 v3 grouper request as an XmlDocument, writes it to a file, and logs it in a
 * database table. Callers fill the patient, diagnosis, care-trajectory and institution objects
 * plus the certificate, URA and request number. Compileer0700 then validates these and builds the
 * envelope. The builder methods each create one element, fill it and append it to the element they
 * are given, so the nesting of the calls matches the nesting of the XML. SchrijfNaar and
 * SchrijfGrouperRequest both read the finished m_Document, so Compileer0700 must succeed before
 * either is useful. Shared fields carry state between steps: SpecialismeCode is fetched in
 * _SchrijfZorgTraject and used later in the same build by _SchrijfDiagnose, and the start date set
 * by SchrijfGrouperRequest affects the next build.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Threading.Tasks;
using System.Data;
using ZendatixUtil;
using System.Xml.Linq;
using System.Windows.Forms;
using BeterSysUtil;

namespace TorvoFen
{
    /// <summary>
    /// Holds the input objects, settings and the XmlDocument under construction for one request;
    /// one instance is filled, compiled, then written or stored.
    /// </summary>
    class GrouperSamenvatting0700
    {
        /// <summary>
        /// Set only by SchrijfGrouperRequest and read by _SchrijfDeclaratieSet during
        /// Compileer0700; until it is set it holds default(DateTime), which is earlier than the
        /// cutoff there, so the privacy parameter is then left out.
        /// </summary>
        private DateTime dateZorgSubTrajectStartDatum;
        /// <summary>
        /// When true, processingCode becomes "T" instead of "P" and the AANSPRAAK value is forced
        /// to "true".
        /// </summary>
        protected bool m_Testing = false;
        /// <summary>
        /// Output path, set through DoelBestandsNaam by SchrijfNaar just before the writer is
        /// created.
        /// </summary>
        protected string m_BestandsNaam;
        /// <summary>
        /// Optional; when null, _SchrijfZorgComponent writes no diagnosis block.
        /// </summary>
        protected GrouperDiagnose m_Diagnose = null;
        /// <summary>
        /// Read by _SchrijfPatient for gender and age, so it must be set before Compileer0700.
        /// </summary>
        protected GrouperPatient m_Patient = null;
        /// <summary>
        /// Read for the declaration id, trajectory number and care-demand code; must be set before
        /// Compileer0700.
        /// </summary>
        protected GrouperZorgTraject m_Traject = null;
        /// <summary>
        /// Supplies the organisation name and AGB number; must be set before Compileer0700.
        /// </summary>
        protected GrouperZorgInstelling m_Instelling = null;
        /// <summary>
        /// Checked against the empty string in Compileer0700 and written as the AssignedDevice id
        /// extension.
        /// </summary>
        protected string m_GrouperCert;
        /// <summary>
        /// Checked against the empty string in Compileer0700 and written as the Organization id
        /// extension.
        /// </summary>
        protected string m_GrouperURA;
        /// <summary>
        /// Null until Compileer0700 assigns the HL7 namespace; every element is created in it.
        /// </summary>
        protected string m_Namespace;
        /// <summary>
        /// Only meaningful during SchrijfNaar, which creates and closes it in one call.
        /// </summary>
        protected XmlWriter m_Writer = null;
        /// <summary>
        /// Replaced by a new document on each Compileer0700 call; SchrijfGrouperRequest stores
        /// nothing while it is still null.
        /// </summary>
        protected XmlDocument m_Document = null;
        /// <summary>
        /// Root element, named after m_FICRCode; it is attached to m_Document only after all its
        /// children are built.
        /// </summary>
        protected XmlElement m_Envelop = null;
        /// <summary>
        /// Padded to two digits in _SchrijfZorgTraject to form the table name, for example 3 gives
        /// BS03ZorgSubTrajecten.
        /// </summary>
        protected int m_Vestiging = 0;
        public string Gebruiker;
        /// <summary>
        /// Used as the subtraject id and in the database lookup; zero triggers a warning in
        /// _SchrijfZorgComponent but the build goes on.
        /// </summary>
        public int ZorgSubTrajectNummer = 0;
        /// <summary>
        /// Must be non-zero before Compileer0700 runs; it becomes the envelope id extension.
        /// </summary>
        public int RequestNumber = 0;
        /// <summary>
        /// Written as the reasonCode of the closing element; "10" unless a caller changes it.
        /// </summary>
        protected string m_AfsluitReden = "10";

        /// <summary>
        /// Written lower-cased ("true"/"false") as the AANSPRAAK value, except in testing mode
        /// where "true" is always sent.
        /// </summary>
        public bool AanspraakZVW { get; set; }
        /// <summary>
        /// Padding width for the diagnosis code, chosen from SpecialismeCode: "0304" gives 3, every
        /// other value gives 2, so diagnosis code 7 becomes "007" or "07".
        /// </summary>
        private int LengteDiagnoseCode
        {
            get
            {
                switch (SpecialismeCode)
                {
                    case "0310":
                        return 2;
                    case "0304":
                        return 3;
                    default:
                        return 2;
                }
            }
        }
        /// <summary>
        /// Starts as "0310" and is overwritten by _SchrijfZorgTraject from the database row, which
        /// runs before _SchrijfDiagnose and so sets its padding width.
        /// </summary>
        private string SpecialismeCode = "0310";

        /// <summary>
        /// Used as the root element name, the schema file name and the interactionId extension;
        /// SchrijfGrouperRequest resets it to the same value.
        /// </summary>
        public string m_FICRCode = "FICR_IN900101NL04";

        public int Vestiging
        {
            get { return m_Vestiging; }
            set { m_Vestiging = value; }
        }

        public string GrouperCert
        {
            get { return m_GrouperCert; }
            set { m_GrouperCert = value; }
        }

        public string GrouperURA
        {
            get { return m_GrouperURA; }
            set { m_GrouperURA = value; }
        }

        public bool Testing
        {
            get { return m_Testing; }
            set
            {
                m_Testing = value;
            }
        }

        public string AfsluitReden
        {
            get { return m_AfsluitReden; }
            set
            {
                m_AfsluitReden = value;
            }
        }

        public string DoelBestandsNaam
        {
            get { return m_BestandsNaam; }
            set
            {
                m_BestandsNaam = value;
            }
        }

        public GrouperPatient Patient
        {
            get { return m_Patient; }
            set { m_Patient = value; }
        }

        public GrouperDiagnose Diagnose
        {
            get { return m_Diagnose; }
            set { m_Diagnose = value; }
        }

        public GrouperZorgTraject Traject
        {
            get { return m_Traject; }
            set { m_Traject = value; }
        }

        public GrouperZorgInstelling Instelling
        {
            get { return m_Instelling; }
            set { m_Instelling = value; }
        }
        /// <summary>
        /// Validates the certificate, URA and request number, then builds the whole request into a
        /// fresh m_Document and returns true; on a failed check it shows a message and returns
        /// false, leaving m_Document unchanged. The checks compare only with the empty string. The
        /// header children are appended in a fixed order, then _SchrijfOrganisatie adds the
        /// ControlActProcess with the full body. The root is attached to the document last.
        /// </summary>
        public bool Compileer0700()
        {
            if (m_GrouperCert == "")
            {
                ZendatixMessageBoxNew.Show("UZI nummer servercertificaat is niet gevuld, procedure afgebroken", "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "n/a");
                return false;
            }
            if (m_GrouperURA == "")
            {
                ZendatixMessageBoxNew.Show("URA code (UZI register abonneecode) nog niet gevuld", "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "n/a");
                return false;
            }
            if (RequestNumber == 0)

            {
                ZendatixMessageBoxNew.Show("RequestNumber is niet gezet, procedure is afgebroken", "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "n/a");
                return false;
            }

            // Every CreateElement below uses this namespace, so it must be assigned before the
            // first element is made.
            m_Namespace = "urn:hl7-org:v3";

            m_Document = new XmlDocument();
            m_Envelop = m_Document.CreateElement(m_FICRCode, m_Namespace);

            // The xsi prefix is bound to the XML Schema instance namespace; the value pairs the
            // namespace with a relative schema path, for example "urn:hl7-org:v3
            // ../schemas/FICR_IN900101NL04.xsd".
            XmlAttribute l_Attribute = m_Document.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
            l_Attribute.Value = m_Namespace + " ../schemas/" + m_FICRCode + ".xsd";
            m_Envelop.SetAttributeNode(l_Attribute);

            XmlElement l_Id = m_Document.CreateElement("id", m_Namespace);
            // The request number from the field identifies this message.
            l_Id.SetAttribute("extension", RequestNumber.ToString());
            l_Id.SetAttribute("root", "2.16.528.1.1007.3.3.4021.1.1");
            m_Envelop.AppendChild(l_Id);

            XmlElement l_CreatieTijd = m_Document.CreateElement("creationTime", m_Namespace);
            // Local time, 14 digits, with seconds; 14:05:09 ends in "140509".
            l_CreatieTijd.SetAttribute("value", DateTime.Now.ToString("yyyyMMddHHmmss"));
            m_Envelop.AppendChild(l_CreatieTijd);

            XmlElement l_VersieCode = m_Document.CreateElement("versionCode", m_Namespace);
            l_VersieCode.SetAttribute("code", "NICTIZEd2005-Okt");
            m_Envelop.AppendChild(l_VersieCode);

            XmlElement l_InteractieId = m_Document.CreateElement("interactionId", m_Namespace);
            l_InteractieId.SetAttribute("extension", m_FICRCode);
            l_InteractieId.SetAttribute("root", "2.16.840.1.113883.1.6");
            m_Envelop.AppendChild(l_InteractieId);

            XmlElement l_ProfielId = m_Document.CreateElement("profileId", m_Namespace);
            l_ProfielId.SetAttribute("root", "2.16.840.1.113883.2.4.3.27.15.12");
            l_ProfielId.SetAttribute("extension", "4.0");
            m_Envelop.AppendChild(l_ProfielId);

            XmlElement l_VerwerkingsCode = m_Document.CreateElement("processingCode", m_Namespace);
            // The only header field that depends on testing mode.
            l_VerwerkingsCode.SetAttribute("code", m_Testing ? "T" : "P");
            m_Envelop.AppendChild(l_VerwerkingsCode);

            XmlElement l_VerwerkingsModusCode = m_Document.CreateElement("processingModeCode", m_Namespace);
            l_VerwerkingsModusCode.SetAttribute("code", "T");
            m_Envelop.AppendChild(l_VerwerkingsModusCode);

            XmlElement l_AcceptatieAckCode = m_Document.CreateElement("acceptAckCode", m_Namespace);
            l_AcceptatieAckCode.SetAttribute("code", "NE");
            m_Envelop.AppendChild(l_AcceptatieAckCode);

            XmlElement l_Ontvanger = m_Document.CreateElement("receiver", m_Namespace);
            XmlElement l_OntvangerApparaat = m_Document.CreateElement("device", m_Namespace);
            XmlElement l_OntvangerId = m_Document.CreateElement("id", m_Namespace);
            // Receiver and sender ids carry nullFlavor instead of a real identifier.
            l_OntvangerId.SetAttribute("nullFlavor", "NA");
            l_OntvangerApparaat.AppendChild(l_OntvangerId);
            l_Ontvanger.AppendChild(l_OntvangerApparaat);
            m_Envelop.AppendChild(l_Ontvanger);


            XmlElement l_Afzender = m_Document.CreateElement("sender", m_Namespace);
            XmlElement l_AfzenderApparaat = m_Document.CreateElement("device", m_Namespace);
            XmlElement l_AfzenderId = m_Document.CreateElement("id", m_Namespace);
            l_AfzenderId.SetAttribute("nullFlavor", "NA");
            XmlElement l_AfzenderProductNaam = m_Document.CreateElement("softwareName", m_Namespace);
            l_AfzenderProductNaam.InnerText = "BeterSys 1.4";
            l_AfzenderApparaat.AppendChild(l_AfzenderId);
            l_AfzenderApparaat.AppendChild(l_AfzenderProductNaam);
            l_Afzender.AppendChild(l_AfzenderApparaat);
            m_Envelop.AppendChild(l_Afzender);




            // Adds the ControlActProcess with the whole payload before the root goes into the
            // document.
            _SchrijfOrganisatie(m_Envelop);

            m_Document.AppendChild(m_Envelop);
            return true;
        }

        /// <summary>
        /// Writes m_Document to the given path as UTF-8 without a byte order mark, tab-indented and
        /// without an XML declaration. It needs a document built by Compileer0700 first.
        /// WriteContentTo writes the document's children, which here is the root element.
        /// </summary>
        public void SchrijfNaar(string a_BestandsNaam)
        {
            DoelBestandsNaam = a_BestandsNaam;
            XmlWriterSettings l_Instellingen = new XmlWriterSettings();
            l_Instellingen.Encoding = new UTF8Encoding(false);
            l_Instellingen.Indent = true;
            l_Instellingen.IndentChars = ("\t");
            l_Instellingen.OmitXmlDeclaration = true;

            m_Writer = XmlWriter.Create(m_BestandsNaam, l_Instellingen);
            m_Document.WriteContentTo(m_Writer);
            m_Writer.Close();
        }

        /// <summary>
        /// Stores the compiled request as a row in the branch's GrouperRequests table and returns
        /// the request number used. When the RequestNumber parameter is zero it is fetched from the
        /// system table; this local value, not the field, is inserted and returned. It also records
        /// the subtraject start date and resets m_FICRCode, which only affect the next
        /// Compileer0700 call. No row is written while m_Document is null, but the number is still
        /// returned.
        /// </summary>
        public async Task<int> SchrijfGrouperRequest(string PatientNummerString, int RequestNumber, bool Test,
            int ZorgTrajectNummer, int ZorgSubTrajectNummer, DateTime ZorgSubTrajectStartDatum)
        {
            dateZorgSubTrajectStartDatum = ZorgSubTrajectStartDatum;
            string SOAPAction = "getDeclaratieResult04";
            m_FICRCode = "FICR_IN900101NL04";

            if (RequestNumber == 0)
            {

                RequestNumber = await DataTabellen.HaalSysteemTabelIntOpNaam("GrouperRequestNumber");
            }

            if (m_Document != null)
            {
                // An empty or non-numeric patient number becomes "0", because it is inserted
                // unquoted into a numeric column.
                if (PatientNummerString == "")
                {
                    PatientNummerString = "0";
                }
                long l_PatientNummer;
                if (!long.TryParse(PatientNummerString, out l_PatientNummer))
                {
                    PatientNummerString = "0";
                }
                // Taken from the static Program field, which GrouperUtil.ZetGebruiker sets.
                Gebruiker = Program.Gebruiker;
                // Reparsing the DOM's InnerXml through XDocument yields an indented string for
                // storage.
                string l_DocumentString = XDocument.Parse(m_Document.InnerXml).ToString();
                // These replacements rewrite value elements serialized with an xsi prefix and
                // redeclaration into plain value elements; strings that do not match exactly are
                // left unchanged.
                l_DocumentString = l_DocumentString.Replace("<xsi:value xsi:type=\"BL\" value=\"false\" xmlns:xsi=\"urn:hl7-org:v3\" />", "<value xsi:type=\"BL\" value=\"false\" />");
                l_DocumentString = l_DocumentString.Replace("<xsi:value xsi:type=\"BL\" value=\"true\" xmlns:xsi=\"urn:hl7-org:v3\" />", "<value xsi:type=\"BL\" value=\"true\" />");
                // Free text goes through _SqlTekst; Productie is the inverse of the Test flag, so
                // a test request stores False.
                await Formulieren.RunSQLAsync("Insert into BS" + Program.VestigingString + "GrouperRequests " +
                "(RequestNumber, Request, Gebruiker, Datum, ZorgTrajectNummer, ZorgSubTrajectNummer, PatientNummer, Productie, SoapAction) values (" +
                RequestNumber.ToString() + ",'" + _SqlTekst(l_DocumentString) + "', '" + _SqlTekst(Gebruiker) + "', " + ZendatixMySql.MaakMySqlDatumTijd(DateTime.Now, true) + ", " +
                ZorgTrajectNummer.ToString() + ", " + ZorgSubTrajectNummer.ToString() + "," +
                PatientNummerString + ", " + (!Test).ToString() + ", '" + SOAPAction + "'); ", true);
            }
            return RequestNumber;
        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal by doubling backslashes and then doubling
        /// single quotes, so a'b\c becomes a''b\\c; null comes back as null and concatenates as an
        /// empty string.
        /// </summary>
        private static string _SqlTekst(string a_Tekst)
        {
            if (a_Tekst == null)
            {
                return null;
            }
            return a_Tekst.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Builds the ControlActProcess: an author device with the certificate number and an
        /// organization with URA and name, then a subject holding the declaration set. It reads
        /// m_Instelling.Naam, so the institution must be set. The subject is filled by
        /// _SchrijfDeclaratieSet before being attached.
        /// </summary>
        protected void _SchrijfOrganisatie(XmlElement a_Target)
        {
            XmlElement l_ControlActProcess = m_Document.CreateElement("ControlActProcess", m_Namespace);
            l_ControlActProcess.SetAttribute("moodCode", "EVN");

            XmlElement l_AuthorOrPerformer = m_Document.CreateElement("authorOrPerformer", m_Namespace);
            l_AuthorOrPerformer.SetAttribute("typeCode", "AUT");

            XmlElement l_Participant = m_Document.CreateElement("participant", m_Namespace);
            XmlElement l_Apparaat = m_Document.CreateElement("AssignedDevice", m_Namespace);

            XmlElement l_ApparaatId = m_Document.CreateElement("id", m_Namespace);
            l_ApparaatId.SetAttribute("extension", m_GrouperCert);
            l_ApparaatId.SetAttribute("root", "2.16.528.1.1007.3.2");
            l_Apparaat.AppendChild(l_ApparaatId);

            XmlElement l_Organisatie = m_Document.CreateElement("Organization", m_Namespace);
            XmlElement l_OrganisatieNummer = m_Document.CreateElement("id", m_Namespace);

            l_OrganisatieNummer.SetAttribute("extension", m_GrouperURA);
            l_OrganisatieNummer.SetAttribute("root", "2.16.528.1.1007.3.3");
            l_Organisatie.AppendChild(l_OrganisatieNummer);
            XmlElement l_OrganisatieNaam = m_Document.CreateElement("name", m_Namespace);
            l_OrganisatieNaam.InnerText = m_Instelling.Naam;
            l_Organisatie.AppendChild(l_OrganisatieNaam);
            l_Apparaat.AppendChild(l_Organisatie);
            l_Participant.AppendChild(l_Apparaat);
            l_AuthorOrPerformer.AppendChild(l_Participant);
            l_ControlActProcess.AppendChild(l_AuthorOrPerformer);

            XmlElement l_Subject = m_Document.CreateElement("subject", m_Namespace);


            // Fills the subject before it is attached, so the element order is author, then
            // subject.
            _SchrijfDeclaratieSet(l_Subject);

            l_ControlActProcess.AppendChild(l_Subject);
            a_Target.AppendChild(l_ControlActProcess);
        }

        /// <summary>
        /// Builds the Declaratiedataset element: id, code, status, author organization, patient
        /// subject, the care component and a subjectOf with parameters. The AANSPRAAK parameter is
        /// always written. The privacy parameter is added only when the stored subtraject start
        /// date is on or after the cutoff in the code, always with value false.
        /// </summary>
        protected void _SchrijfDeclaratieSet(XmlElement a_Target)
        {
            XmlElement l_DeclaratieSet = m_Document.CreateElement("Declaratiedataset", m_Namespace);
            l_DeclaratieSet.SetAttribute("classCode", "ADJUD");
            l_DeclaratieSet.SetAttribute("moodCode", "RQO");


            XmlElement l_Id = m_Document.CreateElement("id", m_Namespace);
            l_Id.SetAttribute("root", "2.16.528.1.1007.3.3.4021.14.8");
            // The trajectory identifier is left-padded with zeros to ten characters, so "1234"
            // becomes "0000001234"; longer values are kept whole.
            l_Id.SetAttribute("extension", m_Traject.Identifier.PadLeft(10, '0'));
            l_DeclaratieSet.AppendChild(l_Id);

            XmlElement l_Code = m_Document.CreateElement("code", m_Namespace);
            l_Code.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
            l_Code.SetAttribute("code", "GROUPER");
            l_DeclaratieSet.AppendChild(l_Code);

            XmlElement l_StatusCode = m_Document.CreateElement("statusCode", m_Namespace);
            l_StatusCode.SetAttribute("code", "active");
            l_DeclaratieSet.AppendChild(l_StatusCode);

            XmlElement l_Auteur = m_Document.CreateElement("author", m_Namespace);
            l_Auteur.SetAttribute("typeCode", "AUT");
            XmlElement l_AssignedOrganization = m_Document.CreateElement("assignedOrganization", m_Namespace);
            XmlElement l_Agb = m_Document.CreateElement("id", m_Namespace);
            l_Agb.SetAttribute("root", "2.16.840.1.113883.2.4.6.1");
            // Author organization id comes from the institution's AGB number.
            l_Agb.SetAttribute("extension", m_Instelling.AGBZNummer);
            l_AssignedOrganization.AppendChild(l_Agb);
            l_Auteur.AppendChild(l_AssignedOrganization);
            l_DeclaratieSet.AppendChild(l_Auteur);

            XmlElement l_Subject = m_Document.CreateElement("subject", m_Namespace);
            l_Subject.SetAttribute("typeCode", "SBJ");


            // Patient block comes before the component, matching the append order.
            _SchrijfPatient(l_Subject);

            l_DeclaratieSet.AppendChild(l_Subject);

            XmlElement l_Component = m_Document.CreateElement("component", m_Namespace);
            l_Component.SetAttribute("typeCode", "COMP");


            _SchrijfZorgComponent(l_Component, m_Traject);

            l_DeclaratieSet.AppendChild(l_Component);

            XmlElement l_SubjectOf = m_Document.CreateElement("subjectOf", m_Namespace);
            l_SubjectOf.SetAttribute("typeCode", "SUBJ");


            XmlElement l_AanspraakParameter = m_Document.CreateElement("parameter", m_Namespace);
            l_AanspraakParameter.SetAttribute("classCode", "OBS");
            l_AanspraakParameter.SetAttribute("moodCode", "EVN");

            XmlElement l_AanspraakCode = m_Document.CreateElement("code", m_Namespace);
            l_AanspraakCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
            l_AanspraakCode.SetAttribute("code", "AANSPRAAK");

            XmlElement l_AanspraakWaarde = m_Document.CreateElement("value", m_Namespace);
            // The xsi:type attribute is created in the schema-instance namespace so the serializer
            // emits an xsi prefix for it.
            XmlAttribute l_ValueType = m_Document.CreateAttribute("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance");
            l_ValueType.InnerText = "BL";
            l_AanspraakWaarde.Attributes.Append(l_ValueType);
            string l_WaardeString = AanspraakZVW.ToString().ToLower();
            // In testing mode the claim is reported as true whatever AanspraakZVW holds.
            if (m_Testing)
            {
                l_AanspraakWaarde.SetAttribute("value", "true");
            }
            else
            {
                l_AanspraakWaarde.SetAttribute("value", l_WaardeString);
            }
            l_AanspraakParameter.AppendChild(l_AanspraakCode);
            l_AanspraakParameter.AppendChild(l_AanspraakWaarde);
            l_SubjectOf.AppendChild(l_AanspraakParameter);

            // Compared with dateZorgSubTrajectStartDatum, which SchrijfGrouperRequest sets; a
            // build done before that call sees the default date and skips this block.
            if (dateZorgSubTrajectStartDatum >= new DateTime(2014, 6, 1))
            {
                XmlElement l_ZACParameter = m_Document.CreateElement("parameter", m_Namespace);
                l_ZACParameter.SetAttribute("classCode", "OBS");
                l_ZACParameter.SetAttribute("moodCode", "EVN");

                XmlElement l_ZACCode = m_Document.CreateElement("code", m_Namespace);
                l_ZACCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
                l_ZACCode.SetAttribute("code", "ZORGACTIVITEITPRIVACY");

                l_ZACParameter.AppendChild(l_ZACCode);

                XmlElement l_ZACWaarde = m_Document.CreateElement("value", m_Namespace);
                XmlAttribute l_ZACValueType = m_Document.CreateAttribute("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance");
                l_ZACValueType.InnerText = "BL";
                l_ZACWaarde.Attributes.Append(l_ZACValueType);
                l_ZACWaarde.SetAttribute("value", "false");

                l_ZACParameter.AppendChild(l_ZACWaarde);
                l_SubjectOf.AppendChild(l_ZACParameter);
            }
            l_DeclaratieSet.AppendChild(l_SubjectOf);
            a_Target.AppendChild(l_DeclaratieSet);
        }

        /// <summary>
        /// Writes the patient element with gender code and an age observation, typed INT through
        /// xsi:type. Gender and age are turned into text with ToString.
        /// </summary>
        protected void _SchrijfPatient(XmlElement a_Target)
        {
            XmlElement l_Patient = m_Document.CreateElement("patient", m_Namespace);
            l_Patient.SetAttribute("classCode", "PAT");

            XmlElement l_PatPers = m_Document.CreateElement("patientPerson", m_Namespace);

            XmlElement l_Geslacht = m_Document.CreateElement("administrativeGenderCode", m_Namespace);
            l_Geslacht.SetAttribute("codeSystem", "2.16.840.1.113883.5.1");
            l_Geslacht.SetAttribute("code", m_Patient.Geslacht.ToString());
            l_PatPers.AppendChild(l_Geslacht);
            l_Patient.AppendChild(l_PatPers);

            XmlElement l_SubjectOf = m_Document.CreateElement("subjectOf", m_Namespace);
            l_SubjectOf.SetAttribute("typeCode", "SBJ");
            XmlElement l_Leeftijd = m_Document.CreateElement("leeftijd", m_Namespace);
            l_Leeftijd.SetAttribute("classCode", "OBS");
            l_Leeftijd.SetAttribute("moodCode", "EVN");
            XmlElement l_Code = m_Document.CreateElement("code", m_Namespace);
            l_Code.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
            l_Code.SetAttribute("code", "LEEFTIJD");

            XmlElement l_Waarde = m_Document.CreateElement("value", m_Namespace);
            XmlAttribute l_Type = m_Document.CreateAttribute("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance");
            l_Type.Value = "INT";
            l_Waarde.SetAttributeNode(l_Type);
            l_Waarde.SetAttribute("value", m_Patient.Leeftijd.ToString());
            l_Leeftijd.AppendChild(l_Code);
            l_Leeftijd.AppendChild(l_Waarde);
            l_SubjectOf.AppendChild(l_Leeftijd);
            l_Patient.AppendChild(l_SubjectOf);
            a_Target.AppendChild(l_Patient);
        }

        /// <summary>
        /// Builds the subtraject element for the given trajectory and appends it to the target.
        /// When the trajectory is a main one, a priorityNumber of 1 is appended first as a sibling.
        /// Inside come id, code, status and the period, then one debit per activity, the trajectory
        /// link, the optional diagnosis and the closing block, in that order.
        /// </summary>
        protected void _SchrijfZorgComponent(XmlElement a_Target, GrouperZorgTraject a_Traject)
        {
            if (a_Traject.HoofdTraject)
            {
                XmlElement l_PrioriteitsNummer = m_Document.CreateElement("priorityNumber", m_Namespace);
                l_PrioriteitsNummer.SetAttribute("value", "1");
                a_Target.AppendChild(l_PrioriteitsNummer);
            }

            XmlElement l_ZorgComponent = m_Document.CreateElement("subtraject", m_Namespace);
            l_ZorgComponent.SetAttribute("classCode", "ACCT");
            l_ZorgComponent.SetAttribute("moodCode", "EVN");


            XmlElement l_Identifier = m_Document.CreateElement("id", m_Namespace);
            l_Identifier.SetAttribute("root", "2.16.528.1.1007.3.3.4021.14.3");
            l_Identifier.SetAttribute("extension", ZorgSubTrajectNummer.ToString());
            // A zero number only raises a warning; the element keeps extension "0" and the build
            // continues.
            if (ZorgSubTrajectNummer == 0)
            {
                ZendatixMessageBoxNew.Show("ZorgSubTrajectNummer is nul. Dit is een fout, waarschuw Voorbeeld Software!", "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "n/a");
            }

            XmlElement l_Code = m_Document.CreateElement("code", m_Namespace);
            l_Code.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.2");
            l_Code.SetAttribute("code", a_Traject.ZorgTypeCode);

            XmlElement l_Status = m_Document.CreateElement("statusCode", m_Namespace);
            // Status is fixed at completed.
            l_Status.SetAttribute("code", "completed");

            XmlElement l_Tijd = m_Document.CreateElement("effectiveTime", m_Namespace);
            XmlElement l_Van = m_Document.CreateElement("low", m_Namespace);
            // Dates are written as eight digits without separators.
            l_Van.SetAttribute("value", a_Traject.DatumVan.ToString("yyyyMMdd"));
            l_Tijd.AppendChild(l_Van);
            XmlElement l_Tot = m_Document.CreateElement("high", m_Namespace);
            l_Tot.SetAttribute("value", a_Traject.DatumTot.ToString("yyyyMMdd"));
            l_Tijd.AppendChild(l_Tot);

            l_ZorgComponent.AppendChild(l_Identifier);
            l_ZorgComponent.AppendChild(l_Code);
            l_ZorgComponent.AppendChild(l_Status);
            l_ZorgComponent.AppendChild(l_Tijd);

            foreach (GrouperZorgActiviteit l_Activiteit in a_Traject.Activiteiten)
            {
                _SchrijfZorgActiviteit(l_ZorgComponent, l_Activiteit);
            }


            // Must run before _SchrijfDiagnose, because it reloads SpecialismeCode, which sets the
            // diagnosis code padding.
            _SchrijfZorgTraject(l_ZorgComponent);
            if (m_Diagnose != null)
            {
                _SchrijfDiagnose(l_ZorgComponent, m_Diagnose);
            }
            _SchrijfAfsluiting(l_ZorgComponent);

            a_Target.AppendChild(l_ZorgComponent);
        }

        /// <summary>
        /// Wraps one activity in a debit element: unique id, activity code, date, repeat count, the
        /// performer's code and the requester's code in an inFulfillmentOf block. The same
        /// codeSystem is used for performer and requester.
        /// </summary>
        protected void _SchrijfZorgActiviteit(XmlElement a_Target, GrouperZorgActiviteit a_Activiteit)
        {
            XmlElement l_Debit = m_Document.CreateElement("debit", m_Namespace);
            l_Debit.SetAttribute("typeCode", "DEBIT");

            XmlElement l_ZorgActiviteit = m_Document.CreateElement("zorgactiviteit", m_Namespace);
            l_ZorgActiviteit.SetAttribute("classCode", "XACT");
            l_ZorgActiviteit.SetAttribute("moodCode", "EVN");

            XmlElement l_ZorgActiviteitIdentifier = m_Document.CreateElement("id", m_Namespace);
            l_ZorgActiviteitIdentifier.SetAttribute("root", "2.16.528.1.1007.3.3.4021.1.12");
            l_ZorgActiviteitIdentifier.SetAttribute("extension", a_Activiteit.UniekID);
            l_ZorgActiviteit.AppendChild(l_ZorgActiviteitIdentifier);

            XmlElement l_Activiteit = m_Document.CreateElement("code", m_Namespace);
            l_Activiteit.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.5");
            l_Activiteit.SetAttribute("code", a_Activiteit.CodeActiviteit);
            l_ZorgActiviteit.AppendChild(l_Activiteit);

            XmlElement l_ActiviteitTijd = m_Document.CreateElement("effectiveTime", m_Namespace);
            l_ActiviteitTijd.SetAttribute("value", a_Activiteit.Datum.ToString("yyyyMMdd"));
            l_ZorgActiviteit.AppendChild(l_ActiviteitTijd);
            XmlElement l_ActiviteitCount = m_Document.CreateElement("repeatNumber", m_Namespace);
            // The activity count goes out as repeatNumber.
            l_ActiviteitCount.SetAttribute("value", a_Activiteit.Aantal.ToString());
            l_ZorgActiviteit.AppendChild(l_ActiviteitCount);

            XmlElement l_Uitvoerder = m_Document.CreateElement("performer", m_Namespace);
            l_Uitvoerder.SetAttribute("typeCode", "PRF");
            XmlElement l_UitvoerderPersoon = m_Document.CreateElement("assignedPerson", m_Namespace);
            l_UitvoerderPersoon.SetAttribute("classCode", "ASSIGNED");
            XmlElement l_UitvoerderID = m_Document.CreateElement("code", m_Namespace);
            l_UitvoerderID.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.30.4.16");
            l_UitvoerderID.SetAttribute("code", a_Activiteit.CodeUitvoerder);
            l_UitvoerderPersoon.AppendChild(l_UitvoerderID);
            l_Uitvoerder.AppendChild(l_UitvoerderPersoon);
            l_ZorgActiviteit.AppendChild(l_Uitvoerder);

            XmlElement l_Aanvraag = m_Document.CreateElement("inFulfillmentOf", m_Namespace);
            l_Aanvraag.SetAttribute("typeCode", "FLFS");
            XmlElement l_AanvraagActiviteit = m_Document.CreateElement("aanvraag", m_Namespace);
            l_AanvraagActiviteit.SetAttribute("classCode", "ACT");
            l_AanvraagActiviteit.SetAttribute("moodCode", "RQO");
            XmlElement l_Aanvrager = m_Document.CreateElement("author", m_Namespace);
            l_Aanvrager.SetAttribute("typeCode", "AUT");
            XmlElement l_AanvragerPersoon = m_Document.CreateElement("assignedPerson", m_Namespace);
            l_AanvragerPersoon.SetAttribute("classCode", "ASSIGNED");
            XmlElement l_AanvragerID = m_Document.CreateElement("code", m_Namespace);
            l_AanvragerID.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.30.4.16");
            l_AanvragerID.SetAttribute("code", a_Activiteit.CodeAanvrager);
            l_AanvragerPersoon.AppendChild(l_AanvragerID);
            l_Aanvrager.AppendChild(l_AanvragerPersoon);
            l_AanvraagActiviteit.AppendChild(l_Aanvrager);
            l_Aanvraag.AppendChild(l_AanvraagActiviteit);
            l_ZorgActiviteit.AppendChild(l_Aanvraag);
            l_Debit.AppendChild(l_ZorgActiviteit);
            a_Target.AppendChild(l_Debit);
        }

        /// <summary>
        /// Looks up the current subtraject row in the branch table and writes a derivedFrom element
        /// with the trajectory number, the responsible specialism and, when present, the
        /// care-demand code. If the query returns null or no rows, it writes nothing and leaves
        /// SpecialismeCode unchanged. The specialism is padded to four digits, so 310 becomes
        /// "0310".
        /// </summary>
        protected void _SchrijfZorgTraject(XmlElement a_Target)
        {
            DataTable dtSubTraj = DataTabellen.dtAlgemeen("Select * from BS" + Vestiging.ToString().PadLeft(2, '0') + "ZorgSubTrajecten  where ZorgSubTrajectNummer = " + ZorgSubTrajectNummer.ToString(), 1);
            if (dtSubTraj == null || dtSubTraj.Rows.Count == 0)
            {
                return;
            }
            // Sets the shared SpecialismeCode that LengteDiagnoseCode later reads.
            SpecialismeCode = dtSubTraj.Rows[0]["SpecialismeCode"].ToString().PadLeft(4, '0');
            XmlElement l_Target = m_Document.CreateElement("derivedFrom", m_Namespace);
            l_Target.SetAttribute("typeCode", "DRIV");
            XmlElement l_ZorgTraject = m_Document.CreateElement("zorgtraject", m_Namespace);
            XmlElement l_ZorgNummer = m_Document.CreateElement("id", m_Namespace);
            l_ZorgNummer.SetAttribute("root", "2.16.528.1.1007.3.3.4021.14.2");
            l_ZorgNummer.SetAttribute("extension", m_Traject.ZorgTraject); //ZorgTrajectNummer
            l_ZorgTraject.AppendChild(l_ZorgNummer);
            XmlElement l_Verantwoordelijke = m_Document.CreateElement("responsibleParty", m_Namespace);
            XmlElement l_VerantwoordelijkBeroep = m_Document.CreateElement("assignedPerson", m_Namespace);
            XmlElement l_VerantwoordelijkSpecialisme = m_Document.CreateElement("code", m_Namespace);
            l_VerantwoordelijkSpecialisme.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.30.4.16");
            // Reads the same column again; if that throws, a message is shown and "0310" is
            // written as the code.
            try
            {
                SpecialismeCode = dtSubTraj.Rows[0]["SpecialismeCode"].ToString().PadLeft(4, '0');
                l_VerantwoordelijkSpecialisme.SetAttribute("code", SpecialismeCode);
            }
            catch
            {
                ZendatixMessageBoxNew.Show("Geen zorgsubtraject ?", "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "n/a");
                l_VerantwoordelijkSpecialisme.SetAttribute("code", "0310");
            }


            l_VerantwoordelijkBeroep.AppendChild(l_VerantwoordelijkSpecialisme);
            l_Verantwoordelijke.AppendChild(l_VerantwoordelijkBeroep);
            l_ZorgTraject.AppendChild(l_Verantwoordelijke);
            // The reason block is omitted when the care-demand code is empty.
            if (m_Traject.ZorgVraagCode != "")
            {
                XmlElement l_Reden = m_Document.CreateElement("reason", m_Namespace);
                XmlElement l_Vraag = m_Document.CreateElement("zorgvraag", m_Namespace);
                XmlElement l_VraagCode = m_Document.CreateElement("code", m_Namespace);
                l_VraagCode.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
                l_VraagCode.SetAttribute("code", "ZORGVRAAG");
                XmlElement l_Waarde = m_Document.CreateElement("value", m_Namespace);
                l_Waarde.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.3.306");
                l_Waarde.SetAttribute("code", m_Traject.ZorgVraagCode);
                l_Vraag.AppendChild(l_VraagCode);
                l_Vraag.AppendChild(l_Waarde);

                l_Reden.AppendChild(l_Vraag);
                l_ZorgTraject.AppendChild(l_Reden);
            }
            l_Target.AppendChild(l_ZorgTraject);
            a_Target.AppendChild(l_Target);
        }

        /// <summary>
        /// Writes the typical diagnosis with priority 1. The codeSystem ends in the diagnosis
        /// object's own specialism code, and the code is left-padded to LengteDiagnoseCode, which
        /// depends on the SpecialismeCode loaded earlier in the same build.
        /// </summary>
        protected void _SchrijfDiagnose(XmlElement a_Target, GrouperDiagnose a_Diagnose)
        {
            XmlElement l_Informatie = m_Document.CreateElement("pertinentInformation1", m_Namespace);
            l_Informatie.SetAttribute("typeCode", "PERT");
            XmlElement l_Prioriteit = m_Document.CreateElement("priorityNumber", m_Namespace);
            l_Prioriteit.SetAttribute("value", "1");
            l_Informatie.AppendChild(l_Prioriteit);
            XmlElement l_Dia = m_Document.CreateElement("typerendeDiagnose", m_Namespace);
            l_Dia.SetAttribute("classCode", "OBS");
            l_Dia.SetAttribute("moodCode", "EVN");
            XmlElement l_Code = m_Document.CreateElement("code", m_Namespace);
            l_Code.SetAttribute("codeSystem", "2.16.840.1.113883.5.4");
            l_Code.SetAttribute("code", "DX");

            XmlElement l_Waarde = m_Document.CreateElement("value", m_Namespace);
            l_Waarde.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.4." + a_Diagnose.SpecialismeCode.ToString()); //Anders dan bij codeSystem van traject!?
            l_Waarde.SetAttribute("code", a_Diagnose.DiagnoseCode.ToString().PadLeft(LengteDiagnoseCode, '0'));

            l_Dia.AppendChild(l_Code);
            l_Dia.AppendChild(l_Waarde);
            l_Informatie.AppendChild(l_Dia);

            a_Target.AppendChild(l_Informatie);
        }

        /// <summary>
        /// Writes the closing block with the reason code from m_AfsluitReden.
        /// </summary>
        protected void _SchrijfAfsluiting(XmlElement a_Target)
        {
            XmlElement l_Deel = m_Document.CreateElement("subjectOf", m_Namespace);
            XmlElement l_Afsluiting = m_Document.CreateElement("afsluiting", m_Namespace);

            XmlElement l_Code = m_Document.CreateElement("code", m_Namespace);
            l_Code.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.1");
            l_Code.SetAttribute("code", "AFSLUITING");
            l_Afsluiting.AppendChild(l_Code);

            XmlElement l_Reden = m_Document.CreateElement("reasonCode", m_Namespace);
            l_Reden.SetAttribute("codeSystem", "2.16.840.1.113883.2.4.3.27.15.11");
            l_Reden.SetAttribute("code", m_AfsluitReden);
            l_Afsluiting.AppendChild(l_Reden);

            l_Deel.AppendChild(l_Afsluiting);

            a_Target.AppendChild(l_Deel);
        }
    }

    /// <summary>
    /// Static setters for process-wide settings on Program; ZetGebruiker must run before
    /// SchrijfGrouperRequest, which copies Program.Gebruiker into the stored row.
    /// </summary>
    public static class GrouperUtil
    {
        public static void ZetGebruiker(string gebruiker)
        {
            Program.Gebruiker = gebruiker;
        }

        public static void ZetVestiging(int Vestiging)
        {
            Program.Vestiging = Vestiging;
        }

        public static void ZetMySQLServer(int MySQLServer)
        {
            Program.MySQLServer = MySQLServer;
        }

        public static void ZetConnectString(string ConnectString)
        {
            Program.ConnectString = ConnectString;
        }
    }
}

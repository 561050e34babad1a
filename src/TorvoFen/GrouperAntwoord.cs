using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using BeterSysUtil;
using MySqlConnector;
using ZendatixUtil;

namespace TorvoFen
{
    /// <summary>
    /// Reads the grouper's answer to one request. The grouper service writes it, as an HL7 v3
    /// FICR_IN910101NL01 message, in the Response column of the request's row in
    /// BS{VV}GrouperRequests before the call to it returns. Errors are the acknowledgementDetail
    /// elements; the declaration element is read by GrouperZorgProductDeclaratie.
    /// </summary>
    public class GrouperAntwoord
    {
        public int Vestiging = Program.Vestiging;
        /// <summary>
        /// When set, each grouper error is also shown to the user.
        /// </summary>
        public bool pubInteractieveFoutmeldingen = true;

        public List<string> Errors = new List<string>();
        public string ErrorDesc0 = "";
        public GrouperZorgProductDeclaratie Declaratie;
        public GrouperHash m_Hash;
        public int m_ZorgSubTrajectNummer;
        public string m_ZorgProductCode;
        public string m_HashZPZV;
        public string m_HashZPZVVersie;
        public string m_HashDIS;
        public string m_HashDISVersie;
        public string m_GrouperNumber = "";
        public string m_DeclaratieSetNummer = "";
        public string m_SoftwareName = "";
        public string m_CertificaatTekst = "";
        public string m_LastCalibrationTime = "";
        public bool m_AanspraakZVW;
        public List<string> m_ZorgActiviteitCodes = new List<string>();

        /// <summary>
        /// The declaration code of the answer, null when it holds no declaration.
        /// </summary>
        public string ZorgProductCodeDeclaratie
        {
            get { return Declaratie?.Code; }
        }

        public string Error(int i)
        {
            return i < Errors.Count ? Errors[i] : "";
        }

        public void LeesRequest(int RequestNumber)
        {
            DataTable dtRequest = DataTabellen.dtAlgemeen("Select ZorgSubTrajectNummer, Response from BS" + Vestiging.ToString().PadLeft(2, '0') +
                "GrouperRequests where RequestNumber = @Request", new MySqlParameter("@Request", RequestNumber));
            if (dtRequest == null || dtRequest.Rows.Count == 0)
            {
                return;
            }
            m_ZorgSubTrajectNummer = Convert.ToInt32(dtRequest.Rows[0]["ZorgSubTrajectNummer"]);
            if (dtRequest.Rows[0]["Response"].ToString() == "")
            {
                return;
            }
            XmlDocument l_Antwoord = new XmlDocument();
            l_Antwoord.LoadXml(dtRequest.Rows[0]["Response"].ToString());

            foreach (XmlElement l_Fout in l_Antwoord.GetElementsByTagName("acknowledgementDetail"))
            {
                string l_Tekst = _Waarde(l_Fout, "text", null);
                if (Errors.Count == 0)
                {
                    ErrorDesc0 = l_Tekst;
                }
                Errors.Add(_Waarde(l_Fout, "code", "code") + ": " + l_Tekst);
                if (pubInteractieveFoutmeldingen)
                {
                    ZendatixMessageBoxNew.Show("Grouper, request " + RequestNumber.ToString() + ": " + Errors[Errors.Count - 1], "");
                }
            }

            XmlElement l_Apparaat = (XmlElement)l_Antwoord.GetElementsByTagName("sender")[0];
            if (l_Apparaat != null)
            {
                m_GrouperNumber = _Waarde(l_Apparaat, "id", "extension");
                m_SoftwareName = _Waarde(l_Apparaat, "softwareName", null);
                m_CertificaatTekst = _Waarde(l_Apparaat, "manufacturerModelName", null);
                m_LastCalibrationTime = _Waarde(l_Apparaat, "lastCalibrationTime", "value");
            }
            XmlElement l_DeclaratieSet = (XmlElement)l_Antwoord.GetElementsByTagName("Declaratiedataset")[0];
            if (l_DeclaratieSet != null)
            {
                m_DeclaratieSetNummer = _Waarde(l_DeclaratieSet, "id", "extension");
            }

            XmlNode l_Declaratie = l_Antwoord.GetElementsByTagName("declaratie")[0];
            if (l_Declaratie == null)
            {
                return;
            }
            Declaratie = new GrouperZorgProductDeclaratie();
            Declaratie.Lees(l_Declaratie);
            m_ZorgProductCode = Declaratie.ProductCode;
            m_AanspraakZVW = Declaratie.m_AanspraakZVW;
            m_ZorgActiviteitCodes = Declaratie.GrouperZorgactiviteiten;
            m_Hash = Declaratie.Hash;
            if (m_Hash != null)
            {
                m_HashZPZV = m_Hash.HashZPZV;
                m_HashZPZVVersie = m_Hash.HashZPZVVersie;
                m_HashDIS = m_Hash.HashDIS;
                m_HashDISVersie = m_Hash.HashDISVersie;
            }
        }

        /// <summary>
        /// The attribute of the first element of that name below a_Element, or its text when
        /// a_Attribuut is null; "" when there is none.
        /// </summary>
        private static string _Waarde(XmlElement a_Element, string a_Naam, string a_Attribuut)
        {
            XmlElement l_Element = (XmlElement)a_Element.GetElementsByTagName(a_Naam)[0];
            if (l_Element == null)
            {
                return "";
            }
            return a_Attribuut == null ? l_Element.InnerText : l_Element.GetAttribute(a_Attribuut);
        }
    }
}

/*
 * Reads one care-product declaration out of an XML element into fields: Lees walks the element's
 * direct children once and picks each known child by name. A hash, a product code, a trajectory
 * code, a ZVW flag and a list of care activities are taken from these children, and any other
 * child name is skipped. _GetFirstChildElement does the nested lookups and returns null when a
 * child is missing, so a missing level makes the next lookup throw.
 */
using System.Collections.Generic;
using System.Xml;

namespace TorvoFen
{
    public class GrouperZorgProductDeclaratie
    {
        protected string m_Code; // Code van het ZP dat gedeclareerd is
        protected GrouperHash m_Hash;
        protected string m_ProductCode; // Code van het ZP dat gedeclareerd is
        protected string m_ZorgTrajectCode; // Code van het verstrekkingstraject in NZa codes, uit crDeclaratieAntwoord
        public bool m_AanspraakZVW; // Is er aanspraak op de ZVW? Gebaseerd op DOT en periodieke samenhang ZVW

        public string ZPZVVersie;
        public string CertificaatVersie;
        public string TabelSetVersie;
        public string HashZAZV;
        public string HashZPZV;
        public string HashDIS;
        public string Code
        {
            get { return m_Code; }
        }

        public string ProductCode
        {
            get { return m_ProductCode; }
        }

        public string ZorgTrajectCode
        {
            get { return m_ZorgTrajectCode; }
        }

        public GrouperHash Hash
        {
            get { return m_Hash; }
        }
        /// <summary>
        /// Only reference3 children add to this list, one entry each, and it is never emptied, so
        /// calling Lees twice on the same instance gives duplicate entries.
        /// </summary>
        public List<string> GrouperZorgactiviteiten = new List<string>();
        /// <summary>
        /// When a child name repeats, later children overwrite the scalar fields, while reference3
        /// children accumulate.
        /// </summary>
        public void Lees(XmlNode a_Element)
        {
            foreach (XmlNode l_Node in a_Element.ChildNodes)
            {
                switch (l_Node.Name)
                {
                    case "code":
                        // Any failure to read the code attribute, such as a missing attribute, is
                        // swallowed here and m_Code keeps its previous value, which is null on a
                        // fresh object.
                        if (l_Node.InnerText != "" || l_Node.OuterXml != "")
                        {
                            try
                            {
                                m_Code = l_Node.Attributes.GetNamedItem("code").Value;
                            }
                            catch { }
                        }
                        break;
                    case "derivation":
                        XmlNode l_hashTotal = _GetFirstChildElement(l_Node, "hashTotal");
                        m_Hash = new GrouperHash();
                        m_Hash.Lees(l_hashTotal);
                        // HashZPZV and ZPZVVersie are copied only when the hash has a ZPZV value,
                        // so otherwise they keep whatever they held before.
                        if (m_Hash.HashZPZV != null)
                        {
                            HashZPZV = m_Hash.HashZPZV;
                            ZPZVVersie = m_Hash.Method;
                        }
                        break;
                    case "derivedFrom3":
                        XmlNode l_zorgproduct = _GetFirstChildElement(l_Node, "zorgproduct");
                        XmlNode l_ProductCode = _GetFirstChildElement(l_zorgproduct, "code");
                        m_ProductCode = l_ProductCode.Attributes.GetNamedItem("code").Value;
                        break;
                    case "derivedFrom4":
                        // A plain substring test on the inner XML, so "true" anywhere inside sets
                        // the flag, and the flag is never set back to false.
                        if (l_Node.InnerXml.IndexOf("true") > -1)
                        {
                            m_AanspraakZVW = true;
                        }
                        break;
                    case "reference":
                        XmlNode l_subTraject = _GetFirstChildElement(l_Node, "subtraject");
                        XmlNode l_traject = _GetFirstChildElement(l_subTraject, "id");
                        m_ZorgTrajectCode = l_traject.Attributes.GetNamedItem("extension").Value;
                        break;
                    case "reference3":
                        // The extension attribute is read from the first child node of
                        // zorgactiviteit, so that node must be an element that carries the
                        // attribute.
                        string ZorgActiviteit = _GetFirstChildElement(l_Node, "zorgactiviteit").FirstChild.Attributes.GetNamedItem("extension").Value;
                        GrouperZorgactiviteiten.Add(ZorgActiviteit);
                        break;
                }
            }
        }

        /// <summary>
        /// Searches direct children only and matches the full Name, including any namespace prefix;
        /// the first match wins.
        /// </summary>
        protected XmlNode _GetFirstChildElement(XmlNode a_Node, string a_Child)
        {
            foreach (XmlNode l_Child in a_Node.ChildNodes)
            {
                if (l_Child.Name == a_Child)
                {
                    return l_Child;
                }
            }

            return null;
        }
    }
}

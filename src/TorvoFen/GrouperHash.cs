/*
 * Reads a hash value and its method code from the child nodes of an XML element. The value is
 * stored under one of three read-only slots, ZAZV, ZPZV or DIS, chosen by the method code. Lees
 * walks the children in document order, so a value node must come before the methodCode node it
 * belongs to. The ZPZV and DIS slots also keep the method code as their version.
 */
using System.Xml;
using System.Windows.Forms;
using ZendatixUtil;

namespace TorvoFen
{
    public class GrouperHash
    {
        protected string m_Waarde;
        protected string m_Method;
        protected string m_HashZAZV;
        protected string m_HashZPZV;

        protected string m_HashZPZVVersie;
        protected string m_HashDIS;
        protected string m_HashDISVersie;

        public string Waarde
        {
            get
            {
                return m_Waarde;
            }
        }
        public string Method
        {
            get
            {
                return m_Method;
            }
        }
        public string HashZAZV
        {
            get
            {
                return m_HashZAZV;
            }
        }
        public string HashZPZV
        {
            get
            {
                return m_HashZPZV;
            }
        }
        public string HashZPZVVersie
        {
            get
            {
                return m_HashZPZVVersie;
            }
        }
        public string HashDIS
        {
            get
            {
                return m_HashDIS;
            }
        }
        public string HashDISVersie
        {
            get
            {
                return m_HashDISVersie;
            }
        }


        /// <summary>
        /// Always returns true. An unknown method code shows a message box rather than failing, and
        /// a methodCode node with no code attribute throws on the Value read.
        /// </summary>
        public bool Lees(XmlNode a_Element)
        {
            foreach (XmlNode l_Node in a_Element.ChildNodes)
            {
                if (l_Node.Name == "value")
                {
                    m_Waarde = l_Node.InnerText;
                }
                else if (l_Node.Name == "methodCode")
                {
                    // This uses whatever the last earlier value node held, or null if none came
                    // first. For example, children value "abc" then methodCode "DIS.202" set
                    // HashDIS to "abc" and HashDISVersie to "DIS.202".
                    m_Method = l_Node.Attributes.GetNamedItem("code").Value;
                    if (m_Method == "ZAZV.201")
                    {
                        m_HashZAZV = m_Waarde;
                    }
                    else if (m_Method == "ZPZV.201" || m_Method == "ZPZV.300" || m_Method == "ZPZV.301")
                    {
                        m_HashZPZV = m_Waarde;
                        m_HashZPZVVersie = m_Method;
                    }
                    else if (m_Method == "DIS.201" || m_Method == "DIS.202" || m_Method == "DIS.203")
                    {
                        m_HashDIS = m_Waarde;
                        m_HashDISVersie = m_Method;
                    }
                    else
                    {
                        ZendatixMessageBoxNew.Show("Onbekende Hash code: " + m_Method, "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "n/a");
                        // Only HashDIS is cleared here. HashZAZV and HashZPZV keep any values set
                        // by earlier methodCode nodes.
                        m_HashDIS = "";
                    }
                }
            }
            return true;
        }
    }
}

/*
 * Groups the care activities of one trajectory with its period, main-trajectory flag, identifier,
 * care type and care-demand codes. NieuweActiviteit adds an activity: it creates one, appends it
 * to the list and returns it so the caller can fill it in place.
 */
namespace TorvoFen
{
    using System;
    using System.Collections;

    internal class GrouperZorgTraject
    {
        /// <summary>
        /// Untyped list; entries added through NieuweActiviteit are GrouperZorgActiviteit objects,
        /// but the setter can swap in any list.
        /// </summary>
        protected ArrayList m_Activiteiten = new ArrayList();
        protected bool m_HoofdTraject;
        protected string m_Identifier;
        protected DateTime m_DatumVan;
        protected DateTime m_DatumTot;

        protected string m_ZorgTypeCode;
        protected string m_ZorgVraagCode;

        public ArrayList Activiteiten
        {
            get { return this.m_Activiteiten; }
            set { this.m_Activiteiten = value; }
        }

        public GrouperZorgActiviteit NieuweActiviteit()
        {
            GrouperZorgActiviteit item = new GrouperZorgActiviteit();
            this.m_Activiteiten.Add(item);
            return item;
        }

        public DateTime DatumVan
        {
            get { return this.m_DatumVan; }
        }

        public DateTime DatumTot
        {
            get { return this.m_DatumTot; }
        }

        /// <summary>
        /// DatumVan and DatumTot have no setters and are set together only here; neither date is
        /// checked against the other.
        /// </summary>
        public void SetTijdsDuur(DateTime a_DatumVan, DateTime a_DatumTot)
        {
            this.m_DatumVan = a_DatumVan;
            this.m_DatumTot = a_DatumTot;
        }

        public bool HoofdTraject
        {
            get { return this.m_HoofdTraject; }
            set { this.m_HoofdTraject = value; }
        } 

        public string ZorgTraject { get; set; }

        public string Identifier
        {
            get { return this.m_Identifier; }
            set { this.m_Identifier = value; }
        }

        public string ZorgTypeCode
        {
            get { return this.m_ZorgTypeCode; }
            set { this.m_ZorgTypeCode = value; }
        }

        public string ZorgVraagCode
        {
            get { return this.m_ZorgVraagCode; }
            set { this.m_ZorgVraagCode = value; }
        }
    }
}

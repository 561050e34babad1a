/*
 * Holds one care activity as passed to the grouper: an identifier, an activity code, requesting
 * and performing codes, a date and a count, each behind a plain property over a public field.
 */
namespace TorvoFen
{
    using System;

    internal class GrouperZorgActiviteit
    {
        public string m_UniekID;
        public string m_CodeActiviteit;
        public string m_CodeAanvrager;
        public string m_CodeUitvoerder;
        public DateTime m_Datum;

        public string UniekID
        {
            get { return this.m_UniekID; }
            set { this.m_UniekID = value; }
        }

        public string CodeActiviteit
        {
            get { return this.m_CodeActiviteit; }
            set { this.m_CodeActiviteit = value; }
        }

        public string CodeAanvrager
        {
            get { return this.m_CodeAanvrager; }
            set { this.m_CodeAanvrager = value; }
        }

        public string CodeUitvoerder
        {
            get { return this.m_CodeUitvoerder; }
            set { this.m_CodeUitvoerder = value; }
        }

        public DateTime Datum
        {
            get { return this.m_Datum; }
            set { this.m_Datum = value; }
        }

        public int Aantal
        {
            get { return this.m_Aantal; }
            set { this.m_Aantal = value; }
        }
        /// <summary>
        /// Starts at 1, so an activity whose count is never set counts once.
        /// </summary>
        public int m_Aantal = 1;
    }
}

/*
 * Holds a care institution's name and AGBZ number as two plain get/set properties with no checks.
 */
namespace TorvoFen
{
    internal class GrouperZorgInstelling
    {
        protected string m_AGBZNummer;
        protected string m_Naam;

        public string Naam
        {
            get { return this.m_Naam; }
            set { this.m_Naam = value; }
        }

        public string AGBZNummer
        {
            get { return this.m_AGBZNummer; }
            set { this.m_AGBZNummer = value; }
        }
    }
}

/*
 * Holds a patient's Leeftijd and Geslacht. Geslacht is stored as a string, and three static fields
 * give its usual values.
 */
namespace TorvoFen
{
    class GrouperPatient
    {
        /// <summary>
        /// Leeftijd starts at -1 until a value is set.
        /// </summary>
        protected int m_Leeftijd = -1;
        /// <summary>
        /// This copies GeslachtMan, "M", when the object is built. The setter accepts any string,
        /// not just the three static values.
        /// </summary>
        protected string m_Geslacht = GeslachtMan;

        public static string GeslachtMan = "M";
        public static string GeslachtVrouw = "F";
        public static string GeslachtOnbekend = "UN";

        public int Leeftijd
        {
            get
            {
                return m_Leeftijd;
            }
            set
            {
                m_Leeftijd = value;
            }
        }

        public string Geslacht
        {
            get
            {
                return m_Geslacht;
            }
            set
            {
                m_Geslacht = value;
            }

        }
    }
}

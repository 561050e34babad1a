/*
 * Holds a SpecialismeCode and a DiagnoseCode as plain integer properties that can be read and
 * written freely, with no validation or range checks.
 */
namespace TorvoFen
{
    class GrouperDiagnose
    {
        /// <summary>
        /// Both codes start at 0 until they are set, because neither field has an initialiser.
        /// </summary>
        protected int m_SpecialismeCode;
        protected int m_DiagnoseCode;

        public int SpecialismeCode
        {
            get
            {
                return m_SpecialismeCode;
            }
            set
            {
                m_SpecialismeCode = value;
            }
        }
        public int DiagnoseCode
        {
            get
            {
                return m_DiagnoseCode;
            }
            set
            {
                m_DiagnoseCode = value;
            }
        }

    }
}

using System;
using System.Data;
using System.Threading.Tasks;
using MySqlConnector;
using TorvoFen;

namespace BeterSysUtil
{
    public static class ZoekGegevens
    {
        /// <summary>
        /// The policy number of the insurance row that ZoekActueleZKV found last, or empty.
        /// </summary>
        public static string pubPolisNummer = "";

        /// <summary>
        /// The insurer of the patient on Datum, from the patient's insurance rows; the latest row
        /// in force wins. 0 when the patient has none on that date.
        /// </summary>
        public static Task<int> ZoekActueleZKV(int Vestiging, int PatientNummer, DateTime Datum)
        {
            pubPolisNummer = "";
            DataTable dtPatientZKV = DataTabellen.dtAlgemeen("Select * from BS" + Vestiging.ToString().PadLeft(2, '0') + "PatientZKV where PatientNummer = @Patient " +
                "and PatZKVDatumVanaf <= @Datum and (isnull(PatZKVDatumEinde) or PatZKVDatumEinde >= @Datum) order by PatZKVDatumVanaf desc",
                new MySqlParameter("@Patient", PatientNummer), new MySqlParameter("@Datum", Datum.Date));
            if (dtPatientZKV == null || dtPatientZKV.Rows.Count == 0)
            {
                return Task.FromResult(0);
            }
            pubPolisNummer = dtPatientZKV.Rows[0]["PatZKVPolisNummer"].ToString();
            return Task.FromResult(Convert.ToInt32(dtPatientZKV.Rows[0]["ZKVNummer"]));
        }

        /// <summary>
        /// Whether the insurer's contract in force on Datum bills the patient; false without one.
        /// </summary>
        public static bool InvoiceToPatient(int ZKVNummer, DateTime Datum)
        {
            DataTable dtZKVContract = DataTabellen.dtAlgemeen("Select InvoiceToPatient from BS" + Program.VestigingString + "ZKVContract " +
                "where ZKVNummer = @ZKV and DatumVanaf <= @Datum and DatumEinde >= @Datum",
                new MySqlParameter("@ZKV", ZKVNummer), new MySqlParameter("@Datum", Datum.Date));
            return dtZKVContract != null && dtZKVContract.Rows.Count > 0 && Convert.ToBoolean(dtZKVContract.Rows[0]["InvoiceToPatient"]);
        }
    }
}

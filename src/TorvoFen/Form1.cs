/*
 * When the window loads, the app settings are read, passed on through GrouperUtil, and the
 * vestiging's row is loaded into Program.dtVestiging. Each button reads its number fields through
 * LeesGetal and runs one grouper job through a static method that takes plain values. It then
 * calls ToonMeldingen, which gathers and clears the message lists of GrouperZorgSubTraject and
 * GrouperBeterSys and shows them in one report. These jobs share static state with other classes:
 * Program.dtVestiging, those message lists and GrouperBeterSys.pubRequestBestand.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using BeterSysUtil;
using MySqlConnector;
using ZendatixUtil;

namespace TorvoFen
{
    /// <summary>
    /// The main window: a field for each input and a button for each job. After a job the job's
    /// messages are shown.
    /// </summary>
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // A missing Vestiging or MySQLServer key gives null, which Convert.ToInt32 turns into
            // 0. A value that is not a number throws before anything is set.
            KoppelInstellingen(ConfigurationManager.AppSettings["Gebruiker"], Convert.ToInt32(ConfigurationManager.AppSettings["Vestiging"]),
                Convert.ToInt32(ConfigurationManager.AppSettings["MySQLServer"]), ConfigurationManager.AppSettings["ConnectString"]);
            // DateTime.Today carries no time of day, so the peildatum starts at midnight today.
            dtpPeilDatum.Value = DateTime.Today;
        }

        /// <summary>
        /// Passes the settings to the program through GrouperUtil and loads the vestiging's row,
        /// with its grouper settings, into Program.dtVestiging.
        /// </summary>
        public static void KoppelInstellingen(string Gebruiker, int Vestiging, int MySQLServer, string ConnectString)
        {
            GrouperUtil.ZetGebruiker(Gebruiker);
            GrouperUtil.ZetVestiging(Vestiging);
            GrouperUtil.ZetMySQLServer(MySQLServer);
            GrouperUtil.ZetConnectString(ConnectString);
            // This query runs after the four Zet calls, which first pass the settings on. A
            // failing query leaves dtVestiging null after a message, and an unknown vestiging
            // leaves it an empty table.
            Program.dtVestiging = DataTabellen.dtAlgemeen("Select * from BSccVestigingen where VestigingNummer = @Vestiging",
                new MySqlParameter("@Vestiging", Vestiging));
        }

        /// <summary>
        /// Sub-trajectories with the columns of their trajectory, patient and insurer that the
        /// grouper jobs read. Patient.PatientNummer comes back as PatientNummer1, and EindDatum is
        /// the end date or else the expected end date.
        /// </summary>
        private static DataTable ZorgSubTrajectenMetGegevens(string Voorwaarde, MySqlParameter Parameter)
        {
            // Voorwaarde is pasted into the where clause as text, and Parameter fills the one
            // placeholder it names. The inner joins drop a sub-trajectory whose trajectory or
            // patient row is missing. The left join keeps one without an insurer, with ZKVRoepnaam
            // null. With no end date, EindDatum takes the prognosis, and if both are null it is
            // null.
            return DataTabellen.dtAlgemeen("Select ZorgSubTrajecten.*, Zorgtrajecten.HoofdDiagnoseCode, Zorgtrajecten.ArtsNummer, Patient.PatientNummer, " +
                "Patient.PatientGeslacht, year(Patient.PatientGeboorteDatum) as GeboorteJaar, ZKV.ZKVRoepnaam, " +
                "ifnull(ZorgSubTrajecten.ZorgSubTrajectEindDatum, ZorgSubTrajecten.ZorgSubTrajectEindDatumPrognose) as EindDatum " +
                "from BS" + Program.VestigingString + "ZorgSubTrajecten as ZorgSubTrajecten " +
                "inner join BS" + Program.VestigingString + "Zorgtrajecten as Zorgtrajecten on ZorgSubTrajecten.ZorgTrajectNummer = Zorgtrajecten.ZorgtrajectNummer " +
                "inner join BS" + Program.VestigingString + "Patient as Patient on ZorgSubTrajecten.PatientNummer = Patient.PatientNummer " +
                "left outer join BSccZiektekostenVerzekeraars as ZKV on ZorgSubTrajecten.ZorgSubTrajectZKV = ZKV.ZKVNummer " +
                "where " + Voorwaarde + " order by ZorgSubTrajecten.ZorgSubTrajectNummer", Parameter);
        }

        private static DataRow[] ZorgSubTraject(int ZorgSubTrajectNummer)
        {
            // Select() with no filter returns every row. An unknown number gives an empty array,
            // which GrouperRequestMaken checks.
            return ZorgSubTrajectenMetGegevens("ZorgSubTrajecten.ZorgSubTrajectNummer = @Nummer", new MySqlParameter("@Nummer", ZorgSubTrajectNummer)).Select();
        }

        /// <summary>
        /// The trajectory caches are emptied first, so trajectories added since the last run are
        /// seen.
        /// </summary>
        public static async Task<bool> ZorgSubTrajectenAanmaken(int ZorgTrajectNummer, int PatientNummer)
        {
            clZorgSubTrajecten.ResetDataTables();
            // The Alle button passes 0 for both the trajectory and the patient.
            return await clZorgSubTrajecten.CreateZorgSubTrajecten(ZorgTrajectNummer, PatientNummer);
        }

        /// <summary>
        /// Builds and stores the grouper request of one sub-trajectory from its treatments, and
        /// writes it to Bestand as well. Returns the request number, 0 when none was made.
        /// </summary>
        public static async Task<int> GrouperRequestMaken(int ZorgSubTrajectNummer, bool AcceptatieOmgeving, string Bestand)
        {
            DataRow[] drZorgSubTraject = ZorgSubTraject(ZorgSubTrajectNummer);
            if (drZorgSubTraject.Length == 0)
            {
                ZendatixMessageBoxNew.Show("Zorgsubtraject " + ZorgSubTrajectNummer.ToString() + " niet gevonden", "");
                return 0;
            }
            DataRow dr = drZorgSubTraject[0];
            // Convert.ToDateTime throws on a null start date, and below on a null EindDatum, which
            // happens when both end dates are empty.
            DateTime StartDatum = Convert.ToDateTime(dr["ZorgSubTrajectStartDatum"]);
            // Treatments are taken from the whole trajectory between the sub-trajectory's start
            // and end. The last argument is true only when IgnoreCryoCoagulatie reads as the text
            // 1.
            DataTable dtBehandelingen = GrouperBeterSys.dtZorgActiviteitenBijSubTraject(Program.VestigingString, dr["ZorgTrajectNummer"].ToString(),
                StartDatum, Convert.ToDateTime(dr["EindDatum"]), dr["IgnoreCryoCoagulatie"].ToString() == "1");
            // The file path reaches CreateGrouperRequest through this static field. It is emptied
            // right after the call so that it does not carry over to a later request.
            GrouperBeterSys.pubRequestBestand = Bestand;
            // Age is the start year minus the birth year, so a start year of 2020 with a birth
            // year of 1980 gives 40, whatever the birthday. Gender is the first letter of
            // PatientGeslacht. The appended v makes an empty value give 'v' instead of throwing.
            int RequestNumber = await GrouperBeterSys.CreateGrouperRequest(Program.Vestiging, Program.ConnectString, AcceptatieOmgeving, dr, dtBehandelingen,
                StartDatum.Year - Convert.ToInt32(dr["GeboorteJaar"]), (dr["PatientGeslacht"].ToString() + "v")[0], Convert.ToInt32(dr["SpecialismeCode"]), Program.dtVestiging);
            GrouperBeterSys.pubRequestBestand = "";
            return RequestNumber;
        }

        public static async Task<bool> AanbiedenGrouper(int ZorgSubTrajectNummer, bool AcceptatieOmgeving)
        {
            // The sub-trajectory is looked up again here, so an unknown number reaches
            // ZorgSubTrajectAanbiedenGrouper as an empty array.
            return await GrouperZorgSubTraject.ZorgSubTrajectAanbiedenGrouper(ZorgSubTraject(ZorgSubTrajectNummer), AcceptatieOmgeving,
                Program.Vestiging, Program.MySQLServer, Program.dtVestiging);
        }

        /// <summary>
        /// Work in progress at PeilDatum over the sub-trajectories started by then, against the OHW
        /// rows stored so far.
        /// </summary>
        public static async Task BerekenenOHW(DateTime PeilDatum, int ContractGroepStandaard)
        {
            MySqlParameter Peil = new MySqlParameter("@PeilDatum", PeilDatum.Date);
            // Only the start date limits the sub-trajectories. Ones that ended before the
            // peildatum are included as well.
            DataTable dtZorgSubTrajecten = ZorgSubTrajectenMetGegevens("ZorgSubTrajecten.ZorgSubTrajectStartDatum <= @PeilDatum", Peil);
            DataTable dtOHWRegels = DataTabellen.dtAlgemeen("Select * from BS" + Program.VestigingString + "ZorgSubTrajectenOHW");
            // The same condition goes in twice: as a query parameter above, and here as literal
            // text built by MaakMySqlDatum. All OHW rows are passed, unfiltered.
            await TestGrouper.AanbiedenTestGrouper("", "ZorgSubTrajectStartDatum <= " + ZendatixMySql.MaakMySqlDatum(PeilDatum), dtZorgSubTrajecten,
                ContractGroepStandaard, dtOHWRegels, 0, 0, 0, PeilDatum.Date);
        }

        /// <summary>
        /// Shows the messages that the jobs collected, once.
        /// </summary>
        private static void ToonMeldingen()
        {
            // The lists are copied before being cleared, so the report keeps its messages and the
            // next job starts from empty lists.
            List<string> Meldingen = new List<string>(GrouperZorgSubTraject.pubListMessages);
            GrouperZorgSubTraject.pubListMessages.Clear();
            // Only this second list is checked for null. The first one is copied and cleared
            // without a check.
            if (GrouperBeterSys.pubListMessages != null)
            {
                Meldingen.AddRange(GrouperBeterSys.pubListMessages);
                GrouperBeterSys.pubListMessages.Clear();
            }
            if (Meldingen.Count > 0)
            {
                // The report is modal, so the click handler waits until it is closed.
                new clFastReportMeldingen() { pubRapportTitel = "Meldingen", pubShowModal = true, pubListMeldingen = Meldingen }.ToonMeldingen();
            }
        }

        /// <summary>
        /// False, after a message, when the field holds no whole number. An empty field gives Leeg
        /// where the job allows that.
        /// </summary>
        private static bool LeesGetal(TextBox Veld, Label Naam, int? Leeg, out int Getal)
        {
            // An out parameter must be set on every path, so Getal first gets Leeg or 0. TryParse
            // overwrites it, and leaves 0 when it fails.
            Getal = Leeg ?? 0;
            // An empty field passes only when Leeg has a value. For example, Leeg -1 with a field
            // of spaces gives true and -1. With Leeg null, the empty text fails TryParse and the
            // message is shown.
            if (Veld.Text.Trim() == "" && Leeg.HasValue)
            {
                return true;
            }
            if (int.TryParse(Veld.Text.Trim(), out Getal))
            {
                return true;
            }
            ZendatixMessageBoxNew.Show(Naam.Text + " moet een getal zijn", "");
            return false;
        }

        private async void btnZorgSubTrajectenAanmaken_Click(object sender, EventArgs e)
        {
            // && stops at the first bad field, so at most one message is shown and no job runs.
            if (LeesGetal(txtZorgTraject, lblZorgTraject, null, out int ZorgTraject) && LeesGetal(txtPatient, lblPatient, null, out int Patient))
            {
                await ZorgSubTrajectenAanmaken(ZorgTraject, Patient);
                ToonMeldingen();
            }
        }

        private async void btnAlleZorgSubTrajecten_Click(object sender, EventArgs e)
        {
            await ZorgSubTrajectenAanmaken(0, 0);
            ToonMeldingen();
        }

        private async void btnGeenZA_Click(object sender, EventArgs e)
        {
            if (LeesGetal(txtZorgSubTraject, lblZorgSubTraject, null, out int ZorgSubTraject))
            {
                await clZorgSubTrajecten.ZSTGeenZA(ZorgSubTraject, chkGeenZA.Checked);
                ToonMeldingen();
            }
        }

        private async void btnZKVBepalen_Click(object sender, EventArgs e)
        {
            // An empty field is allowed here and passes -1 as the sub-trajectory number. The other
            // -1 and false are fixed.
            if (LeesGetal(txtZorgSubTraject, lblZorgSubTraject, -1, out int ZorgSubTraject))
            {
                await GrouperBeterSys.BerekenZKVbijSubTraject(ZorgSubTraject, -1, false);
                ToonMeldingen();
            }
        }

        private async void btnGrouperRequest_Click(object sender, EventArgs e)
        {
            if (LeesGetal(txtZorgSubTraject, lblZorgSubTraject, null, out int ZorgSubTraject))
            {
                // The file is named after the sub-trajectory in the user's temp folder.
                // Sub-trajectory 12, for example, gives GrouperRequestZST12.xml.
                string Bestand = Path.Combine(Path.GetTempPath(), "GrouperRequestZST" + ZorgSubTraject.ToString() + ".xml");
                int RequestNumber = await GrouperRequestMaken(ZorgSubTraject, chkAcceptatieOmgeving.Checked, Bestand);
                // A result of 0 means no request was made. The collected messages are still shown
                // below.
                if (RequestNumber > 0)
                {
                    // The new number is put in the request field, which the Verwerk
                    // grouperantwoord button reads.
                    txtRequestNummer.Text = RequestNumber.ToString();
                    ZendatixMessageBoxNew.Show("Grouperrequest " + RequestNumber.ToString() + " is opgeslagen, en geschreven naar " + Bestand, "");
                }
                ToonMeldingen();
            }
        }

        private async void btnAanbiedenGrouper_Click(object sender, EventArgs e)
        {
            if (LeesGetal(txtZorgSubTraject, lblZorgSubTraject, null, out int ZorgSubTraject))
            {
                await AanbiedenGrouper(ZorgSubTraject, chkAcceptatieOmgeving.Checked);
                ToonMeldingen();
            }
        }

        private async void btnVerwerkGrouperantwoord_Click(object sender, EventArgs e)
        {
            if (LeesGetal(txtRequestNummer, lblRequestNummer, null, out int RequestNummer))
            {
                await GrouperZorgSubTraject.VerwerkGrouperResponse(RequestNummer);
                ToonMeldingen();
            }
        }

        private async void btnBerekenenOHW_Click(object sender, EventArgs e)
        {
            if (LeesGetal(txtContractGroep, lblContractGroep, null, out int ContractGroep))
            {
                // The picker's value can carry a time of day. BerekenenOHW uses only its date.
                await BerekenenOHW(dtpPeilDatum.Value, ContractGroep);
                ToonMeldingen();
            }
        }

        private async void btnControleerStartDatum_Click(object sender, EventArgs e)
        {
            // An empty field is allowed here and passes 0 as the trajectory number.
            if (LeesGetal(txtZorgTraject, lblZorgTraject, 0, out int ZorgTraject))
            {
                await GrouperBeterSys.ControleerSubTrajectStartDatum(Program.Vestiging, ZorgTraject);
                ToonMeldingen();
            }
        }

        private void btnTestaanlevering_Click(object sender, EventArgs e)
        {
            // This job takes no input from the window and runs without await, so the messages are
            // shown once it returns.
            GrouperBeterSys.BerekenGrouper2015();
            ToonMeldingen();
        }
    }
}

/*
 * Base class and helpers for every test. It links the program's settings to the test database, and
 * its constructor resets the static caches and message lists the program keeps between calls. The
 * helpers insert rows from anonymous objects and update single columns. They also read rows back,
 * and build patients, trajectories, activity codes, insurers and prices. Numbers come from one
 * counter shared by all tests.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using BeterSysUtil;
using MySqlConnector;
using TorvoFen;
using Xunit;
using ZendatixUtil;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvoFen.Tests
{
    /// <summary>
    /// Joins the program's classes as Form1 does, against the test database that
    /// TORVOFEN_TEST_CONNECT names, with the grouper stand-in running, and with message boxes
    /// recorded instead of shown. Each test starts as the program does: empty caches, no recorded
    /// messages, and no peildatum for the activities.
    /// </summary>
    public abstract class TestBasis
    {
        /// <summary>
        /// The connect string is read from the environment variable when it is set; otherwise the
        /// local default is used.
        /// </summary>
        public static readonly string ConnectString = Environment.GetEnvironmentVariable("TORVOFEN_TEST_CONNECT") ??
            "Server=127.0.0.1;Database=torvofen_test;User ID=torvofen;Password=torvofen";
        /// <summary>
        /// Shared by all test classes; the first number handed out is 1001.
        /// </summary>
        static int _Nummer = 1000;

        protected TestBasis()
        {
            // Message boxes are recorded rather than shown, and they answer OK unless a test sets
            // another answer.
            ZendatixMessageBoxNew.pubOnbewaakt = true;
            ZendatixMessageBoxNew.pubAntwoord = System.Windows.Forms.DialogResult.OK;
            ZendatixMessageBoxNew.pubGetoondeMeldingen.Clear();
            Form1.KoppelInstellingen("test", 2, 1, ConnectString);
            // A peildatum far in the future for the activities.
            Program.PeilDatumZorgActiviteiten = new DateTime(2099, 1, 1);
            clZorgSubTrajecten.ResetDataTables();
            // Replaces every non-public static DataTable field of the two grouper classes with an
            // empty table, so tables cached by an earlier test are not reused.
            foreach (Type Klasse in new[] { typeof(GrouperBeterSys), typeof(GrouperZorgSubTraject) })
            {
                foreach (FieldInfo Veld in Klasse.GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(v => v.FieldType == typeof(DataTable)))
                {
                    Veld.SetValue(null, new DataTable());
                }
            }
            GrouperZorgSubTraject.pubListMessages.Clear();
            // The null check is needed because this list can be null, unlike the other one.
            GrouperBeterSys.pubListMessages?.Clear();
        }

        protected static int Nummer()
        {
            return ++_Nummer;
        }

        protected static string Meldingen()
        {
            // Joins the recorded message boxes, then the sub-trajectory messages, then the grouper
            // messages, one per line.
            return string.Join("\n", ZendatixMessageBoxNew.pubGetoondeMeldingen.Concat(GrouperZorgSubTraject.pubListMessages)
                .Concat(GrouperBeterSys.pubListMessages ?? Enumerable.Empty<string>()));
        }

        protected static void Voeg(string Tabel, object Rij)
        {
            // Property names become column names. For example, new { PatientNummer } gives "Insert
            // into T (PatientNummer) values (@PatientNummer)". The table and column names are
            // placed in the text, while the values are passed as parameters.
            PropertyInfo[] Velden = Rij.GetType().GetProperties();
            Sql("Insert into " + Tabel + " (" + string.Join(", ", Velden.Select(v => v.Name)) + ") values (" +
                string.Join(", ", Velden.Select(v => "@" + v.Name)) + ")", Velden.Select(v => new MySqlParameter("@" + v.Name, v.GetValue(Rij))).ToArray());
        }

        protected static void Zet(string Tabel, string Kolom, object Waarde, string Sleutel, object SleutelWaarde)
        {
            // Updates every row whose key matches, for example all treatments of one patient when
            // keyed on PatientNummer.
            Sql("Update " + Tabel + " set " + Kolom + " = @Waarde where " + Sleutel + " = @Sleutel", new MySqlParameter("@Waarde", Waarde), new MySqlParameter("@Sleutel", SleutelWaarde));
        }

        protected static void Sql(string Tekst, params MySqlParameter[] Parameters)
        {
            // Each statement opens its own connection and disposes of it afterwards.
            using (MySqlConnection Verbinding = new MySqlConnection(ConnectString))
            using (MySqlCommand Opdracht = new MySqlCommand(Tekst, Verbinding))
            {
                Verbinding.Open();
                Opdracht.Parameters.AddRange(Parameters);
                Opdracht.ExecuteNonQuery();
            }
        }

        protected static DataRow[] Rijen(string Tabel, string Kolom, object Waarde)
        {
            // Rows come back sorted by the table's first column.
            return DataTabellen.dtAlgemeen("Select * from " + Tabel + " where " + Kolom + " = @Waarde order by 1", new MySqlParameter("@Waarde", Waarde)).Select();
        }

        /// <summary>
        /// An activity code valid from 2010, with a row in BS02ZorgActiviteiten of the same number.
        /// </summary>
        protected static string ZorgActiviteit(int ZPK)
        {
            // The modulo keeps the code to six digits; for example, number 1005 becomes "001005".
            int Code = Nummer() % 1000000;
            Voeg("BSccZorgactiviteiten", new { Zorgactiviteit_Code = Code.ToString("000000"), ZPK_Code = ZPK, IngangsDatum = new DateTime(2010, 1, 1) });
            Voeg("BS02ZorgActiviteiten", new { ZorgActiviteitNummer = Code, ZorgActiviteitNummerNZA = Code.ToString("000000") });
            return Code.ToString("000000");
        }

        protected static int Patient(int ZKV = 0)
        {
            int PatientNummer = Nummer();
            Voeg("BS02Patient", new { PatientNummer, PatientAchternaam = "Test", PatientGeboorteDatum = new DateTime(1960, 5, 1), PatientGeslacht = "V" });
            if (ZKV != 0)
            {
                // The policy is only added for a nonzero insurer. Its number is "P" plus the
                // patient number, valid from 2010.
                Voeg("BS02PatientZKV", new { PatientNummer, ZKVNummer = ZKV, PatZKVPolisNummer = "P" + PatientNummer, PatZKVDatumVanaf = new DateTime(2010, 1, 1) });
            }
            return PatientNummer;
        }

        /// <summary>
        /// A care trajectory of the patient, with one treatment for each (day after start, code).
        /// </summary>
        protected static int Traject(int PatientNummer, DateTime Start, string Specialisme, string Diagnose, params (int Dag, string Code)[] Behandelingen)
        {
            int ZorgtrajectNummer = Nummer();
            Voeg("BS02Zorgtrajecten", new { ZorgtrajectNummer, PatientNummer, SpecialismeCode = Specialisme, HoofdDiagnoseCode = Diagnose, ZorgTrajectStartDatum = Start });
            foreach ((int Dag, string Code) in Behandelingen)
            {
                // Code is converted to a number, so it must be numeric. An unknown code such as
                // "999999" still gives activity number 999999, with no activity row behind it.
                Voeg("BS02Behandelingen", new { BehandelingNummer = Nummer(), PatientNummer, ZorgTraject = ZorgtrajectNummer, BehandelingDatum = Start.AddDays(Dag),
                    ZorgActiviteitNummer = Convert.ToInt32(Code), ZorgActiviteitCode = Code });
            }
            return ZorgtrajectNummer;
        }

        /// <summary>
        /// Creates the sub-trajectories of the trajectory as the form does, and returns them in
        /// start order.
        /// </summary>
        protected static DataRow[] ZorgSubTrajecten(int ZorgtrajectNummer, int PatientNummer)
        {
            // Fails the test if creating the sub-trajectories does not succeed.
            Assert.True(Form1.ZorgSubTrajectenAanmaken(ZorgtrajectNummer, PatientNummer).Result);
            return Rijen("BS02ZorgSubTrajecten", "ZorgTrajectNummer", ZorgtrajectNummer);
        }

        /// <summary>
        /// An insurer with a contract group of its own from 2010 to 2030.
        /// </summary>
        protected static (int ZKV, int Groep) Verzekeraar(bool InvoiceToPatient = false)
        {
            int ZKVNummer = Nummer();
            int Groep = Nummer();
            // Every insurer made here has UZOVI 3311.
            Voeg("BSccZiektekostenVerzekeraars", new { ZKVNummer, ZKVUzovi = "3311", ZKVRoepnaam = "Verzekeraar " + ZKVNummer });
            Voeg("BS02ZKVContractGroepen", new { ZKVContractGroepNummer = Groep, DatumVan = new DateTime(2010, 1, 1), DatumTot = new DateTime(2030, 12, 31) });
            Voeg("BS02ZKVContract", new { ZKVNummer, ZKVContractGroepNummer = Groep, DatumVanaf = new DateTime(2010, 1, 1), DatumEinde = new DateTime(2030, 12, 31), InvoiceToPatient });
            return (ZKVNummer, Groep);
        }

        protected static void Prijs(int Groep, string DeclaratieCode, int Honorarium, int Kosten)
        {
            // The integral and incasso amounts are both honorarium plus kosten; for example, 900 +
            // 100 gives 1000.
            Voeg("BS02ZKVContractGroepPrijsAfspraak", new { ZKVContractGroepNummer = Groep, DeclaratieCode, BedragHonorarium = Honorarium, BedragKosten = Kosten,
                BedragIntegraal = Honorarium + Kosten, BedragIncasso = Honorarium + Kosten });
        }
    }
}

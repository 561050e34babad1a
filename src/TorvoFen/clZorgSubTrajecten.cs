/*
 * Builds and maintains the sub-trajectory rows of open care trajectories, splitting each
 * trajectory's treatment history into a first period and follow-up periods. Each period's end date
 * depends on treatment dates and a reference table of activity codes. clZorgSubTrajectenInitialize
 * loads two static caches once: open trajectories joined to patients, and the activity-code
 * reference. The public entry points call it before CreateZorgSubTrajectenPrivate. That method
 * reads a trajectory's treatments, lets BerekenEindDatum compute each period's end, and has
 * ZetParametersZorgSubTraject insert or update the matching row, which hands the stored end back
 * through the static EindDatumZorgSubTrajectBerekend. Afterwards the trajectory may be closed and
 * finished periods flagged, while errors collect in a list and a DataTable that can be saved under
 * a cached run number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ZendatixUtil;
using BeterSysUtil;
using System.Threading.Tasks;



namespace TorvoFen
{
    /// <summary>
    /// All state is static, so every caller in the process shares the same caches, error
    /// collections, run number and retry flag.
    /// </summary>
    public static class clZorgSubTrajecten
    {

        /// <summary>
        /// Holds open, active trajectories joined with their patient rows. It is filled only when
        /// empty, so database changes made after the first load are not seen until the cache is
        /// cleared.
        /// </summary>
        static DataTable dtZorgTrajecten = new DataTable();
        /// <summary>
        /// Holds the activity-code reference rows, each with a computed EindDatumZorgActiviteit
        /// column. BerekenEindDatum filters this table by code and date.
        /// </summary>
        static DataTable dtZorgActiviteitenNZA = new DataTable();
        /// <summary>
        /// Collects error rows. Its columns are created lazily by Foutmelding, and
        /// FoutmeldingBewaar saves and clears it.
        /// </summary>
        static DataTable dtFoutmeldingen = new DataTable();

        /// <summary>
        /// -1 means not fetched yet. After the first fetch, every later call returns the same
        /// number, so all errors saved in one process share one run number.
        /// </summary>
        static int _RunNummer = -1;
        static async Task<int> RunNummer() {
            if(_RunNummer == -1) {
                _RunNummer = await DataTabellen.HaalSysteemTabelIntOpNaam("RunNummer");
            }
            return _RunNummer;
        }

        /// <summary>
        /// When false, CreateZorgSubTrajectenPrivate does not pop up the empty-first-period
        /// message. The all-trajectories pass sets it to false, and nothing in this class sets it
        /// back.
        /// </summary>
        public static bool ToonFoutmeldingenInteractief = true;

        /// <summary>
        /// Plain text of every error passed to Foutmelding. CreateZorgSubTrajecten replaces it with
        /// a new list, so the summary it shows covers only its own run.
        /// </summary>
        public static List<string> Foutmeldingen = new List<string>();

        /// <summary>
        /// Doubles backslashes and single quotes so the value can sit between single quotes in the
        /// concatenated SQL; for example O'Brien becomes O''Brien. A null value yields an empty
        /// string.
        /// </summary>
        private static string SqlTekst(string Waarde) {
            if (Waarde == null) return "";
            return Waarde.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Swaps all three tables for fresh empty ones. The next initialize call then reloads both
        /// caches, and Foutmelding re-adds the error columns.
        /// </summary>
        public static void ResetDataTables() {
            dtZorgTrajecten = new DataTable();
            dtZorgActiviteitenNZA = new DataTable();
            dtFoutmeldingen = new DataTable();
        }

        /// <summary>
        /// First writes a log row (new number from the system table, status, current time, user and
        /// machine), then sets the flag on the sub-trajectory. bool.ToString gives True or False,
        /// which the SQL takes as boolean literals. The method always returns true.
        /// </summary>
        public static async Task<bool> ZSTGeenZA(int ZorgSubTrajectNummer, bool NieuweStatus) {
            int LogNummer;
            LogNummer = await DataTabellen.HaalSysteemTabelIntOpNaamAsync("LogZSTGeenZANummer", -2);
            await Formulieren.RunSQLAsync("Insert into BS" + Program.VestigingString + "LogZSTGeenZA (LogZSTGeenZANummer, LogZSTGeenZANieuweStatus, LogZSTGeenZADatum, LogZSTGeenZAGebruiker, LogZSTGeenZAComputer, LogZSTGeenZAZST) values (  " + LogNummer.ToString() + ", " + NieuweStatus.ToString() + ", now(),  '" + SqlTekst(Program.Gebruiker) + "', '" + SqlTekst(Environment.MachineName) + "', "
        + ZorgSubTrajectNummer.ToString() + ")", true);
            await Formulieren.RunSQLAsync("Update BS" + Program.VestigingString + "ZorgSubTrajecten set ZSTGeenZA = " + NieuweStatus.ToString() + " where ZorgSubTrajectNummer = " + ZorgSubTrajectNummer.ToString(), true);
            return true;
        }

        //Geeft true terug als creatie zorgsubtrajecten gelukt is
        public static async Task<bool> CreateZorgSubTrajecten(int ZorgTrajectNummer, int PatientNummer) {
            // Loads the caches if they are empty. This happens before the zero check so that the
            // all-trajectories loop below has rows to walk.
            await clZorgSubTrajectenInitialize(false);
            //ZorgTrajectNummer = 0 betekent dat alle zorgsubtrajecten gemaakt moeten worden, de PatientNummer is dan ook 0
            if (ZorgTrajectNummer == 0) {
                // Batch pass: pop-ups for empty first periods are suppressed, errors are collected
                // instead, and test patients are skipped.
                ToonFoutmeldingenInteractief = false;
                Foutmeldingen = new List<string>();
                for (int ZorgTraject = 0; ZorgTraject < dtZorgTrajecten.Rows.Count; ZorgTraject++) {
                    // An exception for one trajectory is recorded against that trajectory and
                    // patient (sub-trajectory 0), and the loop moves on to the next one.
                    try {
                        if (!Convert.ToBoolean(dtZorgTrajecten.Rows[ZorgTraject]["TestPatient"])) {
                            await CreateZorgSubTrajectenPrivate(Convert.ToInt32(dtZorgTrajecten.Rows[ZorgTraject]["ZorgTrajectNummer"]), Convert.ToInt32(dtZorgTrajecten.Rows[ZorgTraject]["PatientNummer"]));
                        }
                    }
                    catch (Exception Ex) {
                        Foutmelding(Ex.Message, Convert.ToInt32(dtZorgTrajecten.Rows[ZorgTraject]["ZorgTrajectNummer"]), 0, Convert.ToInt32(dtZorgTrajecten.Rows[ZorgTraject]["PatientNummer"]));
                        if (Program.ZendatixMedewerker || Program.ToonDebugMededelingen) {
                            ZendatixMessageBoxNew.Show("(ZendatixMededeling) Foutmelding: " + Ex.Message, "");
                        }
                    }
                }
                if (dtFoutmeldingen.Rows.Count < 0 || Program.ZendatixMedewerker) {
                    ZendatixMessageBoxNew.Show(dtFoutmeldingen.Rows.Count.ToString() + " Foutmeldingen", "");
                    // The default file name is today's date in yyyyMMdd form plus a fixed suffix.
                    // The user can edit it in the input box, and the same base name is used for
                    // both the .xls and the .csv export.
                    string Tijd = DateTime.Today.ToString("yyyyMMdd");
                    string Filename = @"c:\myfiles\betersys\" + Program.VestigingString + @"\" + Tijd + "FoutmeldingenZorgSubTrajecten";
                    Filename = InputBox.Show("Wegschrijven foutmeldingen:", "Foutmeldingen", Filename, false, false).Text;
                    Excel.exportToExcel(dtFoutmeldingen, Filename + ".xls", true);
                    Excel.ExportdtNaarCSV(Filename + ".csv", dtFoutmeldingen, true, ';');
                }
                else if (ZorgTrajectNummer == 0) {
                    // Saves the collected errors under the current run number, then reports them
                    // from the database.
                    await FoutmeldingPresenteer(await RunNummer());
                }
                else {
                    if (dtFoutmeldingen.Rows.Count > 0) {
                        string Foutmelding = "Foutmeldingen runnummer " + (await RunNummer()).ToString();
                        for (int Foutmel = 0; Foutmel < dtFoutmeldingen.Rows.Count; Foutmel++) {
                            Foutmelding = Foutmelding + "\r\n" + dtFoutmeldingen.Rows[Foutmel]["Foutmelding"].ToString();
                        }
                        ZendatixMessageBoxNew.Show(Foutmelding, "");
                        await FoutmeldingBewaar();
                    }
                }
                return true;
            }
            else {
                // A single trajectory needs a real patient number, because patient 0 fits only the
                // batch case. The method returns false with a message and does nothing else.
                if (PatientNummer == 0) {
                    ZendatixMessageBoxNew.Show("PatientNummer mag alleen 0 zijn als ZorgTrajectNummer ook 0 is, CreateZorgSubTrajecten", "");
                    return false;
                }
            }
            // Single-trajectory path: the list is reset so the summary shows only this call's
            // errors, capped at 20. For example, 35 errors give the header plus 20 lines.
            Foutmeldingen = new List<string>();
            await CreateZorgSubTrajectenPrivate(ZorgTrajectNummer, PatientNummer);
            if (Foutmeldingen.Count > 0) {
                string Foutmelding = "(max eerste 20) Foutmeldingen creeren zorgsubtrajecten:";
                for (int Foutmel = 0; Foutmel < Math.Min(20, Foutmeldingen.Count); Foutmel++) {
                    Foutmelding = Foutmelding + "\r\n" + Foutmeldingen[Foutmel];
                }
                ZendatixMessageBoxNew.Show(Foutmelding, "");
            }

            return true;
        }

        /// <summary>
        /// With RemoveExisting true, this only empties both caches and returns without loading;
        /// callers then call again with false to reload. With false, each cache is queried only
        /// when it has no rows.
        /// </summary>
        public static async Task clZorgSubTrajectenInitialize(bool RemoveExisting) {
            if (RemoveExisting) {
                dtZorgTrajecten.Clear();
                dtZorgActiviteitenNZA.Clear();
                return;
            }
            if (dtZorgTrajecten.Rows.Count == 0) {
                // Keeps only trajectories with no end date and the active flag set. A trajectory
                // that gets an end date therefore drops out of the cache on the next reload.
                dtZorgTrajecten = await DataTabellen.dtAlgemeenAsync("Select * from BS" + Program.VestigingString + "Zorgtrajecten as Zorgtrajecten " +
                                        " inner join BS" + Program.VestigingString + "Patient as Patient " +
                                        " on Zorgtrajecten.PatientNummer = Patient.PatientNummer " +
                                        " where isnull(ZorgTrajectEindDatum) and ZorgtrajectActief = true ");
            }
            // Open-ended reference codes get a far-future end date, so the range filter in
            // BerekenEindDatum needs no null handling.
            string SelectQuery = "Select *, if(isnull(EindDatum), '2099-12-31', EindDatum) as EindDatumZorgActiviteit from BSccZorgactiviteiten";
            if (dtZorgActiviteitenNZA.Rows.Count == 0) {
                dtZorgActiviteitenNZA = await DataTabellen.dtAlgemeenAsync(SelectQuery);
            }
        }

        /// <summary>
        /// Adds the text to the list and a row to the table. Clear keeps the columns, so on a table
        /// that was cleared, the column adds throw and the empty catch ignores that. The RunNummer
        /// column is left empty here; FoutmeldingBewaar supplies the run number when saving.
        /// </summary>
        private static void Foutmelding(string FoutMeldingText, int ZorgTrajectNummer, int ZorgSubTrajectNummer, int PatientNummer) {
            Foutmeldingen.Add(FoutMeldingText);
            if (dtFoutmeldingen.Rows.Count == 0) {
                try {
                    dtFoutmeldingen.Columns.Add(new DataColumn("Foutmelding", typeof(string)));
                    dtFoutmeldingen.Columns.Add(new DataColumn("ZorgTrajectNummer", typeof(int)));
                    dtFoutmeldingen.Columns.Add(new DataColumn("ZorgSubTrajectNummer", typeof(int)));
                    dtFoutmeldingen.Columns.Add(new DataColumn("RunNummer", typeof(int)));
                    dtFoutmeldingen.Columns.Add(new DataColumn("PatientNummer", typeof(int)));
                }
                catch {
                }
            }
            DataRow NieuweRij = dtFoutmeldingen.NewRow();
            NieuweRij["Foutmelding"] = FoutMeldingText;
            NieuweRij["ZorgTrajectNummer"] = ZorgTrajectNummer;
            NieuweRij["ZorgSubTrajectNummer"] = ZorgSubTrajectNummer;
            NieuweRij["PatientNummer"] = PatientNummer;
            dtFoutmeldingen.Rows.Add(NieuweRij);
        }

        /// <summary>
        /// Builds one multi-row insert, fetching a fresh number from the system table for each row
        /// and using the cached run number. The PatientNummer column is not written. With no rows,
        /// nothing is sent; after running the insert, the rows are cleared but the columns are
        /// kept.
        /// </summary>
        private static async Task FoutmeldingBewaar() {
            if (dtFoutmeldingen.Rows.Count == 0) return;
            string TekstIntoClip = "Insert into BS" + Program.VestigingString + "ZorgSubTrajectenFoutmeldingen (FoutmeldingNummer, Foutmelding, ZorgTrajectNummer, ZorgSubTrajectNummer, RunNummer) values ";
            for(int Teller = 0; Teller < dtFoutmeldingen.Rows.Count; Teller++) {
                if(Teller > 0) TekstIntoClip += ", ";
                TekstIntoClip += "(" + (await DataTabellen.HaalSysteemTabelIntOpNaam("ZorgSubTrajectenFoutmeldingNummer")).ToString() +
                    ", '" + SqlTekst(dtFoutmeldingen.Rows[Teller]["Foutmelding"].ToString()) +
                    "', " + dtFoutmeldingen.Rows[Teller]["ZorgTrajectNummer"] +
                    ", " + dtFoutmeldingen.Rows[Teller]["ZorgSubTrajectNummer"] +
                    ", " + (await RunNummer()).ToString() +
                    ")";
            }
            // For the employee flag, shows the first 300 characters of the statement and offers to
            // copy the full statement to the clipboard before it runs.
            if (Program.ZendatixMedewerker) {
                string TekstIntoClipKort = TekstIntoClip.Substring(0, Math.Min(300, TekstIntoClip.Length));
                if (ZendatixMessageBoxNew.Show("SQL foutmeldingen naar clipboard schrijven ?\r\n" + TekstIntoClipKort, "Foutmeldingen", MessageBoxButtons.YesNo) == DialogResult.Yes) Clipboard.SetText(TekstIntoClip);
            }
            await Formulieren.RunSQLAsync(TekstIntoClip, true);
            dtFoutmeldingen.Clear();
        }

        /// <summary>
        /// Only the current process's run number is handled; any other number shows a message and
        /// returns. Pending errors are saved first so that the query below includes them.
        /// </summary>
        private static async Task FoutmeldingPresenteer(int RunNummerToPresent) {
            if ((await RunNummer()) != RunNummerToPresent) {
                ZendatixMessageBoxNew.Show("Nog te programmeren");
                return;
            }
            await FoutmeldingBewaar();
            // This local table shadows the static one, and the export below uses these query rows.
            // The left joins keep errors whose sub-trajectory number is 0 or -1, with empty
            // sub-trajectory, surname and diagnosis columns.
            DataTable dtFoutmeldingen = await DataTabellen.dtAlgemeenAsync("Select Foutmelding.*, ZorgSubTraject.*, ZorgTraject.HoofdDiagnoseCode " +
                " from BS" + Program.VestigingString + "ZorgSubTrajectenFoutmeldingen as Foutmelding " +
                " left outer join " +
                "   (Select ZorgSubTrajecten.*, Patient.PatientAchternaam from BS" + Program.VestigingString + "ZorgSubTrajecten as ZorgSubTrajecten" +
                " inner join BS" + Program.VestigingString + "Patient as Patient" +
                " on ZorgSubTrajecten.PatientNummer = Patient.PatientNummer) " +
                " as ZorgSubTraject " +
                " on Foutmelding.ZorgSubTrajectNummer = ZorgSubTraject.ZorgSubTrajectNummer " +
                " left outer join BS" + Program.VestigingString + "Zorgtrajecten as ZorgTraject on ZorgSubTraject.ZorgtrajectNummer = ZorgTraject.ZorgtrajectNummer " +
                " where RunNummer = " + (await RunNummer()).ToString());
            if (ZendatixMessageBoxNew.Show("Er zijn " + dtFoutmeldingen.Rows.Count + " foutmeldingen, rapport exporteren?", "Foutmeldingen", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                // Create directory if not exist
                string DirectoryNameString = @"c:\myfiles\betersys\" + Program.VestigingString + @"\CreateZST";
                // The export is abandoned if the folder is missing and cannot be created. The CSV
                // is named after the run, so run 57 gives Run57.CSV in that folder.
                if (!Computer.BestaatMyFiles(@"c:\myfiles\betersys\" + Program.VestigingString + @"\CreateZST",
                    "Directory " + DirectoryNameString + " bestaat niet en kan niet aangemaakt worden, bewerking afgebroken")) return;
                DirectoryNameString = DirectoryNameString + @"\Run" + (await RunNummer()).ToString() + ".CSV";
                Excel.ExportdtNaarCSV(DirectoryNameString, dtFoutmeldingen, true, ';');
            }
        }

        /// <summary>
        /// Loads the caches and runs the private pass for one trajectory. Unlike
        /// CreateZorgSubTrajecten, it does no patient check, no list reset and no summary, and it
        /// returns the private method's result.
        /// </summary>
        public static async Task<bool> FinalizeZorgSubTraject(int ZorgTrajectNummer, int PatientNummer) {
            await clZorgSubTrajectenInitialize(false);
            return await CreateZorgSubTrajectenPrivate(ZorgTrajectNummer, PatientNummer);
        }

        /// <summary>
        /// Set while the single reload-and-retry in CreateZorgSubTrajectenPrivate is in progress,
        /// so the retry cannot recurse again.
        /// </summary>
        static bool CreateZorgSubTrajectenPrivateHerhaling = false;

        static async Task<bool> CreateZorgSubTrajectenPrivate(int ZorgTrajectNummer, int PatientNummer) {
            // The trajectory must be in the cache. If its database row has a non-empty end date,
            // the method quietly returns false; if no row exists at all, it still falls through to
            // the reload.
            DataRow[] ZorgTraject = dtZorgTrajecten.Select("ZorgtrajectNummer = " + ZorgTrajectNummer.ToString());
            if (ZorgTraject.GetUpperBound(0) == -1) {
                DataTable dtZorgTrajectenNietGesloten = DataTabellen.dtAlgemeen("Select * from BS" + Program.VestigingString + "Zorgtrajecten where ZorgTrajectNummer = " + ZorgTrajectNummer.ToString());
                if (dtZorgTrajectenNietGesloten.Rows.Count > 0 && dtZorgTrajectenNietGesloten.Rows[0]["ZorgTrajectEindDatum"].ToString() != "") return false;
                await clZorgSubTrajectenInitialize(true);
                // The cache is reloaded and the lookup retried only while this flag is false. This
                // stops the method from calling itself endlessly; the flag is cleared again once
                // the retry has found the trajectory or given up.
                if (!CreateZorgSubTrajectenPrivateHerhaling) {
                    CreateZorgSubTrajectenPrivateHerhaling = true;
                    await clZorgSubTrajectenInitialize(false);
                    return await CreateZorgSubTrajectenPrivate(ZorgTrajectNummer, PatientNummer);
                }
                CreateZorgSubTrajectenPrivateHerhaling = false;
                ZendatixMessageBoxNew.Show("Zorgtraject niet gevonden, dit kan zijn omdat einddatum is ingevuld. Wis de einddatum en gebruik menu optie help/ververs stambestanden, en probeer het opnieuw," +
                    " blifjt deze melding komen neem dan contact op met Zendatix Consultancy");
                return false;
            }
            CreateZorgSubTrajectenPrivateHerhaling = false;
            // Existing sub-trajectories, ordered by start date and then number. Here they are used
            // only for the warning below.
            DataTable dtZorgSubTrajecten = await DataTabellen.dtAlgemeenAsync("Select * from BS" + Program.VestigingString + "ZorgSubTrajecten where ZorgTrajectNummer = " + ZorgTrajectNummer.ToString() + " order by ZorgSubtrajectStartDatum, ZorgSubTrajectNummer");
            // Non-ignored treatments of this trajectory and patient in date order.
            // BerekenEindDatum relies on this order, because it stops at the first treatment past
            // the running end date.
            DataTable dtZorgactiviteitenTraject = await DataTabellen.dtAlgemeenAsync("Select * from BS" + Program.VestigingString + "Behandelingen" +
                " where ZorgTraject = " + ZorgTrajectNummer.ToString() + " and NegeerZorgActiviteit = false" +
                 " and PatientNummer = " + PatientNummer.ToString() + " order by BehandelingDatum");
            if (dtZorgactiviteitenTraject == null) return false;
            // Warns when there are no treatments but several sub-trajectories; the patient number
            // comes from the first sub-trajectory row.
            if (dtZorgactiviteitenTraject.Rows.Count == 0 && dtZorgSubTrajecten.Rows.Count > 1) {
                Foutmelding("ZorgTraject " + ZorgTrajectNummer.ToString() + " heeft geen zorgactiviteiten, wel meerdere zorgsubtrajecten. Patient %pn%, %pt%", ZorgTrajectNummer, 0, Convert.ToInt32(dtZorgSubTrajecten.Rows[0]["PatientNummer"]));
            }

            // The first period starts on the trajectory start with a provisional end 89 days
            // later, which is 90 days counting the start day: start day 1 gives end day 90.
            // ZorgType 11 and reason 8 are the values used for this first period.
            int ZorgType = 11;
            DateTime ZorgSubTrajectStartDatum = Convert.ToDateTime(ZorgTraject[0]["ZorgTrajectStartDatum"]);
            DateTime EindDatumBerekend = ZorgSubTrajectStartDatum.AddDays(89);
            int AfsluitReden = 8;
            bool VervolgSubTrajecten = false;
            bool ZorgSubTrajectBevatZorgActiviteiten = false;
            EindDatumBerekend = BerekenEindDatum(ZorgTrajectNummer, dtZorgactiviteitenTraject,
                ZorgSubTrajectStartDatum, EindDatumBerekend, ZorgType, out AfsluitReden,
                out VervolgSubTrajecten, out ZorgSubTrajectBevatZorgActiviteiten);
            // De einddatum is maximaal 120 dagen, indien 2015 of nieuwer
            if (ZorgSubTrajectStartDatum >= new DateTime(2015, 01, 01) && EindDatumBerekend > ZorgSubTrajectStartDatum.AddDays(119)) {
                EindDatumBerekend = ZorgSubTrajectStartDatum.AddDays(119);
            }
            // The error is always recorded; the pop-up depends on ToonFoutmeldingenInteractief.
            if (ZorgSubTrajectBevatZorgActiviteiten == false) {
                string FoutmeldingText = "Initieel zorgsubtraject bevat geen zorgactiviteiten betreft patient " + PatientNummer.ToString();
                Foutmelding(FoutmeldingText, ZorgTrajectNummer, 0, PatientNummer);
                if (ToonFoutmeldingenInteractief) ZendatixMessageBoxNew.Show(FoutmeldingText);
            }
            // Writes the first period. It also sets EindDatumZorgSubTrajectBerekend, which may end
            // up as the stored end of an invoiced row rather than the computed end.
            await ZetParametersZorgSubTraject(ZorgTrajectNummer, ZorgSubTrajectStartDatum, EindDatumBerekend, AfsluitReden, ZorgType);
            // Even when BerekenEindDatum did not flag follow-ups, a treatment on or after the
            // final end day still starts them. For example, end day 90 with a treatment on day 90
            // starts a follow-up on day 91.
            if (VervolgSubTrajecten == false && dtZorgactiviteitenTraject.Select("BehandelingDatum >= '" + EindDatumBerekend.ToString("yyyy-MM-dd") + "'").GetUpperBound(0) > -1) {
                VervolgSubTrajecten = true;
            }
            // Each follow-up starts the day after the end reported by ZetParametersZorgSubTraject.
            // Its limit is that end plus 120 days (qualifying years) or 365 days. Example:
            // previous end day 120 gives start day 121 and limit day 240.
            while (VervolgSubTrajecten) {
                EindDatumBerekend = EindDatumZorgSubTrajectBerekend;
                ZorgType = 21;
                ZorgSubTrajectStartDatum = EindDatumBerekend.AddDays(1);
                int HerhalingsDag = 365;
                if (ZorgSubTrajectStartDatum.Year >= 2015) {
                    HerhalingsDag = 120;
                }
                EindDatumBerekend = EindDatumBerekend.AddDays(HerhalingsDag);
                DateTime LimietEindDatum = EindDatumBerekend;

                // The loop continues only if BerekenEindDatum finds a treatment past this period's
                // end, or if ZPK capping flags more.
                VervolgSubTrajecten = false;
                AfsluitReden = 12;
                EindDatumBerekend = BerekenEindDatum(ZorgTrajectNummer, dtZorgactiviteitenTraject,
                    ZorgSubTrajectStartDatum, EindDatumBerekend, ZorgType, out AfsluitReden,
                    out VervolgSubTrajecten, out ZorgSubTrajectBevatZorgActiviteiten);
                // A result past the limit is cut back to it, and reason 6 becomes 12 in that case.
                if (EindDatumBerekend > LimietEindDatum) {
                    if (AfsluitReden == 6) {
                        AfsluitReden = 12;
                    }
                    EindDatumBerekend = LimietEindDatum;
                }
                await ZetParametersZorgSubTraject(ZorgTrajectNummer, ZorgSubTrajectStartDatum, EindDatumBerekend, AfsluitReden, ZorgType);
            }

            // Runs the closing check before the flagging. Closing deletes uninvoiced periods after
            // the close date, so the flagging pass reads only the rows that remain.
            await BerekenEinddatumZorgtraject(ZorgTrajectNummer, dtZorgactiviteitenTraject);
            await MarkeerLegeZorgSubTrajecten(ZorgTrajectNummer, dtZorgactiviteitenTraject);
            return true;
        }

        //Markeert voltooide zorgsubtrajecten waarin geen zorgactiviteiten vallen
        private static async Task MarkeerLegeZorgSubTrajecten(int ZorgTrajectNummer, DataTable dtZorgactiviteitenTraject) {
            // Uses the stored end date; when that cannot be converted, for example when it is
            // empty, it uses start+119 or start+365. The walk stops at the first period ending
            // after today, so later periods are not checked either.
            DataTable dtZorgSubTrajecten = await DataTabellen.dtAlgemeenAsync("Select * from BS" + Program.VestigingString + "ZorgSubTrajecten where ZorgTrajectNummer = " + ZorgTrajectNummer.ToString() + " order by ZorgSubTrajectStartDatum");
            for (int ZorgSubTraject = 0; ZorgSubTraject < dtZorgSubTrajecten.Rows.Count; ZorgSubTraject++) {
                DateTime ZSTstart = Convert.ToDateTime(dtZorgSubTrajecten.Rows[ZorgSubTraject]["ZorgSubTrajectStartDatum"]);
                int AantalDagenLooptijdZST2 = 365;
                if (ZSTstart.Year >= 2015) AantalDagenLooptijdZST2 = 119;
                DateTime ZSTEindDatum = ZSTstart.AddDays(AantalDagenLooptijdZST2);
                try {
                    ZSTEindDatum = Convert.ToDateTime(dtZorgSubTrajecten.Rows[ZorgSubTraject]["ZorgSubTrajectEindDatum"]);
                }
                catch {
                }
                if (ZSTEindDatum > DateTime.Today) {
                    //Einddatum in toekomst, zorgsubtraject nog niet volbracht, niet controleren
                    return;
                }
                // Dates enter the DataTable filter in the current culture's short date format.
                // Both bounds are inclusive.
                string SelectString = "BehandelingDatum >= '" + ZSTstart.ToShortDateString() + "' and BehandelingDatum <= '" + ZSTEindDatum.ToShortDateString() + "'";
                if (dtZorgactiviteitenTraject.Select(SelectString).GetUpperBound(0) == -1) {
                    // Each checked period gets the flag rewritten, plus a log row, on every run,
                    // whether or not the value changes.
                    await ZSTGeenZA(Convert.ToInt32(dtZorgSubTrajecten.Rows[ZorgSubTraject]["ZorgSubTrajectNummer"]), true);
                }
                else {
                    await ZSTGeenZA(Convert.ToInt32(dtZorgSubTrajecten.Rows[ZorgSubTraject]["ZorgSubTrajectNummer"]), false);
                }
            }
        }


        /// <summary>
        /// The window starts at 365 and becomes 360 once a period starting in a qualifying year is
        /// met; it stays 360 for the rest of the loop. The walk stops at the first period whose end
        /// is later than today minus the window. Example: end day 0 with window 360 needs today at
        /// day 360 or later and no treatment on days 1 to 360 to close.
        /// </summary>
        private static async Task BerekenEinddatumZorgtraject(int ZorgTrajectNummer, DataTable dtZorgactiviteitenTraject) {
            int AantalDagenLooptijdZST2 = 365;
            DataTable dtZorgSubTrajecten = await DataTabellen.dtAlgemeenAsync("Select * from BS" + Program.VestigingString + "ZorgSubTrajecten where ZorgTrajectNummer = " + ZorgTrajectNummer.ToString() + " order by ZorgSubTrajectStartDatum");
            for (int ZorgSubTraject = 0; ZorgSubTraject < dtZorgSubTrajecten.Rows.Count; ZorgSubTraject++) {
                DateTime ZSTstart = Convert.ToDateTime(dtZorgSubTrajecten.Rows[ZorgSubTraject]["ZorgSubTrajectStartDatum"]);
                if (ZSTstart.Year >= 2015) AantalDagenLooptijdZST2 = 360;
                DateTime ZSTEindDatum = ZSTstart.AddDays(AantalDagenLooptijdZST2);
                try {
                    ZSTEindDatum = Convert.ToDateTime(dtZorgSubTrajecten.Rows[ZorgSubTraject]["ZorgSubTrajectEindDatum"]);
                }
                catch {
                }
                if (ZSTEindDatum > DateTime.Today.AddDays(AantalDagenLooptijdZST2 * -1)) {
                    //Einddatum in toekomst, zorgsubtraject nog niet volbracht
                    return;
                }
                string SelectString = "BehandelingDatum > '" + ZSTEindDatum.ToShortDateString() + "' and BehandelingDatum <= '" + ZSTEindDatum.AddDays(AantalDagenLooptijdZST2).ToShortDateString() + "'";
                if (dtZorgactiviteitenTraject.Select(SelectString).GetUpperBound(0) == -1) {
                    // Closing sets the trajectory end date to this period's end and stops the
                    // walk.
                    await Formulieren.RunSQLAsync("update BS" + Program.VestigingString + "Zorgtrajecten set  ZorgTrajectEindDatum = " + ZendatixMySql.MaakMySqlDatum(ZSTEindDatum) + " where ZorgtrajectNummer = " + ZorgTrajectNummer.ToString(), true);
                    // Wis alle ongefactureerde zorgsubtrajecten die na de afsluitdatum beginnen.
                    await Formulieren.RunSQLAsync("Delete from BS" + Program.VestigingString + "ZorgSubTrajecten where ZorgSubTrajectStartDatum > " + ZendatixMySql.MaakMySqlDatum(ZSTEindDatum) + " and isnull(ZorgSubTrajectFactuurDatum) and ZorgTrajectNummer =  " + ZorgTrajectNummer.ToString(), true);
                    SelectString = "BehandelingDatum > '" + ZSTEindDatum.ToShortDateString() + "'";
                    if (dtZorgactiviteitenTraject.Select(SelectString).GetUpperBound(0) > -1) {
                        // The patient number is taken from the first treatment row; it exists
                        // because the Select above found rows.
                        int PatientNummer = Convert.ToInt32(dtZorgactiviteitenTraject.Rows[0]["PatientNummer"]);
                        Foutmelding("Vanuit afsluiten zorgtraject zijn zorgactiviteiten na sluitingsdatum zorgtraject gevonden, het betreft zorgtraject " + ZorgTrajectNummer.ToString() + " bij patient " + PatientNummer.ToString(), ZorgTrajectNummer, -1, PatientNummer);
                    }
                    return;
                }
            }
        }


        /// <summary>
        /// An existing sub-trajectory matches when its start lies within 14 days either way of the
        /// requested start; for example, start day 100 matches any start from day 86 to day 114.
        /// With no match, the method inserts a new row with a new number, the reason padded to two
        /// digits and the end as prognosis, then runs the grouper for it.
        /// </summary>
        private static async Task<bool> ZetParametersZorgSubTraject(int ZorgTrajectNummer, DateTime StartDatumZorgSubTraject, DateTime EindDatumZorgSubTraject, int AfsluitRedenZorgSubTraject, int ZorgType) {
            // Set first so the caller sees this period's end on the insert path too. The branches
            // below may overwrite it with the stored end.
            EindDatumZorgSubTrajectBerekend = EindDatumZorgSubTraject;
            DataRow[] drZorgTraject = dtZorgTrajecten.Select("ZorgTrajectNummer = " + ZorgTrajectNummer.ToString());
            string PatientNummer = drZorgTraject[0]["PatientNummer"].ToString();
            // Pads the specialism code to four digits, so 31 becomes 0031.
            string SpecialismeCode = drZorgTraject[0]["SpecialismeCode"].ToString().PadLeft(4, '0');
            DataTable dtZorgSubTrajecten = DataTabellen.dtAlgemeen("Select * from BS" + Program.VestigingString + "ZorgSubTrajecten "+
                " where ZorgTrajectNummer = " + ZorgTrajectNummer.ToString()+ " Order by ZorgSubTrajectStartDatum, ZorgSubTrajectNummer");
            string LookupDatumDag1 = StartDatumZorgSubTraject.AddDays(-14).ToShortDateString();
            string LookupDatumDag2 = StartDatumZorgSubTraject.AddDays(14).ToShortDateString();
            DataRow[] RetrieveRows = dtZorgSubTrajecten.Select("ZorgSubTrajectStartDatum >= '" + LookupDatumDag1 + "' and ZorgSubTrajectStartDatum <= '" + LookupDatumDag2 + "'");

            int ZorgVraagCode = 0;
            try {
                // The zorgvraag code stays 0 when the column is empty or not numeric.
                ZorgVraagCode = Convert.ToInt32(drZorgTraject[0]["ZorgtrajectZorgvraagCode"].ToString());
            }
            catch { }
            if (RetrieveRows.GetUpperBound(0) == -1) {
                int ZorgSubtrajectNummer = await DataTabellen.HaalSysteemTabelIntOpNaam("ZorgSubTrajectNummer");
                await Formulieren.RunSQLAsync("Insert into BS" + Program.VestigingString + "ZorgSubTrajecten(ZorgSubTrajectNummer, ZorgSubTrajectStartDatum, ZorgTrajectNummer, ZorgSubTrajectAfsluitReden, ZorgSubTrajectZorgType, ZorgSubTrajectDiagnoseCode, ZorgSubTrajectEindDatumPrognose, ZorgSubTrajectZorgvraagCode, PatientNummer, SpecialismeCode) values ( " +
                    ZorgSubtrajectNummer.ToString() + ", " + ZendatixMySql.MaakMySqlDatum(StartDatumZorgSubTraject) + ", " + ZorgTrajectNummer.ToString() + ", " + AfsluitRedenZorgSubTraject.ToString().PadLeft(2, '0') + ", " + ZorgType.ToString() + ", '" + SqlTekst(drZorgTraject[0]["HoofdDiagnoseCode"].ToString()) +
                    "', " + ZendatixMySql.MaakMySqlDatum(EindDatumZorgSubTraject) + ", " + ZorgVraagCode.ToString() + ", " + PatientNummer + ", '" + SqlTekst(SpecialismeCode) + "');", true);
                await GrouperBeterSys.BerekenZKVbijSubTraject(ZorgSubtrajectNummer, 0, false);
            }
            else {
                int ZorgSubtrajectNummer = Convert.ToInt32(RetrieveRows[0]["ZorgSubTrajectNummer"]);
                string UpdateString = "Update BS" + Program.VestigingString + "ZorgSubTrajecten  set ZorgSubTrajectEindDatum = " + ZendatixMySql.MaakMySqlDatum(EindDatumZorgSubTraject) +
                    " , ZorgSubTrajectAfsluitReden = " + AfsluitRedenZorgSubTraject.ToString() +
                    " , ZorgSubTrajectEindDatumPrognose = " + ZendatixMySql.MaakMySqlDatum(EindDatumZorgSubTraject) +
                    ", ZorgSubTrajectZorgvraagCode = " + ZorgVraagCode.ToString() +
                    ", ZorgSubTrajectHashZAZV = '' , ZorgSubTrajectHashZPZV = ''  where ZorgSubTrajectNummer = " + ZorgSubtrajectNummer.ToString();
                // When there is a stored end: if it equals the new end, the row is updated. If it
                // differs and the row is invoiced, the stored end is kept and reported back
                // without updating. If it differs and the row is not invoiced, the new end is
                // written. In all three cases the grouper then runs; without a stored end, only
                // the update runs.
                if (RetrieveRows[0]["ZorgSubTrajectEindDatum"].ToString() != "") {
                    EindDatumZorgSubTrajectBerekend = Convert.ToDateTime(RetrieveRows[0]["ZorgSubTrajectEindDatum"]);
                    if (EindDatumZorgSubTrajectBerekend != EindDatumZorgSubTraject) {
                        if (RetrieveRows[0]["ZorgSubTrajectFactuurDatum"].ToString() != "") {
                            DateTime Einddatum = Convert.ToDateTime(RetrieveRows[0]["ZorgSubTrajectEindDatum"]);
                            if (Einddatum > EindDatumZorgSubTraject) {
                                EindDatumZorgSubTraject = Einddatum;
                            }
                            else {
                                EindDatumZorgSubTraject = Einddatum;

                            }
                        }
                        else {
                            EindDatumZorgSubTrajectBerekend = EindDatumZorgSubTraject;
                            await Formulieren.RunSQLAsync(UpdateString, true);
                        }
                    }
                    else {
                        await Formulieren.RunSQLAsync(UpdateString, true);
                    }
                    await GrouperBeterSys.BerekenZKVbijSubTraject(ZorgSubtrajectNummer, 0, false);
                }
                else {
                    await Formulieren.RunSQLAsync(UpdateString, true);
                }
            }
            // Removes sub-trajectories of this trajectory that start strictly after this start and
            // before this end, walking backwards and deleting only uninvoiced ones by number.
            string ControleQuery = "Select * from BS" + Program.VestigingString + "ZorgSubTrajecten where  ZorgSubTrajectStartDatum > " + ZendatixMySql.MaakMySqlDatum(StartDatumZorgSubTraject) + " and ZorgSubTrajectStartDatum < " + ZendatixMySql.MaakMySqlDatum(EindDatumZorgSubTraject) +
                    " and ZorgtrajectNummer = " + ZorgTrajectNummer.ToString();
            DataTable dtZorgSubTrajectenOverlappend = DataTabellen.dtAlgemeen(ControleQuery);
            if (dtZorgSubTrajectenOverlappend.Rows.Count > 0) {
                int ZorgSubtrajectNummer = dtZorgSubTrajectenOverlappend.Rows.Count - 1;
                while (ZorgSubtrajectNummer >= 0) {
                    if (dtZorgSubTrajectenOverlappend.Rows[ZorgSubtrajectNummer]["ZorgSubTrajectFactuurDatum"].ToString() == "") {
                        await Formulieren.RunSQLAsync("Delete from BS" + Program.VestigingString + "ZorgSubTrajecten where ZorgSubTrajectNummer = "
                           + dtZorgSubTrajectenOverlappend.Rows[ZorgSubtrajectNummer]["ZorgSubTrajectNummer"], true);
                    }
                    ZorgSubtrajectNummer--;
                }
            }
            return true;
        }

        /// <summary>
        /// The end date of the last period written by ZetParametersZorgSubTraject. The follow-up
        /// loop reads it as the base for the next start.
        /// </summary>
        public static DateTime EindDatumZorgSubTrajectBerekend = new DateTime();

        /// <summary>
        /// Walks treatments in date order. Those before the start are skipped and reported only for
        /// ZorgType 11, and the first one past the running end stops the walk and sets the
        /// follow-up flag. Any exception shows a message and returns the end computed so far.
        /// </summary>
        private static DateTime BerekenEindDatum(int ZorgTrajectNummer, DataTable dtZorgactiviteitenTraject,
                DateTime ZorgSubTrajectStartDatum, DateTime EindDatumBerekend, int ZorgType, out int AfsluitReden,
                out bool ZorgActiviteitenNaAfsluitDatum, out bool ZorgSubTrajectBevatZorgActiviteiten) {
            if (Program.ToonDebugMededelingen) {
                ZendatixMessageBoxNew.Show("Start BeterSys.clZorgSubTrajecten.BerekenEindDatum, aantal rijen dtZorgactiviteiten: " + dtZorgactiviteitenTraject.Rows.Count.ToString());
            }
            ZorgActiviteitenNaAfsluitDatum = false;
            // The default reason is 8 for the first period and 12 otherwise. It changes only
            // through the ZPK branch below.
            AfsluitReden = 12;
            if (ZorgType == 11) AfsluitReden = 8;
            ZorgSubTrajectBevatZorgActiviteiten = false;
            try {
                for (int ZorgActiviteiten = 0; ZorgActiviteiten < dtZorgactiviteitenTraject.Rows.Count; ZorgActiviteiten++) {
                    if (Program.ToonDebugMededelingen) {
                        ZendatixMessageBoxNew.Show("In de loop, teller op " + ZorgActiviteiten.ToString());
                    }
                    //Zorgactiviteiten mogen niet op dezelfde datum eindigen en volgende activiteit dan starten
                    //Daarom controleren of op dat moment een geldige nza code is ingesloten door de betreffende datum

                    string BehandelingDatumString = dtZorgactiviteitenTraject.Rows[ZorgActiviteiten]["BehandelingDatum"].ToString();
                    DateTime BehandelingsDatum = Convert.ToDateTime(BehandelingDatumString);
                    if (BehandelingsDatum < ZorgSubTrajectStartDatum) {
                        if (ZorgType == 11) {
                            Foutmelding("ZorgTraject " + ZorgTrajectNummer.ToString() + " bij patientnummer " + dtZorgactiviteitenTraject.Rows[0]["PatientNummer"].ToString() + " heeft een zorgactiviteit voor de startdatum", ZorgTrajectNummer, 0, Convert.ToInt32(dtZorgactiviteitenTraject.Rows[ZorgActiviteiten]["PatientNummer"]));
                        }
                        continue;
                    }
                    if (BehandelingsDatum > EindDatumBerekend) {
                        ZorgActiviteitenNaAfsluitDatum = true;
                        break;
                    }
                    string ZorgActiviteitCode = "";
                    try {
                        ZorgActiviteitCode = dtZorgactiviteitenTraject.Rows[ZorgActiviteiten]["ZorgActiviteitCode"].ToString();
                    }
                    catch {
                        // If the code column is missing, the row is treated as an empty code and
                        // skipped.
                        ZorgActiviteitCode = "000000";
                    }
                    if (ZorgActiviteitCode == "000000") continue;
                    if (ZorgActiviteitCode == "0000") continue;
                    // The date is formatted by hand as yyyy-MM-dd and must fall between the
                    // reference start and the defaulted end, and the code must match.
                    string SelectString = "IngangsDatum <= '" + BehandelingsDatum.Year.ToString() + "-" + BehandelingsDatum.Month.ToString().PadLeft(2, '0') + "-" + BehandelingsDatum.Day.ToString().PadLeft(2, '0') + "' and EindDatumZorgActiviteit >= '" + BehandelingsDatum.Year.ToString() + "-" + BehandelingsDatum.Month.ToString().PadLeft(2, '0') + "-" + BehandelingsDatum.Day.ToString().PadLeft(2, '0') + "' and Zorgactiviteit_Code = '" + dtZorgactiviteitenTraject.Rows[ZorgActiviteiten]["ZorgActiviteitCode"] + "'";
                    if (Program.ToonDebugMededelingen) {
                        ZendatixMessageBoxNew.Show("SelectString: " + SelectString);
                    }
                    DataRow[] drZorgActiviteitNZA = dtZorgActiviteitenNZA.Select(SelectString);
                    // A code without a valid reference row on that date is reported and does not
                    // affect the end date.
                    if (drZorgActiviteitNZA.GetUpperBound(0) == -1) {
                        Foutmelding("ZorgActiviteit " + ZorgActiviteitCode + " in zorgtraject " + ZorgTrajectNummer.ToString() + " bij patientnummer " + dtZorgactiviteitenTraject.Rows[0]["PatientNummer"].ToString() + " niet gevonden", ZorgTrajectNummer, 0, Convert.ToInt32(dtZorgactiviteitenTraject.Rows[ZorgActiviteiten]["PatientNummer"]));
                        continue;
                    }
                    // ZPK 5 sets the end to the treatment date plus 42 days with reason 6.
                    // Example: start day 1 and treatment day 60 give end day 102. A treatment on
                    // day 85 would give day 127, past day 120, so the end becomes day 120, the
                    // reason 12, and follow-ups are flagged.
                    if (drZorgActiviteitNZA[0]["ZPK_Code"].ToString() == "5") {
                        //Gewoon 42 dagen erbij tellen
                        EindDatumBerekend = BehandelingsDatum.AddDays(42);
                        if (EindDatumBerekend > ZorgSubTrajectStartDatum.AddDays(119)) {
                            EindDatumBerekend = ZorgSubTrajectStartDatum.AddDays(119);
                            ZorgActiviteitenNaAfsluitDatum = true;
                            AfsluitReden = 12;
                            break;
                        }
                        AfsluitReden = 6;
                    }
                    // Uses the possibly extended end and a strict upper bound, so a treatment on
                    // exactly the end day does not count as inside the period.
                    if (BehandelingsDatum >= ZorgSubTrajectStartDatum && BehandelingsDatum < EindDatumBerekend) {
                        ZorgSubTrajectBevatZorgActiviteiten = true;
                    }
                }
            }
            catch (Exception Ex) {
                ZendatixMessageBoxNew.Show("Foutmelding " + Ex.Message);
            }
            return EindDatumBerekend;
        }


    }
}

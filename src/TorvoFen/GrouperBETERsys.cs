using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using ZendatixUtil;
using BeterSysUtil;
using System.Data.SqlClient;
using System.Threading.Tasks;
namespace TorvoFen
{
    /// <summary>
    /// Static class, so every field below is shared by all callers for the life of the process, and
    /// the cached tables keep their contents between calls until a method replaces them.
    /// </summary>
    public static class GrouperBeterSys
    {
        /// <summary>
        /// Holds the activities of the sub-trajectory currently being built, each with its catalog
        /// ZPK_Code. BepaalZorgActiviteitenBijZorgSubTraject overwrites it and
        /// CreateZorgSubTrajecten iterates it. AfsluitDatumZorgSubTraject reloads it from the
        /// activity catalog only when it is null or empty, so whichever method filled it last
        /// decides what AfsluitDatumZorgSubTrajectData searches.
        /// </summary>
        private static DataTable dtZorgActiviteiten        = new DataTable();
        /// <summary>
        /// Specialism catalog cache. CreateGrouperRequest loads it on the first call that finds it
        /// empty and reuses it afterwards, so later catalog changes are not seen by that cache.
        /// </summary>
        private static DataTable dtSpecialismenNZA         = new DataTable();
        /// <summary>
        /// Cache of all trajectories of the current branch. CreateGrouperRequest reloads the whole
        /// table when it is empty or lacks the trajectory of the row it is given.
        /// </summary>
        private static DataTable dtZorgTrajecten           = new DataTable();
        /// <summary>
        /// Every text passed to MessageBoxLocal is appended here, whether or not a dialog is shown;
        /// the list is created on first use, and this class only appends to it.
        /// </summary>
        public static List<string> pubListMessages;
        /// <summary>
        /// When false, MessageBoxLocal records messages without showing a dialog.
        /// </summary>
        public static bool pubShowInteractieveMessages     = true;
        // Where set, CreateGrouperRequest also writes the compiled request to this file
        public static string pubRequestBestand             = "";
// BerekenGrouper2015 -------------------------------------------------------
        public static void ZetPeilDatumZorgActiviteiten(DateTime PeilDatumOHW)
        {
            // Sets the cut-off date that dtZorgActiviteitenBijSubTraject combines with the
            // sub-trajectory end to bound the latest treatment date it selects.
            Program.PeilDatumZorgActiviteiten           = PeilDatumOHW;
        }
// ********************************************************************
        public static async void BerekenGrouper2015()
        {
            // Test run over every sub-trajectory starting after 2015-01-01. Each one is sent with
            // fixed patient data (age 50, female, specialism 310) and the testing flag set, and
            // the returned product code or error is stored per SubTraject. Every step is awaited
            // inside the loop, so sub-trajectories are handled strictly one after another.
            string Data;
            Data                                        = "Select * from BS02ZorgSubTrajecten where ZorgSubTrajectStartDatum > '2015-01-01'";
            DataTable dtZorgSubTrajecten                = DataTabellen.dtAlgemeen(Data);
            DataTable dtZorgActiviteitenDTC;
            GrouperSamenvatting0700 grouper_input;
            GrouperPatient patient;
            GrouperDiagnose diagnose;
            GrouperZorgTraject traject;
            GrouperZorgActiviteit activiteit;
            GrouperZorgInstelling instelling;
            // Rows of the outer table are only read. Each iteration builds fresh grouper objects,
            // so nothing carries over from one sub-trajectory to the next.
            for (int i = 0; i < dtZorgSubTrajecten.Rows.Count; i++)
            {
                // Selects the treatments of the parent trajectory, oldest first, across the whole
                // trajectory rather than only this sub-trajectory. The first row's date becomes
                // the start of the time span below.
                dtZorgActiviteitenDTC                   = DataTabellen.dtAlgemeen("Select BehandelingNummer, ZorgActiviteitCode, BehandelingDatum " + 
                                                                                   "from BS02Behandelingen where ZorgTraject = " + dtZorgSubTrajecten.Rows[i]["ZorgTrajectNummer"] + 
                                                                                   " order by BehandelingDatum;",1);
                // Closing reason and span end are fixed for the test: reason "06", and today as
                // the end of the span.
                string AfsluitReden                     = "06";
                DateTime PeilDatum                      = DateTime.Today;  // peildatum actuele MutaDatum
                grouper_input                           = new GrouperSamenvatting0700();
                patient                                 = new GrouperPatient();
                patient.Leeftijd                        = 50;
                patient.Geslacht                        = GrouperPatient.GeslachtVrouw;
                diagnose                                = new GrouperDiagnose();
                diagnose.SpecialismeCode                = 310;
                diagnose.DiagnoseCode                   = Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectDiagnoseCode"]);
                traject                                 = new GrouperZorgTraject();
                // The span runs from the earliest treatment date up to today. It falls back to the
                // sub-trajectory start when the trajectory has no treatments. Rows[0] is the
                // earliest because the query orders by BehandelingDatum.
                traject.SetTijdsDuur(Convert.ToDateTime(dtZorgActiviteitenDTC.Rows.Count > 0 ? dtZorgActiviteitenDTC.Rows[0]["BehandelingDatum"] : dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectStartDatum"]), PeilDatum);
                traject.HoofdTraject                    = true;
                // Both identifiers are left-padded with zeros to ten characters; for example,
                // sub-trajectory 4711 becomes "0000004711".
                traject.Identifier                      = dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectNummer"].ToString().PadLeft(10, '0');
                traject.ZorgTraject                     = dtZorgSubTrajecten.Rows[i]["ZorgTrajectNummer"].ToString().PadLeft(10, '0');
          
                // Creates one grouper activity per treatment. The treatment number is padded to 10
                // characters and the activity code to 6 (e.g. "12345" becomes "012345"). Performer
                // and requester are both fixed at "0310".
                for (int j = 0; j < dtZorgActiviteitenDTC.Rows.Count; j++)
                {
                    activiteit                          = traject.NieuweActiviteit();
                    activiteit.UniekID                  = dtZorgActiviteitenDTC.Rows[j]["BehandelingNummer"].ToString().PadLeft(10, '0');
                    activiteit.CodeActiviteit           = dtZorgActiviteitenDTC.Rows[j]["ZorgActiviteitCode"].ToString().PadLeft(6, '0');
                    activiteit.Datum                    = Convert.ToDateTime(dtZorgActiviteitenDTC.Rows[j]["BehandelingDatum"]);
                    activiteit.CodeUitvoerder           = "0310";
                    activiteit.CodeAanvrager            = "0310";
                }
                
                // Institution name and AGB number are fixed values here, whereas
                // CreateGrouperRequest takes them from the branch settings row.
                instelling                              = new GrouperZorgInstelling();
                instelling.Naam                         = "Voorbeeld Advies";
                instelling.AGBZNummer                   = "00000000";
                grouper_input.Testing                   = true;
                grouper_input.Patient                   = patient;
                grouper_input.Traject                   = traject;
                grouper_input.Diagnose                  = diagnose;
                grouper_input.Instelling                = instelling;
                grouper_input.AanspraakZVW              = true;
                grouper_input.AfsluitReden              = AfsluitReden;
                grouper_input.Vestiging                 = Program.Vestiging;
                // The sub-trajectory number is set as an integer here, while the trajectory
                // identifiers above are padded strings.
                grouper_input.ZorgSubTrajectNummer      = Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectNummer"]);
                // ***********************************************
                // Schrijf aanlevering naar MySQL database
                // ***********************************************
                int RequestNumber                       = await grouper_input.SchrijfGrouperRequest(dtZorgSubTrajecten.Rows[i]["PatientNummer"].ToString(), 
                                                                                                  0, true, 
                                                                                   Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["ZorgtrajectNummer"]),
                                                                                   Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectNummer"]),
                                                                                   Convert.ToDateTime(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectStartDatum"]));
                // The request is first written with number 0 and the call returns a request
                // number. That number and Program.Vestiging form the query string appended after
                // "?" to the GrouperURL of the first branch row, e.g. "?id=123&vestiging=2".
                string RequestURL                  = Program.dtVestiging.Rows[0]["GrouperURL"].ToString() + "?id=" + RequestNumber.ToString() + "&vestiging=" + Program.Vestiging.ToString();
                // The number is stored on the input before Compileer0700 runs. The compiled input
                // is then written again under the same number, and only after that is the URL
                // below requested.
                grouper_input.RequestNumber         = RequestNumber;
                grouper_input.Compileer0700 ();
                await grouper_input.SchrijfGrouperRequest(dtZorgSubTrajecten.Rows[i]["PatientNummer"].ToString(), RequestNumber, true,
                                                                                   Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["ZorgtrajectNummer"]),
                                                                                   Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectNummer"]),
                                                                                   Convert.ToDateTime(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectStartDatum"]));
               
                // * ********************************************************************
                // *  HTML_GET_REQUEST :  instruct grouper to start analysing the request
                // *********************************************************************
                ServicePointManager.ServerCertificateValidationCallback = delegate (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };                   
                // The callback assigned just before this is process-wide, so it also applies to
                // every later HTTPS call made through ServicePointManager; it accepts a server
                // certificate only when SslPolicyErrors is None. The downloaded text is discarded,
                // and a failed request throws a WebException out of the loop, ending the run.
                using (WebClient webClient          = new WebClient())
                {
                    webClient.DownloadString(RequestURL);
                }
                // The answer is looked up by the same request number once the GET has returned.
                GrouperAntwoord grouper_output      = new GrouperAntwoord();
                grouper_output.LeesRequest(RequestNumber);
                                                            
                // **********************************************                 
                // Retrieve the deduced product code from the response                                           
                // **********************************************
                string ZorgProductCode              = grouper_output.ZorgProductCodeDeclaratie;
                // A null product code is treated as failure, and ErrorDesc0 is stored instead.
                // Both updates are keyed on the row's SubTraject column and pass their text
                // through SqlTekst.
                if (ZorgProductCode != null)
                {
                    await BeterSysUtil.Formulieren.RunSQLAsync("Update BS02ConversieZorgactiviteiten set GrouperDeclaratieCode = '" + SqlTekst(ZorgProductCode) + "' " +
                                            "where SubTraject = " + dtZorgSubTrajecten.Rows[i]["SubTraject"] + ";",true);
                }
                else
                {
                    await BeterSysUtil.Formulieren.RunSQLAsync("Update BS02ConversieZorgactiviteiten set GrouperError = '" + SqlTekst(grouper_output.ErrorDesc0) + "' where SubTraject = " + dtZorgSubTrajecten.Rows[i]["SubTraject"] + ";",true);
                }
            }        
            // Shown once, after every sub-trajectory has been processed, not once per row.
            MessageBoxLocal("Testaanlevering doorlopen");
        }
// BerekenGrouper2015 -------------------------------------------------------
// ********************************************************************
// Bereken alle ZorgSubTrajecten for een zorgTraject
// Als ZorgSubTrajectNummer = -1, bereken alle ZorgSubTrajecten bij alle open ZorgTrajecten
// Als ZKVNummerBerekening = -1 negeer dan ZKVNummerBerekening
// ********************************************************************
        public static async Task<bool> BerekenZKVbijSubTraject(int ZorgSubTrajectNummer, int ZKVNummerBerekening, bool VraagOmCOV)
        {          
            // Selects the patient fields needed for the insurer lookup. The left outer join keeps
            // sub-trajectories whose patient has no address row, and Distinct removes identical
            // rows produced by the joins.
            string query                               = "Select Distinct ZorgSubTrajecten.PatientNummer, PatientSofi, PatZKVDatumControle, PatientGeboorteDatum, " +
                                                                "PAdrPostcode, PAdrHuisNummer, ZorgSubTrajectStartDatum, ZorgSubTrajectNummer from BS" + Program.VestigingString + "ZorgSubTrajecten as ZorgSubTrajecten inner join BS" +  
                                                           Program.VestigingString + "Patient as Patient on ZorgSubTrajecten.PatientNummer = Patient.PatientNummer " + 
                                                           " left outer join BS" + Program.VestigingString + "PatientAdres as Adres on " +
                                                           "ZorgSubTrajecten.PatientNummer = Adres.PatientNummer ";
            // In both bulk cases, isnull(Adres.PAdrDatumEinde) keeps rows with an open address or
            // with no address row at all, because the outer join leaves those columns null. Test
            // patients and sub-trajectories that already have an invoice number are skipped.
            if (ZorgSubTrajectNummer == -1)
            {
                if (ZKVNummerBerekening == -1)
                {
                    query                               += " where isnull(ZorgSubTrajectFactuurNummer) and Patient.TestPatient = false and isnull(Adres.PAdrDatumEinde)";
                }
                else
                {
                    query                               += " where isnull(ZorgSubTrajectFactuurNummer) and Patient.TestPatient = false and isnull(Adres.PAdrDatumEinde)" +
                                                           " and ZorgSubTrajecten.ZorgSubTrajectZKV = " + ZKVNummerBerekening.ToString() + ";";
                }
            }
            else
            {
                // A specific number selects that sub-trajectory regardless of its invoice state,
                // test flag or address end date.
                query                                  += " where ZorgSubTrajectNummer = " + ZorgSubTrajectNummer.ToString() + ";";
            }
            // The finished query goes to the string overload, which does the per-row work and
            // whose result is returned unchanged.
            return await BerekenZKVbijSubTraject(query);
        }
        
        /// <summary>
        /// Accepts any query returning PatientNummer, ZorgSubTrajectStartDatum and
        /// ZorgSubTrajectNummer. For each row it finds the insurer valid on the start date and
        /// writes the insurer number, invoice-to-patient flag, UZOVI code and policy number onto
        /// that sub-trajectory. A failing row is reported and skipped, so the result is false only
        /// when the query returns null.
        /// </summary>
        public static async Task<bool> BerekenZKVbijSubTraject(string sqlZorgSubTrajecten)
        {
            DataTable dtZorgSubTrajecten            = DataTabellen.dtAlgemeen(sqlZorgSubTrajecten);
            if (dtZorgSubTrajecten ==  null)
            {
                MessageBoxLocal ("Geen zorgsubtrajecten gevonden, proces afgebroken");
                return false;
            }
            for (int i = 0; i < dtZorgSubTrajecten.Rows.Count; i++)
            {
                int PatientNummer = 0;
                try
                {
                    PatientNummer                   = Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["PatientNummer"]);
                    DateTime StartDatumZorgSubTraject = Convert.ToDateTime(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectStartDatum"]);
                    // The insurer is looked up for the sub-trajectory start date rather than for
                    // today, so an older sub-trajectory gets the insurer that was current when it
                    // started.
                    int ZKVNummer                   = await ZoekGegevens.ZoekActueleZKV(Program.Vestiging, PatientNummer, StartDatumZorgSubTraject);
                    DataTable dtZKV                 = DataTabellen.dtAlgemeen("Select * from BSccZiektekostenVerzekeraars where ZKVNummer =  " + ZKVNummer.ToString());
                    bool InvoiceToPatient           = ZoekGegevens.InvoiceToPatient(ZKVNummer, StartDatumZorgSubTraject);
                    // dtZKV.Rows[0] throws when the insurer number is not in the catalog, which
                    // lands in the catch below. InvoiceToPatient enters the SQL text through
                    // bool.ToString as True or False. The policy number is read from
                    // ZoekGegevens.pubPolisNummer after both ZoekGegevens calls have returned.
                    await BeterSysUtil.Formulieren.RunSQLAsync("Update BS" + Program.VestigingString + "ZorgSubTrajecten set ZorgSubTrajectZKV = " + ZKVNummer.ToString() + ", " +
                                            "InvoiceToPatient = " + InvoiceToPatient.ToString() + ", ZorgSubTrajectUzovi = '" + SqlTekst(dtZKV.Rows[0]["ZKVUzovi"]) + "', " +
                                             "ZorgSubTrajectZKVPolisNummer = '" + SqlTekst(ZoekGegevens.pubPolisNummer) + "' where " +
                                            "ZorgSubTrajectNummer = " + dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectNummer"] + ";", true);
                }
                catch
                {
                  // Any exception in this row ends up here, whether from a conversion, a lookup or
                  // the update; PatientNummer is still 0 when the first conversion failed, and the
                  // loop continues with the next row.
                  MessageBoxLocal("Bij patient " + PatientNummer.ToString() + " is iets verkeerd gegaan (als PatientNummer = 0 lukt het zelfs niet patientnummer te vinden)");
                }
            }    
            return true;
        }
// ********************************************************************
// Bereken zorgactiviteiten bij een subtraject
// ********************************************************************
        public static DataTable dtZorgActiviteitenBijSubTraject(string VestigingString, string ZorgTrajectNummer, 
                                                            DateTime ZorgSubTrajectStartDatum, DateTime ZorgSubTrajectEindDatum, bool IgnoreCryo)
        {
            // Selects the treatments of one trajectory from the sub-trajectory start, inclusive,
            // up to the MinDatum of the cut-off date set by ZetPeilDatumZorgActiviteiten and the
            // sub-trajectory end, also inclusive. ZorgTrajectNummer is placed into the SQL text as
            // given.
            string query                          = "Select * from BS" + VestigingString + "Behandelingen where " +
                                                        "ZorgTraject = " + ZorgTrajectNummer + " and " +
                                                        "BehandelingDatum >= " + ZendatixMySql.MaakMySqlDatum(ZorgSubTrajectStartDatum) + " and " +
                                                        "BehandelingDatum <= " + ZendatixMySql.MaakMySqlDatum(BeterSysUtil.Formulieren.MinDatum(Program.PeilDatumZorgActiviteiten,ZorgSubTrajectEindDatum));
            // Drops the same two activity codes that BepaalZorgActiviteitenBijZorgSubTraject
            // removes, but here only when the caller asks for it.
            if (IgnoreCryo)
            {
                query                            += " and ZorgActiviteitCode != '039064' and ZorgActiviteitCode != '039011'";
            }
            return DataTabellen.dtAlgemeen(query,1); 
        }
        
        /// <summary>
        /// Prepares a value for a single-quoted SQL literal by doubling backslashes and single
        /// quotes, e.g. it's becomes it''s and a\b becomes a\\b. Null and DBNull become an empty
        /// string through Convert.ToString.
        /// </summary>
        private static string SqlTekst(object Waarde)
        {
            return Convert.ToString(Waarde).Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Shows a dialog only when pubShowInteractieveMessages is true. In both cases it appends
        /// the text to pubListMessages, creating the list on first use.
        /// </summary>
        private static void MessageBoxLocal(string Message)
        {
            if (pubShowInteractieveMessages)
            {
                ZendatixMessageBoxNew.Show (Message, "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "n/a");
            }
            if (pubListMessages == null)
            {
                pubListMessages = new List<string>();
            }
            pubListMessages.Add(Message);
        }
        // ********************************************************************
        // Bereken Grouper input bij een specifieke NZA zorgsubtraject
        // ********************************************************************
        public static async Task<int> CreateGrouperRequest(int Vestiging, string ConnectString, bool Test, DataRow drZorgSubTraject, DataTable dtBehandelingen, 
                                                    int PatientLeeftijd, char PatientGeslacht, int SpecialismeCode, DataTable dtVestiging, bool EersteKeer = true)
        {
            // -------------------------------------------------------
            // Read the Static information first if not yet read    
            // -------------------------------------------------------
            if (dtSpecialismenNZA.Rows.Count == 0)
            {
                // Builds one grouper request from a sub-trajectory row and its treatments and
                // returns the request number. It returns 0 when it stops on a bad diagnosis, a
                // missing end date outside test mode, a missing prognosis, no treatments up to the
                // end date, missing institution settings or a failed compilation; the regeneration
                // path instead returns whatever its recursive call returns.
                dtSpecialismenNZA                     = DataTabellen.dtAlgemeen("Select * from BSccSpecialisme order by SpecialismeCode");
            }
            // The trajectory cache is reloaded when this row's trajectory is missing, because the
            // specialism lookup further down indexes the Select result with [0] and would throw
            // for a trajectory added after the cache was filled.
            if (dtZorgTrajecten.Rows.Count == 0 || dtZorgTrajecten.Select("ZorgtrajectNummer = " + drZorgSubTraject["ZorgTrajectNummer"].ToString()).Length == 0)
            {
                dtZorgTrajecten                     = DataTabellen.dtAlgemeen("Select * from BS" + Program.VestigingString + "Zorgtrajecten order by ZorgtrajectNummer");
            }

            // ---------------------------------------------------------
            // Step 1 : rerun create subtrajecten, maybe the startdate has changed
            // ---------------------------------------------------------
            int ZorgTrajectNummer                    = Convert.ToInt32(drZorgSubTraject["ZorgTrajectNummer"].ToString());
            int ZorgSubTrajectNummer                 = Convert.ToInt32(drZorgSubTraject["ZorgSubTrajectNummer"].ToString());
            // ---------------------------------------------------------
            // Stap 2 :  Fill all grouper variables
            // ---------------------------------------------------------
            GrouperSamenvatting0700 grouper_input    = new GrouperSamenvatting0700();
            GrouperPatient patient                   = new GrouperPatient();
            patient.Leeftijd                         = PatientLeeftijd;
            // Only "m" or "M" maps to male; any other character is sent as female.
            patient.Geslacht                         = PatientGeslacht.ToString().ToLower() == "m" ? GrouperPatient.GeslachtMan : GrouperPatient.GeslachtVrouw;
            GrouperDiagnose diagnose                 = new GrouperDiagnose();
            diagnose.SpecialismeCode                 = SpecialismeCode;
            diagnose.DiagnoseCode                    = 0;
            try
            {
                // A missing or non-numeric HoofdDiagnoseCode makes Convert.ToInt32 throw, and the
                // method returns 0 before anything is written.
                diagnose.DiagnoseCode = Convert.ToInt32(drZorgSubTraject["HoofdDiagnoseCode"]);
            }
            catch
            {
                return 0;
                
            }
            // ---------------------------------------------------------
            // Stap 3 : Fill the zorgtraject
            // ---------------------------------------------------------
            GrouperZorgTraject traject               = new GrouperZorgTraject();
            DateTime EindDatumZorgSubTraject;
            // An empty end date takes one of three paths. On the first call, the sub-trajectories
            // are regenerated and the method calls itself once on the freshly read row. Outside
            // test mode it then stops with 0. In test mode the prognosis end date is used instead,
            // or the method stops with 0 when that is missing too.
            if (drZorgSubTraject["ZorgSubTrajectEindDatum"].ToString() == "")
            {
                if (EersteKeer)
                {
                    // The re-read joins Zorgtrajecten, so the recursive call gets a row with both
                    // sub-trajectory and trajectory columns. Passing false limits the recursion to
                    // a single level.
                    await clZorgSubTrajecten.CreateZorgSubTrajecten(Convert.ToInt32(drZorgSubTraject["ZorgTrajectNummer"]),Convert.ToInt32(drZorgSubTraject["PatientNummer"]));
                    DataTable dtZorgSubTrajectenOpnieuw     = await DataTabellen.dtAlgemeenAsync("Select * from BS" + Program.VestigingString + "ZorgSubTrajecten as ZorgSubTrajecten inner join " + 
                                                                                                "BS" + Program.VestigingString + "Zorgtrajecten as Zorgtrajecten on " +
                                                                                                "ZorgSubTrajecten.ZorgTrajectNummer = Zorgtrajecten.ZorgtrajectNummer " +
                                                                                                "where ZorgSubTrajectNummer = " + drZorgSubTraject["ZorgSubTrajectNummer"].ToString());
                    // If the row is no longer found after regeneration, control falls through to
                    // the checks below with the original row.
                    if (dtZorgSubTrajectenOpnieuw.Rows.Count > 0)
                    {
                        return await CreateGrouperRequest(Vestiging, ConnectString, Test, dtZorgSubTrajectenOpnieuw.Rows[0], dtBehandelingen,PatientLeeftijd,PatientGeslacht,SpecialismeCode,dtVestiging,false);
                    }
                }
                if (!Test)
                {
                    MessageBoxLocal("Zorgsubtraject: " + drZorgSubTraject["ZorgSubTrajectNummer"].ToString() + " bij patient: " + drZorgSubTraject["PatientNummer"].ToString() +
                                      ", nog geen einddatum, aanbieden grouper wordt afgebroken");
                    return 0;
                }
                try
                {
                    EindDatumZorgSubTraject             = Convert.ToDateTime(drZorgSubTraject["ZorgSubTrajectEindDatumPrognose"]);
                }
                catch
                {
                    MessageBoxLocal("Nog geen einddatum prognose, aanbieden grouper wordt afgebroken");
                    return 0;
                }
            }
            else
            {
                EindDatumZorgSubTraject             = Convert.ToDateTime(drZorgSubTraject["ZorgSubTrajectEindDatum"]);
            }
            // The span always starts at the sub-trajectory start and ends at the chosen end date,
            // either actual or prognosis.
            traject.SetTijdsDuur(Convert.ToDateTime(drZorgSubTraject["ZorgSubTrajectStartDatum"]), EindDatumZorgSubTraject);

            traject.HoofdTraject = true;
            traject.Identifier   = drZorgSubTraject["ZorgSubTrajectNummer"].ToString();
            traject.ZorgTraject  = drZorgSubTraject["ZorgTrajectNummer"].ToString();
            
            // The specialism here comes from the parent trajectory, not from the SpecialismeCode
            // parameter. Both Select calls index [0], so a trajectory or specialism absent from
            // the caches throws. ZorgVraagCode is set only when SpecialismeZorgVraagVerplicht is
            // "1"; otherwise this method leaves it unset.
            var SpecialismeCodeZorgTraject        = dtZorgTrajecten.Select("ZorgtrajectNummer = " + traject.ZorgTraject)[0]["SpecialismeCode"].ToString();
            if (dtSpecialismenNZA.Select("SpecialismeCode = '" + SpecialismeCodeZorgTraject + "'")[0]["SpecialismeZorgVraagVerplicht"].ToString() == "1")
            {
                traject.ZorgVraagCode   = drZorgSubTraject["ZorgSubTrajectZorgvraagCode"].ToString();
            }
            traject.ZorgTypeCode     = drZorgSubTraject["ZorgSubTrajectZorgtype"].ToString();
            // ***********************
            // Zet zorgactiviteiten in traject
            // ***********************
            if (dtBehandelingen == null)
            {
                return 0;
            }
            // Keeps only treatments dated on or before the end date; no lower bound is applied
            // here, so any earlier limit has to be present in the table the caller passes.
            // GetUpperBound(0) is -1 for an empty array, and returning there is required because
            // CopyToDataTable throws on an empty sequence.
            DataRow[] drBehandelingenBinnenSubTraject = dtBehandelingen.Select("BehandelingDatum <= " + ZendatixMySql.MaakMySqlDatum(EindDatumZorgSubTraject));
            if (drBehandelingenBinnenSubTraject.GetUpperBound(0) == -1)
                {
                    return 0;
                }
            DataTable dtBehandelingenSubTraject = drBehandelingenBinnenSubTraject.CopyToDataTable();
            for (int i = 0; i < dtBehandelingenSubTraject.Rows.Count; i++)
            {
                GrouperZorgActiviteit activiteit    = traject.NieuweActiviteit();
                activiteit.UniekID                  = dtBehandelingenSubTraject.Rows[i]["BehandelingNummer"].ToString().PadLeft(10, '0');
                activiteit.CodeActiviteit           = dtBehandelingenSubTraject.Rows[i]["ZorgActiviteitCode"].ToString().PadLeft(6, '0');
                activiteit.Datum                    = Convert.ToDateTime(dtBehandelingenSubTraject.Rows[i]["BehandelingDatum"]);
                // Performer and requester are the SpecialismeCode parameter padded to four digits,
                // e.g. 310 becomes "0310", the value BerekenGrouper2015 hardcodes.
                activiteit.CodeUitvoerder           = SpecialismeCode.ToString().PadLeft(4, '0');
                activiteit.CodeAanvrager            = SpecialismeCode.ToString().PadLeft(4, '0');
            }
            GrouperZorgInstelling instelling           = new GrouperZorgInstelling();
            instelling.Naam                            = dtVestiging.Rows[0]["GrouperNaam"].ToString();
            instelling.AGBZNummer                      = dtVestiging.Rows[0]["GrouperAGB"].ToString();
            // Both name and AGB number must be filled in the branch settings row.
            // dtVestiging.Rows[0] is used whatever Vestiging is passed.
            if (instelling.Naam == "" || instelling.AGBZNummer=="")
            {
                MessageBoxLocal("Vul bij instellingen/opties/algemeen op tabblad grouper de naam en agbnummer zoals bij de " +
                                  "grouper geregistreerd staan nog in, en start BeterSys daarna opnieuw op");
                    return 0;
            }
            grouper_input.Testing                      = Test;
            grouper_input.AanspraakZVW                 = Convert.ToBoolean(drZorgSubTraject["ZorgSubTrajectAanspraakZVW"]); 
            grouper_input.Patient                      = patient;
            grouper_input.Traject                      = traject;
            grouper_input.Diagnose                     = diagnose;
            grouper_input.Instelling                   = instelling;
            // The closing reason is padded to two characters, so a stored "6" is sent as "06".
            grouper_input.AfsluitReden                 = drZorgSubTraject["ZorgSubTrajectAfsluitReden"].ToString().PadLeft(2, '0');         
            grouper_input.GrouperCert                  = dtVestiging.Rows[0]["GrouperCert"].ToString();
            grouper_input.GrouperURA                   = dtVestiging.Rows[0]["GrouperURA"].ToString();
            grouper_input.Vestiging                    = Vestiging;
            grouper_input.ZorgSubTrajectNummer         = ZorgSubTrajectNummer;
            // The first write is made with number 0, and the number it returns is used for the
            // rest of the request.
            int RequestNumber                          = 0;

            // ***********************************************
            // Schrijf aanlevering naar MySQL database
            // ***********************************************
            RequestNumber                       = await grouper_input.SchrijfGrouperRequest(drZorgSubTraject["PatientNummer"].ToString(), RequestNumber, 
                                                                                            Test, ZorgTrajectNummer, ZorgSubTrajectNummer,
                                                                                            Convert.ToDateTime(drZorgSubTraject["ZorgSubTrajectStartDatum"]));
            // The number is set on the input before Compileer0700 runs. When compilation fails,
            // the method returns 0, after the first write has already taken place.
            grouper_input.RequestNumber         = RequestNumber;

            if (!grouper_input.Compileer0700())
            {
                return 0;
            }
            // The optional file copy is written from the compiled input before the user name is
            // set. The second write then passes the same request number again, and its result is
            // what the method returns.
            if (pubRequestBestand != "")
            {
                grouper_input.SchrijfNaar(pubRequestBestand);
            }
            grouper_input.Gebruiker             = Program.Gebruiker;
            RequestNumber                       = await grouper_input.SchrijfGrouperRequest(drZorgSubTraject["PatientNummer"].ToString(),
                                                                                           RequestNumber, Test, ZorgTrajectNummer, ZorgSubTrajectNummer,Convert.ToDateTime(drZorgSubTraject["ZorgSubTrajectStartDatum"]));
            return RequestNumber;
        }
        // ********************************************************************
        // Bereken Afsluitreden en einddatum van een subtraject
        // sys.Status is systeemstatus niet een status bij een subtraject
        // ********************************************************************
        public static bool BepaalSubTrajectParameters(int Vestiging, string ConnectString, int ZorgtrajectNummer,DateTime DatumVanaf, 
                                                            int MySQLServer, out string AfsluitReden, out DateTime DatumEinde)
        {
            // Uses only DatumVanaf: the end date is the given start date, the reason is "10", and
            // the result is true on every call.
            DatumEinde              = DatumVanaf;
            AfsluitReden            = "10";
            return true;
        }
        
        public static async Task ControleerSubTrajectStartDatum (int Vestiging, int ZorgTrajectNummer)
        {
            // Checks, for one trajectory or for all of them in the branch when the number is 0,
            // that the second sub-trajectory starts the day after the first one ends. A mismatch
            // is corrected in the database when the second one has no invoice number. Invoiced
            // ones are only reported, all together after the loop.
            DataTable Meldingen = new DataTable();
            Meldingen.Columns.Add(new DataColumn("Melding", typeof(string)));
            string query = "Select * from BS" + Program.VestigingString + "Zorgtrajecten as ZorgTrajecten ";
            if (ZorgTrajectNummer != 0) query += " where ZorgTrajecten.Zorgtrajectnummer = " + ZorgTrajectNummer.ToString();
            DataTable dtZorgTrajecten           = DataTabellen.dtAlgemeen(query);
            for (int i = 0; i < dtZorgTrajecten.Rows.Count; i++)
            {
                string sql                      = "Select * from BS" + Program.VestigingString + "ZorgSubTrajecten as ZorgSubTrajecten where ZorgTrajectNummer = " +
                                                          dtZorgTrajecten.Rows[i]["Zorgtrajectnummer"].ToString() + " and Obsolete = false " +
                                                            " order by ZorgSubtrajectStartDatum;";
                  DataTable dtZorgSubTrajecten  = DataTabellen.dtAlgemeen(sql);
                // Only trajectories with exactly two non-obsolete sub-trajectories are checked:
                // more than one is required here and at most two below. The rows are ordered by
                // start date, so Rows[0] is the first sub-trajectory.
                if (dtZorgSubTrajecten.Rows.Count > 1)
                {
                    DateTime EindDatum          = DateTime.Today;
                    // ------------------------------------------------
                    // Check only traject consisting of 1 or 2 subtrajecten because
                    // this is the default
                    // ------------------------------------------------
                    if (dtZorgSubTrajecten.Rows.Count <= 2)
                    {
                        // The first sub-trajectory's end falls back from its actual end, to its
                        // prognosis, to its start plus 365 days; Convert.ToDateTime throws on an
                        // empty database value, which moves on to the next fallback. Example:
                        // start 2015-01-01 with no end dates gives 2016-01-01, so the second
                        // sub-trajectory should start on 2016-01-02.
                        try
                        {
                            EindDatum           = Convert.ToDateTime(dtZorgSubTrajecten.Rows[0]["ZorgSubTrajectEindDatum"]);
                        }
                        catch
                        {
                            try
                            {
                                EindDatum       = Convert.ToDateTime(dtZorgSubTrajecten.Rows[0]["ZorgSubTrajectEindDatumPrognose"]);
                            }
                            catch
                            {
                                EindDatum       = Convert.ToDateTime(dtZorgSubTrajecten.Rows[0]["ZorgSubTrajectStartDatum"]).AddDays(365);
                            }
                        }  
                        for (int j = 1; j < dtZorgSubTrajecten.Rows.Count; j++)
                        {
                            // Any mismatch counts, whether a gap or an overlap: with a first end
                            // of 2015-04-30, the second must start on exactly 2015-05-01.
                            if (Convert.ToDateTime(dtZorgSubTrajecten.Rows[j]["ZorgSubTrajectStartDatum"]) != EindDatum.AddDays(1))
                            {
                                if (dtZorgSubTrajecten.Rows[j]["ZorgSubTrajectFactuurNummer"].ToString() != "")
                                {
                                    DataRow drDataRow   = Meldingen.NewRow();
                                    drDataRow["Melding"] = "ZorgSubTraject " + dtZorgSubTrajecten.Rows[j]["ZorgSubTrajectNummer"].ToString() + 
                                                    " heeft een onjuiste startdatum, maar is al gefactureerd, neem contact op met Voorbeeld Advies hoe dit op te lossen\r\n" + 
                                                    "Het gaat om patient " + dtZorgSubTrajecten.Rows[j]["PatientNummer"].ToString();
                                    Meldingen.Rows.Add(drDataRow);
                                }
                                else
                                {
                                    // Not yet invoiced, so its start is moved to the day after the
                                    // first sub-trajectory's end.
                                    await BeterSysUtil.Formulieren.RunSQLAsync("Update BS" + Program.VestigingString + "ZorgSubTrajecten set ZorgSubTrajectStartDatum = " +
                                                                        ZendatixMySql.MaakMySqlDatum(EindDatum.AddDays(1)) +
                                                                        " where ZorgSubTrajectNummer = " + dtZorgSubTrajecten.Rows[j]["ZorgSubTrajectNummer"].ToString(),true);
                                }
                                EindDatum                = EindDatum + new TimeSpan(365, 0, 0, 0);
                                if (dtZorgSubTrajecten.Rows[j]["ZorgSubTrajectEindDatumPrognose"].ToString() != "")
                                {
                                    EindDatum            = Convert.ToDateTime(dtZorgSubTrajecten.Rows[j]["ZorgSubTrajectEindDatumPrognose"]);
                                }
                                if (dtZorgSubTrajecten.Rows[j]["ZorgSubTrajectEindDatum"].ToString() != "")
                                {
                                    EindDatum            = Convert.ToDateTime(dtZorgSubTrajecten.Rows[j]["ZorgSubTrajectEindDatum"]);
                                }
                            }
                        }
                    }
                }   
            } 
            // Messages are shown only after all trajectories are checked. The counter is
            // zero-based, so the first of two messages reads "Melding 0 van 2".
            for (int i = 0; i < Meldingen.Rows.Count; i++)
            {
                MessageBoxLocal (Meldingen.Rows[i]["Melding"] + "\r\nMelding " + i + " van " + Meldingen.Rows.Count);
            }
        }
        // ********************************************************************
        // Create zorgsubtrajecten
        // ********************************************************************    
         public static async Task<bool> CreateZorgSubTrajecten(int ZorgTrajectNummer)
        {
            // Start dates are checked before generation and again afterwards; the second pass
            // applies the same check to the rows generation has just written. Number 0 processes
            // every trajectory of the branch.
            await ControleerSubTrajectStartDatum(Program.Vestiging,ZorgTrajectNummer);
            string queryZT                       = "Select * from BS" + Program.VestigingString + "Zorgtrajecten ";
            if (ZorgTrajectNummer != 0) queryZT   += " where ZorgtrajectNummer = " + ZorgTrajectNummer.ToString();
            DataTable dtZorgTrajecten             = DataTabellen.dtAlgemeen(queryZT,1);
            for (int i = 0; i < dtZorgTrajecten.Rows.Count; i++)
            {
                if (dtZorgTrajecten.Rows[i]["ZorgSubTrajectStartDatum"].ToString() == "")
                {
                    dtZorgTrajecten.Rows[i]["ZorgSubTrajectStartDatum"] = dtZorgTrajecten.Rows[i]["ZorgtrajectStartDatum"];
                }
                int ZorgType                    = 11;            
                // Generation restarts from the trajectory start date and moves forward one
                // sub-trajectory at a time, until the next start is today or later or no
                // activities are left.
                DateTime ZorgSubTrajectStartDatum = Convert.ToDateTime(dtZorgTrajecten.Rows[i]["ZorgTrajectStartDatum"]);
                bool LaatsteSubTraject          = false;
              while (ZorgSubTrajectStartDatum < DateTime.Today && !LaatsteSubTraject)       // Run as long as ZorgSubTrajectStartDatum is in the past  
                {           
                    // -------------------------------------------------------
                    // BepaalZorgSubtraject
                    // -------------------------------------------------------
                    BepaalZorgActiviteitenBijZorgSubTraject(Convert.ToInt32(dtZorgTrajecten.Rows[i]["ZorgtrajectNummer"]),ZorgSubTrajectStartDatum);
                    // The call just above has its return value discarded but refills the static
                    // dtZorgActiviteiten, which the rest of this iteration reads. A sub-trajectory
                    // spans start plus 364 days, or start plus 119 days when it starts on or after
                    // 2015-01-01; for a start of 2015-03-01 this gives both a tentative and a
                    // maximum end of 2015-06-28.
                    DateTime ZorgSubTrajectEindDatum = ZorgSubTrajectStartDatum + new TimeSpan(364, 0, 0, 0);
                    DateTime MaxEindDatumZorgSubTraject = ZorgSubTrajectStartDatum + new TimeSpan(364, 0, 0, 0);
                    if (ZorgSubTrajectStartDatum >= new DateTime(2015,01,01))
                    {
                        ZorgSubTrajectEindDatum = ZorgSubTrajectStartDatum + new TimeSpan(119,0,0,0);
                        MaxEindDatumZorgSubTraject = ZorgSubTrajectStartDatum + new TimeSpan(119, 0, 0, 0);
                    }
                    // Reason "12" stays when no activity supplies another reason.
                    string AfsluitReden         = "12";
                    // With no activities this is the last pass. Nothing is inserted below, because
                    // an insert needs an activity dated after the start, but an existing matching
                    // row is still updated.
                    if (dtZorgActiviteiten.Rows.Count == 0) LaatsteSubTraject = true;
                    for (int j = 0; j < dtZorgActiviteiten.Rows.Count; j++)
                    {
                        // Only activities before the current tentative end count. That end can
                        // shrink while the loop runs, so activities after a shortened end are
                        // skipped.
                        if (ZorgSubTrajectEindDatum > Convert.ToDateTime(dtZorgActiviteiten.Rows[j]["BehandelingDatum"]))
                        {
                            string AfsluitRedenZorgActiviteit;
                            DateTime AfsluitDatum;
                            AfsluitDatumZorgSubTraject(dtZorgActiviteiten.Rows[j]["ZorgActiviteitCode"].ToString(), Convert.ToDateTime(dtZorgActiviteiten.Rows[j]["BehandelingDatum"]), 
                                                       ZorgType, ZorgSubTrajectEindDatum, out AfsluitRedenZorgActiviteit, out AfsluitDatum);
                            // && binds tighter than ||, so "06" takes over whatever the current
                            // reason is, while "08" only replaces the initial "12".
                            if (AfsluitRedenZorgActiviteit == "06" || AfsluitRedenZorgActiviteit == "08" && AfsluitReden ==  "12")
                            {
                                AfsluitReden         = AfsluitRedenZorgActiviteit;
                            }
                            // An earlier closing date shortens the end only for a first
                            // sub-trajectory (type 11). Reason "06" sets the end to its closing
                            // date even when that date is later, and the cap below then limits it.
                            // Example: start 2015-03-01 and an activity on 2015-03-10 with
                            // ZPK_Code 5 give closing date 2015-04-21, and the end moves there.
                            if ((AfsluitDatum < ZorgSubTrajectEindDatum)  && AfsluitRedenZorgActiviteit != "06") 
                            {
                                if (ZorgType == 11)              // Als het een eerste subtraject is
                                {
                                    ZorgSubTrajectEindDatum = AfsluitDatum;
                                }
                            }
                            else if (AfsluitRedenZorgActiviteit == "06")
                            {
                                ZorgSubTrajectEindDatum = AfsluitDatum;
                            }
                        }
                        // The maximum computed above is reapplied after every activity.
                        if (ZorgSubTrajectEindDatum > MaxEindDatumZorgSubTraject)  
                        {
                            ZorgSubTrajectEindDatum = MaxEindDatumZorgSubTraject;
                        }
                    }
 
                    // -------------------------------------------------------
                    // Check if subtraject already exists (created from Web)
                    // -------------------------------------------------------
                    DataTable dtZorgSubTrajectExist = DataTabellen.dtAlgemeen("Select * from BS" + Program.VestigingString + "ZorgSubTrajecten " +
                                                                          "where ZorgTrajectNummer = " + dtZorgTrajecten.Rows[i]["ZorgtrajectNummer"] + " and Obsolete = false  " +
                                                                          " and (ZorgSubTrajectStartDatum = " + ZendatixMySql.MaakMySqlDatum(ZorgSubTrajectStartDatum) +
                                                                                " or ZorgSubTrajectStartDatum = " + ZendatixMySql.MaakMySqlDatum(ZorgSubTrajectStartDatum.AddDays(-1)) + ")",1);
                    // An existing non-obsolete sub-trajectory is matched on the same start date or
                    // on the day before. The array holds ready-formatted SQL values, with text
                    // values carrying their own quotes. The "-1" in the first slot is replaced by
                    // a real number before use, and the end date is written both as prognosis and
                    // as actual end.
                    string[,] data                  = {{"ZorgSubTrajectNummer","-1"}, {"ZorgSubTrajectStartDatum", ZendatixMySql.MaakMySqlDatum(ZorgSubTrajectStartDatum, true)}, {"ZorgTrajectNummer", dtZorgTrajecten.Rows[i]["ZorgTrajectNummer"].ToString()},
                                            {"ZorgSubTrajectEindDatumPrognose", ZendatixMySql.MaakMySqlDatum(ZorgSubTrajectEindDatum,true)}, {"ZorgSubTrajectEindDatum", ZendatixMySql.MaakMySqlDatum(ZorgSubTrajectEindDatum,true)}, 
                                            {"ZorgSubTrajectAfsluitReden","'"+AfsluitReden+"'"}, {"ZorgSubTrajectZorgtype",ZorgType.ToString()}, 
                                            {"SpecialismeCode","'"+dtZorgTrajecten.Rows[i]["SpecialismeCode"].ToString()+"'"}, {"PatientNummer",dtZorgTrajecten.Rows[i]["PatientNummer"].ToString()},
                                            {"ZorgSubTrajectDiagnoseCode", "'"+ dtZorgTrajecten.Rows[i]["HoofdDiagnoseCode"].ToString() + "'" }};

                    if (dtZorgSubTrajectExist.Rows.Count == 0)
                    {
                        // A new number is taken from the system table only when no existing row
                        // matched. The insert runs at most once, and only if some activity is
                        // dated strictly after the start; an activity on the start day alone does
                        // not trigger it.
                        data[0, 1]                  = (await DataTabellen.HaalSysteemTabelIntOpNaam("ZorgSubTrajectNummer")).ToString();
                        string sql                  = ZendatixMySql.CreateInsertSQL(data, "BS" + Program.VestigingString + "ZorgSubTrajecten");
                        if (ZorgSubTrajectStartDatum < DateTime.Today)
                        {
                            for (int k = 0; k < dtZorgActiviteiten.Rows.Count; k++)
                            {
                                if (Convert.ToDateTime(dtZorgActiviteiten.Rows[k]["BehandelingDatum"]) > ZorgSubTrajectStartDatum)
                                {
                                    if (Program.ZendatixMedewerker)
                                    {
                                        MessageBoxLocal ("Zoek uit waarom dit hier gebeurt en niet in clZorgSubTrajecten");
                                    }
                                    // Deze moet altijd gedaan worden
                                    await BeterSysUtil.Formulieren.RunSQLAsync(sql,true);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // An existing row keeps its number and is overwritten with all computed
                        // values, including the start date, which can shift by the one-day
                        // tolerance used in the match.
                        data[0, 1]                  = dtZorgSubTrajectExist.Rows[0]["ZorgSubTrajectNummer"].ToString();
                        await BeterSysUtil.Formulieren.RunSQLAsync(ZendatixMySql.CreateUpdateSQL(data, "BS" + Program.VestigingString + "ZorgSubTrajecten",
                                                                          "where ZorgSubTrajectNummer = " + dtZorgSubTrajectExist.Rows[0]["ZorgSubTrajectNummer"].ToString()),true);
                    }

                    // -------------------------------------------------------
                    // Check if next SubTraject already exists
                    // then update the StartDate of the next trajectory with the enddate of the actual + 1 day
                    // -------------------------------------------------------
                    string sqlVolgendeSubTraject                = "Select * from BS" + Program.VestigingString + "ZorgSubTrajecten where " +
                                                                    "ZorgSubTrajectStartDatum > " + data[1, 1] +
                                                                    " and ZorgTrajectNummer = " + dtZorgTrajecten.Rows[i]["ZorgTrajectNummer"].ToString() +
                                                                    " order by ZorgSubTrajectStartDatum";

                    // The next sub-trajectory is found by a start date later than data[1,1], the
                    // formatted start of the current one. An invoiced next one is left alone and
                    // reported only when it starts more than one day after the new end. Otherwise
                    // its start is set to the day after the end, e.g. end 2015-06-28 gives start
                    // 2015-06-29.
                    DataTable dtZorgSubTrajecten    = DataTabellen.dtAlgemeen(sqlVolgendeSubTraject);
                    if (dtZorgSubTrajecten.Rows.Count > 0)
                    {
                        if (dtZorgSubTrajecten.Rows[0]["ZorgSubTrajectFactuurNummer"].ToString() != "")
                        {
                            if ((Convert.ToDateTime(dtZorgSubTrajecten.Rows[0]["ZorgSubTrajectStartDatum"]) - ZorgSubTrajectEindDatum).Days > 1)
                            {
                                MessageBoxLocal("Probleem, GrouperBeterSys.cs, CreateZorgSubTrajecten, dtZorgSubTrajecten.Rows.Count = 0 en ZorgSubTrajectFactuurNummer is leeg");
                            }
                        }
                        else
                        {
                            await BeterSysUtil.Formulieren.RunSQLAsync("Update BS" + Program.VestigingString + "ZorgSubTrajecten set ZorgSubTrajectStartDatum = " + ZendatixMySql.MaakMySqlDatum(ZorgSubTrajectEindDatum.AddDays(1)) +
                                                    " where ZorgSubTrajectNummer = " + dtZorgSubTrajecten.Rows[0]["ZorgSubTrajectNummer"].ToString(),true);
                        }
                    }
                    // From here on every sub-trajectory is a follow-up (type 21) starting the day
                    // after the previous end. The table assigned here is the same static
                    // dtZorgActiviteiten that the next iteration reads.
                    ZorgSubTrajectStartDatum        = ZorgSubTrajectEindDatum.AddDays(1);
                    ZorgType                        = 21;
                    dtZorgActiviteiten              = BepaalZorgActiviteitenBijZorgSubTraject(Convert.ToInt32(dtZorgTrajecten.Rows[i]["ZorgtrajectNummer"]), ZorgSubTrajectStartDatum);
                    if (dtZorgActiviteiten.Rows.Count == 0)
                    {
                        // Geef een datum in de toekomst, anders blijft de loop eindeloos gaan
                        ZorgSubTrajectStartDatum    = new DateTime(2099, 12, 31);
                    }
                }    
            }
            await ControleerSubTrajectStartDatum(Program.Vestiging, ZorgTrajectNummer);
            return true;
        }

        // ********************************************************************
        // Bepaal zorgactiviteiten vanaf de startdatum van een zorgsubtraject
        // ********************************************************************    
        private static DataTable BepaalZorgActiviteitenBijZorgSubTraject(int ZorgTrajectNummer, DateTime ZorgSubTrajectStartDatum)
        {
            // Selects treatments from the start date on, each joined with its catalog entry for
            // ZPK_Code. Catalog entries without an end date count as valid until 2099-12-31, and
            // entries that ended on or before the start are excluded. The inner join also drops
            // treatments whose code is missing from the catalog. The result is stored in the
            // static field and also returned.
            dtZorgActiviteiten                 = DataTabellen.dtAlgemeen("Select Behandelingen.*, ZorgactiviteitenNZA.ZPK_Code from BS" + Program.VestigingString + 
                                                           "Behandelingen as Behandelingen  inner join " + 
                                                           "BSccZorgactiviteiten as ZorgactiviteitenNZA on " + 
                                                           "Behandelingen.ZorgactiviteitCode = ZorgactiviteitenNZA.Zorgactiviteit_Code " + 
                                                           " where ZorgTraject = " + ZorgTrajectNummer.ToString() +
                                                           " and BehandelingDatum >= " + ZendatixMySql.MaakMySqlDatum(ZorgSubTrajectStartDatum) +
                                                           " and (if(isnull(ZorgactiviteitenNZA.EindDatum), '2099-12-31', ZorgactiviteitenNZA.EindDatum) > " +
                                                            ZendatixMySql.MaakMySqlDatum(ZorgSubTrajectStartDatum) + ") " +
                                                           " and NegeerZorgactiviteit = false " +
                                                           " order by Behandelingen.BehandelingDatum",1); 
            // If any sub-trajectory of the trajectory has IgnoreCryoCoagulatie "1", the two codes
            // are removed from the whole result, not just for that sub-trajectory. The index runs
            // backwards, so removing a row does not skip the row after it.
            DataTable dtZorgSubTraject          = DataTabellen.dtAlgemeen("Select * from BS" + Program.VestigingString + "ZorgSubTrajecten where ZorgTrajectNummer = " +
                                                    ZorgTrajectNummer.ToString());
            for (int i = 0; i < dtZorgSubTraject.Rows.Count; i++)
            {
                if (dtZorgSubTraject.Rows[i]["IgnoreCryoCoagulatie"].ToString() == "1")
                {
                    for (int j = dtZorgActiviteiten.Rows.Count - 1; j >= 0; j--)
                    {
                        string ZorgActiviteitCode    = dtZorgActiviteiten.Rows[j]["ZorgActiviteitCode"].ToString();
                        if (ZorgActiviteitCode == "039011" || ZorgActiviteitCode == "039064")
                        {
                            dtZorgActiviteiten.Rows.Remove(dtZorgActiviteiten.Rows[j]);
                        }
                    }
                }
            }
            return dtZorgActiviteiten;
        }
           
        // ********************************************************************
        // Bepaal de afsluitdatum voor een nieuw zorgsubtraject, als argument het huidige zorgtraject
        // Gebaseerd op de vraagfunctie Zorgprestatieklasse uit BeterSys
        // ********************************************************************    
        public static bool AfsluitDatumZorgSubTraject(string ZorgActiviteitCode, DateTime DatumZorgActiviteit, int ZorgType,
                                                          DateTime AfsluitDatumBestaand, 
                                                          out string AfsluitReden, out DateTime AfsluitDatum)
        {
            // Haal eerst de actuele ZorgactiviteitenNZA tabel op voor dit moment
            string sql                          = "Select * from BSccZorgactiviteiten where if (isnull(EindDatum), '2099-12-31', EindDatum) > " + ZendatixMySql.MaakMySqlDatum(DateTime.Today) + ";";
            // Loads the activity catalog valid today into the shared dtZorgActiviteiten only when
            // that table is null or empty. When CreateZorgSubTrajecten calls this method, the
            // field already holds treatment rows, so those are searched instead.
            if (dtZorgActiviteiten              == null)
            {
                dtZorgActiviteiten              = DataTabellen.dtAlgemeen(sql,1);
            }
            if (dtZorgActiviteiten.Rows.Count == 0)
            {
                dtZorgActiviteiten              = DataTabellen.dtAlgemeen(sql,1);
            }
            return AfsluitDatumZorgSubTrajectData(ZorgActiviteitCode,DatumZorgActiviteit,ZorgType,AfsluitDatumBestaand,out AfsluitReden,out AfsluitDatum);
        }
        /// <summary>
        /// Derives the closing reason and date for one activity from the first matching row of
        /// dtZorgActiviteiten. It returns "00" with the activity date and false when the table is
        /// null or empty, and "10" with the activity date plus 365 days and false when the code is
        /// absent; every other path returns true.
        /// </summary>
        public static bool AfsluitDatumZorgSubTrajectData(string ZorgActiviteitCode, DateTime DatumZorgActiviteit, int ZorgType, 
                                                          DateTime AfsluitDatumBestaand, 
                                                          out string AfsluitReden, out DateTime AfsluitDatum)
        {
            if (dtZorgActiviteiten == null)
            {
                AfsluitReden             = "00";
                AfsluitDatum             = DatumZorgActiviteit;
                return false;
            }
            if (dtZorgActiviteiten.Rows.Count == 0)
            {
                AfsluitReden             = "00";
                AfsluitDatum             = DatumZorgActiviteit;
                return false;
            }
            // The filter compares ZorgActiviteitCode as text, so the code must match exactly,
            // including leading zeros.
            DataRow[] drZorgActiviteiten = dtZorgActiviteiten.Select("ZorgActiviteitCode = '" + ZorgActiviteitCode + "'");
            if (drZorgActiviteiten.GetUpperBound(0) == -1)
            {
                AfsluitReden             = "10";
                AfsluitDatum             = DatumZorgActiviteit + new TimeSpan(365, 0, 0, 0);
                return false;
            }
            // ZPK_Code 5 is checked before the sub-trajectory type: it gives reason "06" and a
            // closing date 42 days after the activity, e.g. 2015-03-10 becomes 2015-04-21.
            if (drZorgActiviteiten[0]["ZPK_Code"].ToString() == "5")
            {
                AfsluitReden             = "06";
                AfsluitDatum             = DatumZorgActiviteit + new TimeSpan(42,0,0,0);
                return true;
            }
            // For a first sub-trajectory the reason is "08", and the closing date is the activity
            // plus 90 days when that falls before the existing end. Example: 2015-03-10 plus 90
            // days is 2015-06-08, which is before 2015-06-28, so 2015-06-08 is used.
            if (ZorgType == 11)
            {
                AfsluitReden             = "08";
                if (DatumZorgActiviteit + new TimeSpan(90, 0, 0, 0) < AfsluitDatumBestaand)
                {
                    AfsluitDatum         = DatumZorgActiviteit + new TimeSpan(90, 0, 0, 0);
                    return true;
                }
                else
                {
                    AfsluitDatum         = AfsluitDatumBestaand;
                    return true;
                }
            }
            // Follow-up types keep the existing end with reason "10".
            AfsluitReden                 = "10";
            AfsluitDatum                 = AfsluitDatumBestaand;
            return true;
        }
    }
}

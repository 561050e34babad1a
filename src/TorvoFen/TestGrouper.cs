/*
 * Works out the work in progress for a set of care subtrajectories, row by row. A row whose
 * invoice date is on or after PeilDatum, or that has no invoice date, gets a new grouper request
 * built from its treatments. That request is sent to the grouper over HTTP and its answer is read
 * back, and a price is then looked up in the insurer's contract tables, falling back to the
 * default contract group. Older rows keep their stored codes and amounts. Each row ends as an
 * update of its matching OHW record or as an insert of a new one. Grouper errors and calculation
 * notes collect in the static Foutmeldingen list, which is shown at the end as a message box or a
 * report.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ZendatixUtil;
using System;
using BeterSysUtil;
using System.Threading.Tasks;
using System.Net;
using Grouper0700;

namespace TorvoFen
{
    public class TestGrouper
    {
        /// <summary>
        /// Static, so messages stay in the list between calls for the life of the process.
        /// </summary>
        public static List<string> Foutmeldingen = new List<string>();

        /// <summary>
        /// ZKV and ZKVContractGroep are overwritten for every row, so their incoming values only
        /// matter through ContractGroupDefault. VerslagBerekening gathers the notes of this run and
        /// is added to Foutmeldingen as one entry at the end.
        /// </summary>
        public static async Task AanbiedenTestGrouper(string VerslagBerekening, string sqlZorgSubTrajecten, DataTable dtZorgSubTrajecten, int ContractGroupDefault, DataTable dtOHWRegels, int ZKV, int ZKVContractGroep, int AantalAanbiedingenGrouper, DateTime PeilDatum)                   
        {
            // PeilDatum = Peildatum waarin de berekening van het OHW voor het NHG wordt uitgevoerd. 
            // PeilDatum ook blijven gebruiken voor bepalen Zvw noodzaak
            GrouperBeterSys.ZetPeilDatumZorgActiviteiten(PeilDatum);
            for (int i = 0; i < dtZorgSubTrajecten.Rows.Count; i++)
            {
                DateTime StartDatum = Convert.ToDateTime(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectStartDatum"]);
                DateTime EindDatum = Convert.ToDateTime(dtZorgSubTrajecten.Rows[i]["EindDatum"]);
                DataRow drZorgSubTraject = dtZorgSubTrajecten.Rows[i];
                // A DBNull invoice date turns into "" here, so that row counts as current
                // (FactuurDatum2 = PeilDatum) and goes through the grouper again, while the SQL
                // receives the literal null.
                string Factuurdatum = dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectFactuurDatum"].ToString();
                DateTime FactuurDatum2 = PeilDatum;
                if (Factuurdatum != "")
                {
                    FactuurDatum2 = Convert.ToDateTime(Factuurdatum);
                    Factuurdatum = ZendatixMySql.MaakMySqlDatum(Convert.ToDateTime(Factuurdatum));
                }
                else
                {
                    Factuurdatum = "null";
                }
                ZKV = 0;
                ZKV = Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectZKV"]);
                int Honorarium = 0, Kosten = 0;
                bool DefaultPrijs = false;
                string ZorgProductCode = "", DeclaratieCode = "";
                // Reset for every row so that a contract group found for one row never carries
                // over to the next row, which may have no contract.
                ZKVContractGroep = 0;
                // The test includes equality, so an invoice dated exactly on PeilDatum is grouped
                // again; an invoice from before PeilDatum takes the else branch.
                if (FactuurDatum2 >= PeilDatum)
                {
                    // Returns 0 when no treatments qualify; the row then keeps zero amounts and
                    // empty codes and is still written below.
                    int ixGrouperRequest = await MaakGrouperRequest(PeilDatum, StartDatum, EindDatum, drZorgSubTraject);
                    if (ixGrouperRequest > 0) // request is gemaakt
                    {
                        AantalAanbiedingenGrouper++;
                        // AanbiedenGrouper is a blocking HTTP call and has to finish before
                        // LeesRequest reads the answer stored under the same request number.
                        AanbiedenGrouper(ixGrouperRequest);
                    }
                    if (ixGrouperRequest > 0)                   // request is gemaakt
                    {
                        GrouperAntwoord ga = new GrouperAntwoord()
                        {
                            Vestiging = Program.Vestiging
                        };
                        ga.pubInteractieveFoutmeldingen = false;
                        ga.LeesRequest(ixGrouperRequest);
                        // A grouper error is only reported here, and the row still goes on to the
                        // price lookup with whatever codes the answer holds.
                        if (ga.Error(0) != "")
                        {
                            Foutmeldingen.Add("Patient: " + dtZorgSubTrajecten.Rows[i]["PatientNummer"].ToString() + ", ZST: " + dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectNummer"].ToString() + ", Foutmelding Grouper:" + ga.Error(0));
                        }
                        ZorgProductCode = ga.ZorgProductCodeDeclaratie;
                        ZorgProductCode = ga.m_ZorgProductCode;
                        // The declaration code is the key for the price lookup and is stored next
                        // to the product code in the OHW record.
                        DeclaratieCode = ga.ZorgProductCodeDeclaratie;
                        if ((ZorgProductCode != null) && (ZorgProductCode != ""))
                        {
                            // The contract is chosen by the subtrajectory's start date, so the
                            // contract valid on that day counts, whatever the invoice date is.
                            string DotSub = ZendatixMySql.MaakMySqlDatum(Convert.ToDateTime(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectStartDatum"]));
                            // kijken in welke ZKV standaard contract van hierboven zit. Deze ZKVgroep is dan voor de bepaling van de prijs de juiste groep
                            // anders moet de standaard contractgroep gebruikt worden
                            DataTable _dtZKVC = BeterSysUtil.DataTabellen.dtAlgemeen("Select * from " + "BS" + Program.VestigingString + "ZKVContract where ZKVNummer = " + ZKV.ToString() + " and DatumVanaf <=" + DotSub + " and DatumEinde >= " + DotSub, Program.MySQLServer);
                            int ZKVGroepUitTeVoerenSelectStatement = ContractGroupDefault;
                            DefaultPrijs = false;
                            // When several contracts cover the date, the first row returned
                            // decides the group.
                            if (_dtZKVC.Rows.Count > 0)
                            {
                                ZKVContractGroep = Convert.ToInt32(_dtZKVC.Rows[0]["ZKVContractGroepNummer"]);
                                ZKVGroepUitTeVoerenSelectStatement = ZKVContractGroep;
                            }
                            else
                            {
                                VerslagBerekening = VerslagBerekening + "\r\nPatient " + dtZorgSubTrajecten.Rows[i]["PatientNummer"]?.ToString() + " is verzekerd bij ZKV " + ZKV.ToString() + ". Van deze ZKV is echter geen contract ingevoerd, geprobeerd wordt de prijs van de default contractgroep te gebruiken\r\n";
                                DefaultPrijs = true;
                            }
                            string sqlZKVC = "Select * from " + "BS" + Program.VestigingString + "ZKVContractGroepPrijsAfspraak where " +
                                " ZKVContractGroepNummer = " + ZKVGroepUitTeVoerenSelectStatement.ToString() + " and " +
                            " DeclaratieCode = '" + SqlTekst(DeclaratieCode) + "';";
                            // These fragments appear word for word inside sqlZKVC, so a Replace
                            // swaps the group number, for example "= 7 and" becomes "= 1 and" when
                            // the default group is 1. When the group already is the default, the
                            // Replace changes nothing and the same query runs again.
                            string GroepDeel = "ZKVContractGroepNummer = " + ZKVGroepUitTeVoerenSelectStatement.ToString() + " and";
                            string DefaultGroepDeel = "ZKVContractGroepNummer = " + ContractGroupDefault.ToString() + " and";
                            DataTable _dtZKVCGPA = BeterSysUtil.DataTabellen.dtAlgemeen(sqlZKVC, Program.MySQLServer);
                            // No price row for the chosen group: try the default group, and mark
                            // the price as default even if that query also finds nothing.
                            if (_dtZKVCGPA.Rows.Count == 0)
                            {
                                sqlZKVC = sqlZKVC.Replace(GroepDeel, DefaultGroepDeel);
                                _dtZKVCGPA = BeterSysUtil.DataTabellen.dtAlgemeen(sqlZKVC, Program.MySQLServer);
                                DefaultPrijs = true;
                            }
                            // Honorarium and Kosten stay 0 in this case, and the row is written
                            // with those zeros.
                            if (_dtZKVCGPA.Rows.Count == 0)
                            {
                                VerslagBerekening = VerslagBerekening + "\r\nBij patientnummer " + dtZorgSubTrajecten.Rows[i]["PatientNummer"].ToString() + " kon geen prijs gevonden worden voor het DOT zorgproduct. \r\n";
                            }
                            else
                            {
                                Honorarium = Convert.ToInt32(_dtZKVCGPA.Rows[0]["BedragHonorarium"]);
                                Kosten = Convert.ToInt32(_dtZKVCGPA.Rows[0]["BedragKosten"]);
                                // A price row with zero costs for a specific contract group is
                                // treated as missing, and the default group's row is used instead,
                                // where the default group has one; else the specific row stays.
                                // DefaultPrijs set beforehand stops this from repeating when the
                                // first lookup already fell back.
                                if ((Kosten == 0) && !DefaultPrijs)       // als specifieke ZKVgroeep geen prijs per verrichting heeft ingevoerd
                                {                                       // dan nogmaals ophalen met de standaard contractgroep
                                    sqlZKVC = sqlZKVC.Replace(GroepDeel, DefaultGroepDeel);
                                    _dtZKVCGPA = BeterSysUtil.DataTabellen.dtAlgemeen(sqlZKVC, Program.MySQLServer);
                                    if (_dtZKVCGPA.Rows.Count > 0)
                                    {
                                        DefaultPrijs = true;
                                        Honorarium = Convert.ToInt32(_dtZKVCGPA.Rows[0]["BedragHonorarium"]);
                                        Kosten = Convert.ToInt32(_dtZKVCGPA.Rows[0]["BedragKosten"]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            VerslagBerekening = VerslagBerekening + "\r\nBij patientnummer " + dtZorgSubTrajecten.Rows[i]["PatientNummer"].ToString() + " kon geen zorgproductcode gevonden worden door de grouper.\r\n";
                        }
                    }
                }
                else   // ouder DOT dan de factuurdatum, laatst berekende declaratiecodes blijven staan
                {
                    // Stored amounts are reused as they are, except that any negative value is
                    // clamped to -1, for example -250 becomes -1.
                    Honorarium = Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectHonorarium"]);
                    Kosten = Convert.ToInt32(dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectKosten"]);
                    if (Honorarium < 0)
                    {
                        Honorarium = -1;
                    }
                    if (Kosten < 0)
                    {
                        Kosten = -1;
                    }
                    ZorgProductCode = dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectZorgproductCode"].ToString();
                    DeclaratieCode = dtZorgSubTrajecten.Rows[i]["ZorgSubTrajectGrouperDeclaratieCode"].ToString();
                }
                // Matches on subtrajectory number; if there is at least one match, the first
                // matching OHW record is updated, otherwise a new one is inserted.
                DataRow[] selectOHW = dtOHWRegels.Select("ZorgSubTrajectNummer = " + drZorgSubTraject["ZorgSubTrajectNummer"]?.ToString());
                if (selectOHW.GetUpperBound(0) > -1)
                {
                    // Text values go through SqlTekst. Factuurdatum is either a MySQL date literal
                    // or the bare word null. DefaultPrijs prints as True or False, which MySQL
                    // reads as boolean literals.
                    await BeterSysUtil.Formulieren.RunSQLAsync("Update BS" + Program.VestigingString + "ZorgSubTrajectenOHW set " +
                        " OHWBerekenDatum = " + ZendatixUtil.ZendatixMySql.MaakMySqlDatumTijd(DateTime.Now, true) + ", " +
                       " OHWDeclaratieCodeGrouper =  '" + SqlTekst(DeclaratieCode) + "', " +
                       " OHWZorgproductGrouper = '" + SqlTekst(ZorgProductCode) + "', " +
                       " OHWHonorarium = " + Honorarium.ToString() + ", " +
                       " OHWKosten = " + Kosten.ToString() + ", " +
                       " OHWPatientNummer = " + dtZorgSubTrajecten.Rows[i]["PatientNummer1"].ToString() + ", " +
                       " OHWZorgSubTrajectZKV = " + ZKV.ToString() + ", " +
                       " OHWZorgSubTrajectZKVNaam = '" + SqlTekst(dtZorgSubTrajecten.Rows[i]["ZKVRoepnaam"].ToString()) + "', " +
                       " OHWFactuurDatum = " + Factuurdatum + ", " +
                       " OHWZKVContractGroep = " + ZKVContractGroep.ToString() + ", " +
                       " ZorgSubTrajectOHWDefaultPrijs =  " + DefaultPrijs.ToString() + ", " +
                       " ZorgSubTrajectStartDatum = " + ZendatixMySql.MaakMySqlDatum(StartDatum) + ", " +
                       " ZorgSubTrajectEindDatum = " + ZendatixMySql.MaakMySqlDatum(EindDatum) + ", " +
                       " OHWZorgSubTrajectArts = " + dtZorgSubTrajecten.Rows[i]["ArtsNummer"]?.ToString() +
                         "  where ZorgSubTrajectOHWNummer = " + selectOHW[0]["ZorgSubTrajectOHWNummer"]?.ToString() + ";", true);
                }
                else
                {
                    // Takes a new record number from the system table by name before the insert
                    // uses it as the key.
                    int ZorgSubTrajectOHWNummer = await BeterSysUtil.DataTabellen.HaalSysteemTabelIntOpNaam("ZorgSubTrajectOHWNummer");
                    await BeterSysUtil.Formulieren.RunSQLAsync("Insert into BS" + Program.VestigingString + "ZorgSubTrajectenOHW " +
                        "(ZorgSubTrajectOHWNummer, ZorgSubTrajectNummer, OHWPeilDatum, OHWDeclaratieCodeGrouper, OHWZorgproductGrouper, OHWBerekenDatum, OHWZorgSubTrajectZKV, OHWZorgSubTrajectZKVNaam, " +
                         "OHWHonorarium, OHWKosten, OHWPatientNummer, OHWFactuurDatum, OHWZKVContractGroep,  " +
                         "ZorgSubTrajectStartDatum, ZorgSubTrajectEindDatum, ZorgSubTrajectOHWDefaultPrijs, OHWZorgSubTrajectArts) values (" +
                         ZorgSubTrajectOHWNummer.ToString() + "," + drZorgSubTraject["ZorgSubTrajectNummer"]?.ToString() + "," + ZendatixMySql.MaakMySqlDatum(PeilDatum) + "," +
                          " '" + SqlTekst(DeclaratieCode) + "', '" + SqlTekst(ZorgProductCode) + "', " + ZendatixUtil.ZendatixMySql.MaakMySqlDatumTijd(DateTime.Now, true) + ", " +
                         ZKV.ToString() + ", '" + SqlTekst(dtZorgSubTrajecten.Rows[i]["ZKVRoepnaam"].ToString()) + "'," +
                        Honorarium.ToString() + ", " + Kosten.ToString() + ", " + dtZorgSubTrajecten.Rows[i]["PatientNummer"].ToString() + "," + Factuurdatum + "," +
                        ZKVContractGroep.ToString() + "," +
                         ZendatixMySql.MaakMySqlDatum(StartDatum) + ", " + ZendatixMySql.MaakMySqlDatum(EindDatum) + ", " + DefaultPrijs.ToString() +
                        "," + drZorgSubTraject["ArtsNummer"]?.ToString() +
                 ");", true);
                }
            }
            // The notes of this run go into the report with the grouper errors
            if (VerslagBerekening.Trim() != "")
            {
                Foutmeldingen.Add(VerslagBerekening.Trim());
            }
            // No grouper errors and no notes leads to a plain completion message; otherwise the
            // whole list is shown as a non-modal report.
            if (Foutmeldingen.Count == 0)
            {
                ZendatixMessageBoxNew.Show("Berekenen onderhanden werk DOT gereed, er zijn geen foutmeldingen", "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "n/a");
            }
            else
            {
                clFastReportMeldingen Rapport = new clFastReportMeldingen()
                {
                    pubRapportTitel = "Foutmeldingen OHW berekening",
                    pubShowModal = false,

                    pubListMeldingen = Foutmeldingen
                };
                Rapport.ToonMeldingen();
            }
        }

        /// <summary>
        /// Makes text fit inside a single-quoted MySQL literal: null becomes "", a backslash is
        /// doubled and a quote is doubled, so a'b becomes a''b.
        /// </summary>
        private static string SqlTekst(string waarde)
        {
            return (waarde ?? "").Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Sends a GET to the branch's grouper URL with the request number and branch as query
        /// parameters and returns the response body. A network failure throws out of the async
        /// caller and stops the loop over the remaining rows.
        /// </summary>
        private static string AanbiedenGrouper(int RequestNumber)
        {
            string url = Program.dtVestiging.Rows[0]["GrouperURL"].ToString() + "?id=" + RequestNumber.ToString() + "&vestiging=" + Program.Vestiging.ToString();
            using (var webClient = new WebClient())
            {
                return webClient.DownloadString(url);
            }
        }

        /// <summary>
        /// Picks the treatments of the whole care trajectory (ZorgTrajectNummer) that fall between
        /// StartDatum and the earlier of PeilDatum and EindDatum and that have an NZA activity
        /// number. When PeilDatum falls before EindDatum, later treatments are left out.
        /// </summary>
        private static async Task<int> MaakGrouperRequest(DateTime PeilDatum, DateTime StartDatum, DateTime EindDatum, DataRow drZorgSubTraject)
        {
            string ZorgTrajectNr = drZorgSubTraject["ZorgTrajectNummer"].ToString();
            DataTable _dtB = BeterSysUtil.DataTabellen.dtAlgemeen("Select * from " + "BS" + Program.VestigingString + "Behandelingen as Behandelingen inner join " +
            "BS" + Program.VestigingString + "ZorgActiviteiten as ZorgActiviteiten on Behandelingen.ZorgActiviteitNummer = ZorgActiviteiten.ZorgActiviteitNummer where " +
            " BehandelingDatum >= " + ZendatixMySql.MaakMySqlDatum(StartDatum) + " and BehandelingDatum <= " + ZendatixMySql.MaakMySqlDatum(BeterSysUtil.Formulieren.MinDatum(PeilDatum, EindDatum)) +
            " and ZorgTraject = " + ZorgTrajectNr + " and not isnull(ZorgActiviteiten.ZorgActiviteitNummerNZA)",
                Program.MySQLServer);
            // Stays 0 when no treatment qualifies, and the caller treats 0 as meaning no request
            // was made.
            int ixGrouperRequest = 0;
            if (_dtB.Rows.Count > 0)                // er zijn behandelingen die getoetst moeten worden
            {                                       //  claimdeclaratietype = 50 = nee
                ixGrouperRequest = await TorvoFen.GrouperBeterSys.CreateGrouperRequest(Program.Vestiging,
                           Program.ConnectString, true, drZorgSubTraject, _dtB, 50, 'v', 310, Program.dtVestiging, true);
            }
            return ixGrouperRequest;
        }
    }
}

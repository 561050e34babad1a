/*
 * Sends one care subtrajectory to an external grouper and stores its answer.
 * ZorgSubTrajectAanbiedenGrouper checks the subtrajectory row, gathers the treatments in its
 * period, creates a grouper request, calls the grouper URL and then hands the request number to
 * VerwerkGrouperResponse. That method reads the stored answer and looks up the insurer's contract
 * price for the returned declaration code, falling back to a passing-patient tariff group. It then
 * writes the code, hashes and amounts back to the subtrajectory and its treatments. Problems are
 * collected in the shared pubListMessages list rather than thrown, and the specialism and
 * contract-group tables are cached in static fields for later calls.
 */
namespace TorvoFen
{
    using ZendatixUtil;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using BeterSysUtil;

    public static class GrouperZorgSubTraject
    {
        /// <summary>
        /// Cache of all specialisms; filled from BSccSpecialisme on first use while empty and then
        /// reused by every later call in the process.
        /// </summary>
        static DataTable dtAlleSpecialismen = new DataTable();

        /// <summary>
        /// Always adds the message to pubListMessages, and also shows it in a dialog only while
        /// pubShowInteractiveMessages is true.
        /// </summary>
        private static void MessageBoxGrouper(string Message)
        {
            if (pubShowInteractiveMessages)
            {
                ZendatixMessageBoxNew.Show(Message, "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "n/a");
            }
            pubListMessages.Add(Message);
        }

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal: null gives an empty string, and each
        /// backslash and each single quote is doubled, so a'b\c becomes a''b\\c.
        /// </summary>
        private static string SqlTekst(object Waarde)
        {
            if (Waarde == null)
            {
                return "";
            }
            return Waarde.ToString().Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Reprocesses an already stored grouper answer by request number, without creating a new
        /// request or calling the grouper URL.
        /// </summary>
        public static async Task TestVerwerkGrouperResponse(int RequestNummer)
        {
            await VerwerkGrouperResponse(RequestNummer);

        }

        /// <summary>
        /// Only the first row of drZorgSubTraject is read. Returns false, with a message, when a
        /// check fails; returns true only when VerwerkGrouperResponse succeeds.
        /// </summary>
        public static async Task<bool> ZorgSubTrajectAanbiedenGrouper(DataRow[] drZorgSubTraject, bool AcceptatieOmgeving, int Vestiging,
            int MySQLServer, DataTable dtVestiging)
        {
            // GetUpperBound(0) is -1 for an empty array, so no rows means abort.
            if (drZorgSubTraject.GetUpperBound(0) == -1)
            {
                pubListMessages.Add("Geen ZorgSubTrajectRecord, aanbieden grouper afgebroken");
                return false;
            }
            string PatientNummer = drZorgSubTraject[0]["PatientNummer"].ToString();
            string RegelOmschrijving = "PatientNummer " + PatientNummer;
            string ConnectString = DataTabellen.ConnectString(1, false);
            // Two-digit branch prefix used in table names, e.g. branch 3 gives "03".
            string VestigingString = Vestiging.ToString().PadLeft(2, '0');
            // Defaults to 'v'; Convert.ToChar throws unless the lowercased text is exactly one
            // character, as with an empty value, and then the default stays and a message is
            // logged.
            char Geslacht = 'v';
            try
            {
                Geslacht = Convert.ToChar(drZorgSubTraject[0]["PatientGeslacht"].ToString().ToLower());
            }
            catch
            {
                pubListMessages.Add("Geslacht patient " + PatientNummer + " onjuist, waarschijnlijk leeg");
            }
            int Leeftijd = 0;
            try
            {
                // The second assignment replaces the first, so the age is the subtrajectory start
                // year minus the birth year; if only the second line throws, the age based on
                // today's year remains, and if the first throws it stays 0.
                Leeftijd = DateTime.Today.Year - Convert.ToInt32(drZorgSubTraject[0]["GeboorteJaar"]);
                Leeftijd = Convert.ToDateTime(drZorgSubTraject[0]["ZorgSubTrajectStartDatum"]).Year - Convert.ToInt32(drZorgSubTraject[0]["GeboorteJaar"]);
            }
            catch
            {
                pubListMessages.Add(RegelOmschrijving + "Kolom GeboorteJaar komt niet voor");
            }
            if (dtAlleSpecialismen == null || dtAlleSpecialismen.Rows.Count == 0)
            {
                dtAlleSpecialismen = DataTabellen.dtAlgemeen("Select * from BSccSpecialisme ");
            }
            // Specialism codes are padded to four digits, e.g. 301 matches "0301"; CopyToDataTable
            // throws InvalidOperationException when no specialism row matches.
            DataTable dtSpecialisme = dtAlleSpecialismen.Select("SpecialismeCode = '" +
                drZorgSubTraject[0]["SpecialismeCode"].ToString().PadLeft(4, '0') + "'").CopyToDataTable();
            // "1" means a care-demand code is required, so an empty code stops the request.
            if (dtSpecialisme.Rows[0]["SpecialismeZorgVraagVerplicht"].ToString() == "1")
            {
                if (drZorgSubTraject[0]["ZorgSubTrajectZorgvraagCode"].ToString() == "")
                {
                    pubListMessages.Add(RegelOmschrijving + " Zorgvraagcode is verplicht");
                    return false;
                }
            }
            // "0" means the specialism takes no care-demand code: any code present is cleared in
            // the database and in the in-memory row, so the request built below no longer carries
            // it.
            if (dtSpecialisme.Rows[0]["SpecialismeZorgVraagVerplicht"].ToString() == "0")
            {
                if (drZorgSubTraject[0]["ZorgSubTrajectZorgvraagCode"].ToString() != "")
                {
                    await Formulieren.RunSQLAsync("Update BS" + Program.VestigingString + "ZorgSubTrajecten set ZorgSubTrajectZorgvraagCode = '' where  ZorgSubTrajectNummer = " +
                        drZorgSubTraject[0]["ZorgSubTrajectNummer"].ToString(), true);
                    drZorgSubTraject[0]["ZorgSubTrajectZorgvraagCode"] = "";
                }
            }

            // Selects this patient's treatments in the care trajectory from the start date on,
            // skipping activity codes 000000 and 0000 and rows marked to be ignored; the end date
            // bounds the range only when one is filled in.
            string Query = "Select * from BS" + VestigingString + "Behandelingen where ZorgTraject = " +
                drZorgSubTraject[0]["ZorgTrajectNummer"]?.ToString() + " and BehandelingDatum >= " +
                ZendatixUtil.ZendatixMySql.MaakMySqlDatum(drZorgSubTraject[0]["ZorgSubTrajectStartDatum"].ToString()) + " and ZorgActiviteitCode <> '000000' and ZorgActiviteitCode <> '0000'";
            if (drZorgSubTraject[0]["ZorgSubTrajectEindDatum"].ToString() != "")
            {
                Query = Query + "  and BehandelingDatum <= " +
                    ZendatixUtil.ZendatixMySql.MaakMySqlDatum(drZorgSubTraject[0]["ZorgSubTrajectEindDatum"].ToString());
            }
            Query = Query + " and NegeerZorgactiviteit = false and PatientNummer = " + drZorgSubTraject[0]["PatientNummer"].ToString() + ";";
            DataTable dtSubTraject = DataTabellen.dtAlgemeen(Query, MySQLServer);
            // With no treatment in the period there is nothing to group, so no request is made.
            if (dtSubTraject.Rows.Count == 0)
            {
                pubListMessages.Add(RegelOmschrijving + "Geen zorgactiviteiten gedurende de looptijd van dit zorgsubtraject");
                return false;
            }

            // Creates the stored request from the row, treatments, age, sex and specialism; a
            // result of 0 means no request was stored.
            int RequestNumber = await GrouperBeterSys.CreateGrouperRequest(Vestiging, ConnectString, AcceptatieOmgeving, drZorgSubTraject[0],
                dtSubTraject, Leeftijd, Geslacht,
                Convert.ToInt32(drZorgSubTraject[0]["SpecialismeCode"]), dtVestiging, true);
            if (RequestNumber == 0)
            {
                pubListMessages.Add(RegelOmschrijving + " Procedure afgebroken, grouper requestnummer is 0");
                return false;
            }

            // The request number and branch go into the query string of the grouper URL, whose
            // base comes from the first row of dtVestiging.
            string url = dtVestiging.Rows[0]["GrouperURL"].ToString() +
                "index.php?id=" + RequestNumber.ToString() + "&vestiging=" + Program.Vestiging.ToString();

            // The body of this synchronous GET is not used; after it returns, the answer is read
            // back from storage by request number.
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadString(url);
            }

            return await VerwerkGrouperResponse(RequestNumber);
        }

        /// <summary>
        /// Loads the grouper answer for the request and, on success, writes the declaration code,
        /// product code, hashes, versions and contract amounts to the subtrajectory and relinks its
        /// treatments. Returns false with a message on each failure; before that point only the
        /// error column is written.
        /// </summary>
        public static async Task<bool> VerwerkGrouperResponse(int RequestNumber)
        {
            GrouperAntwoord AntwoordGrouper = new GrouperAntwoord();
            AntwoordGrouper.pubInteractieveFoutmeldingen = false;

            AntwoordGrouper.Vestiging = Program.Vestiging;
            AntwoordGrouper.LeesRequest(RequestNumber);
            // A subtrajectory number of 0 means the answer could not be tied to a subtrajectory.
            if (AntwoordGrouper.m_ZorgSubTrajectNummer == 0)
            {
                pubListMessages.Add("Geen zorgsubtrajectnummer, waarschuw Zendatix Consultancy");
                return false;
            }
            // The second filter on the same number keeps only matching rows; an empty array means
            // the subtrajectory is not in the table.
            DataRow[] drSubTraject = DataTabellen.dtAlgemeen("Select * from BS" + Program.VestigingString +
                "ZorgSubTrajecten where ZorgSubTrajectNummer = " + AntwoordGrouper.m_ZorgSubTrajectNummer.ToString()).Select("ZorgSubTrajectNummer = " + AntwoordGrouper.m_ZorgSubTrajectNummer.ToString());
            if (drSubTraject.GetUpperBound(0) == -1)
            {
                pubListMessages.Add("Requestnummer " + RequestNumber.ToString() + ", zorgsubtraject " + AntwoordGrouper.m_ZorgSubTrajectNummer.ToString() + " niet gevonden");
                return false;
            }
            string RegelOmschrijving = "Patient: " + drSubTraject[0]["PatientNummer"].ToString() + "\r\n";
            // Each error overwrites ZorgSubTrajectError, so the column ends up holding the last
            // error while every error is logged; any error makes the whole answer fail.
            if (AntwoordGrouper.Errors.Count > 0)
            {
                for (int i = 0; i < AntwoordGrouper.Errors.Count; i++)
                {
                    string FoutCode = AntwoordGrouper.Errors[i].ToString();
                    await Formulieren.RunSQLAsync("Update BS" + Program.VestigingString + "ZorgSubTrajecten set ZorgSubTrajectError = '" +
                        SqlTekst(FoutCode) + "' where ZorgSubTrajectNummer = " + AntwoordGrouper.m_ZorgSubTrajectNummer.ToString(), true);
                    pubListMessages.Add("ZorgSubTrajectNummer: " + AntwoordGrouper.m_ZorgSubTrajectNummer.ToString() +
                        ", requestnummer " + RequestNumber.ToString() + ", " + FoutCode);
                }
                return false;
            }

            if (AntwoordGrouper.ZorgProductCodeDeclaratie == null)
            {
                pubListMessages.Add("Requestnummer " + RequestNumber.ToString() + ", AntwoordGrouper.ZorgProductCodeDeclaratie == null");
                return false;
            }
            string zorgProductCodeDeclaratie = AntwoordGrouper.ZorgProductCodeDeclaratie;
            string zorgProductCode = AntwoordGrouper.m_ZorgProductCode;

            if (AntwoordGrouper.m_Hash != null)
            {
                string HashZAZV = "";
                string HashZPZV = "";
                string VersieZPZV = "";
                string HashDIS = "";
                string VersieDIS = "";
                string GrouperNumber = "";
                if (AntwoordGrouper.m_Hash.HashZAZV != null)
                {
                    HashZAZV = AntwoordGrouper.m_Hash.HashZAZV.ToString();
                }
                if (AntwoordGrouper.m_HashZPZV != null)
                {
                    HashZPZV = AntwoordGrouper.m_HashZPZV.ToString();
                    VersieZPZV = AntwoordGrouper.m_HashZPZVVersie.ToString();
                    HashDIS = AntwoordGrouper.m_HashDIS.ToString();
                    VersieDIS = AntwoordGrouper.m_HashDISVersie.ToString();
                    GrouperNumber = AntwoordGrouper.m_GrouperNumber.ToString();
                }
            }
            string StartDatum = ZendatixMySql.MaakMySqlDatum(drSubTraject[0]["ZorgSubTrajectStartDatum"].ToString());
            // Finds the insurer contract valid on the subtrajectory start date; if none is found,
            // all amounts stay 0 and InvoiceToPatient stays false.
            DataTable dtZKVContractRow = DataTabellen.dtAlgemeen("Select * from BS" + Program.VestigingString +
                "ZKVContract where ZKVNummer = " + drSubTraject[0]["ZorgSubTrajectZKV"]?.ToString() +
                " and DatumVanaf <= " + StartDatum + " and DatumEinde >= " + StartDatum + " ;");
            // Amounts default to 0 and are written as is when no price agreement is found.
            int Honorarium = 0;
            int Kosten = 0;
            int Integraal = 0;
            int ToeTePassen = 0;
            // Without a declaration code there is no price to look up and no code to store, so
            // processing stops here.
            if (AntwoordGrouper.Declaratie.Code == null)
            {
                pubListMessages.Add("Requestnummer " + RequestNumber.ToString() + ", AntwoordGrouper.Declaratie.Code == null, geen goed antwoord terug van grouper");
                return false;
            }
            bool InvoiceToPatient = false;
            if (dtZKVContractRow.Rows.Count > 0)
            {
                try
                {
                    // A value that cannot be converted leaves InvoiceToPatient false.
                    InvoiceToPatient = Convert.ToBoolean(dtZKVContractRow.Rows[0]["InvoiceToPatient"]);
                }
                catch { }
                // First choice: the price agreement of the contract's own group for the returned
                // declaration code.
                DataTable dtVerzekeraarPrijsAfspraak = DataTabellen.dtAlgemeen("Select * from BS" + Program.VestigingString +
                    "ZKVContractGroepPrijsAfspraak where  ZKVContractGroepNummer = " +
                           dtZKVContractRow.Rows[0]["ZKVContractGroepNummer"]?.ToString() + " and DeclaratieCode = '" + SqlTekst(AntwoordGrouper.Declaratie.Code) + "';");
                if (dtVerzekeraarPrijsAfspraak.Rows.Count > 0)
                {
                    Honorarium = Convert.ToInt32(dtVerzekeraarPrijsAfspraak.Rows[0]["BedragHonorarium"]);
                    Kosten = Convert.ToInt32(dtVerzekeraarPrijsAfspraak.Rows[0]["BedragKosten"]);
                    Integraal = Convert.ToInt32(dtVerzekeraarPrijsAfspraak.Rows[0]["BedragIntegraal"]);
                    ToeTePassen = Convert.ToInt32(dtVerzekeraarPrijsAfspraak.Rows[0]["BedragIncasso"]);
                }
                else
                {
                    string ContractGroepen = 
                        "Select * from BS" + Program.VestigingString + "ZKVContractGroepen;";
                    // Contract groups are loaded once, while the cached table has no columns, and
                    // reused afterwards.
                    if (dtContractGroepen.Columns.Count == 0)
                    {
                        dtContractGroepen = DataTabellen.dtAlgemeen(ContractGroepen);
                    }
                    DataRow[] drContractGroepRows = dtContractGroepen.Select("ZKVContractGroepNummer = " +
                        dtZKVContractRow.Rows[0]["ZKVContractGroepNummer"].ToString());

                    // Falls back to the passing-patient tariff when the contract group is not in
                    // the cache or is set to use that tariff; otherwise the amounts stay 0.
                    if (drContractGroepRows.GetUpperBound(0) == -1 || drContractGroepRows[0]["GebruikPassantentarief"].ToString() == "1")
                    {
                        // passantentarief
                        DataRow[] drContractGroepRowsPassantentarief = dtContractGroepen.Select("Passantentarief = true and " +
                            "DatumVan <= " + StartDatum + "  and DatumTot >= " + StartDatum);
                        if (drContractGroepRowsPassantentarief.GetUpperBound(0) == -1)
                        {
                            // With no such group all amounts stay 0, and the update below still
                            // runs.
                            MessageBoxGrouper("Er is geen contractgroep voor passantentarieven op datum: " + StartDatum);
                        }
                        else
                        {
                            // Only honorarium, costs and the amount to pay are taken here;
                            // Integraal stays 0.
                            DataTable dtVerzekeraarPrijsAfspraakPassanten = DataTabellen.dtAlgemeen("Select * from BS" +
                                Program.VestigingString + "ZKVContractGroepPrijsAfspraak where " +
                                " ZKVContractGroepNummer = " + drContractGroepRowsPassantentarief[0]["ZKVContractGroepNummer"]?.ToString() +
                                " and DeclaratieCode = '" + SqlTekst(AntwoordGrouper.Declaratie.Code) + "';");
                            if (dtVerzekeraarPrijsAfspraakPassanten.Rows.Count > 0)
                            {
                                Honorarium = Convert.ToInt32(dtVerzekeraarPrijsAfspraakPassanten.Rows[0]["BedragHonorarium"]);
                                Kosten = Convert.ToInt32(dtVerzekeraarPrijsAfspraakPassanten.Rows[0]["BedragKosten"]);
                                ToeTePassen = Convert.ToInt32(dtVerzekeraarPrijsAfspraakPassanten.Rows[0]["BedragIncasso"]);
                            }
                        }
                    }
                }
            }
            string ZorgSubTrajectNummer = drSubTraject[0]["ZorgSubTrajectNummer"].ToString();
            // Writes the grouper result, the amounts and a fresh LaatsteWijziging to the
            // subtrajectory, and resets ZorgSubTrajectHerrekenHashCode to false. String values go
            // through SqlTekst; numbers and booleans are written as their ToString text.
            await Formulieren.RunSQLAsync("Update BS" + Program.VestigingString +
                "ZorgSubTrajecten set " +
                " ZorgSubTrajectGrouperDeclaratieCode = '" + SqlTekst(AntwoordGrouper.Declaratie.Code) + "', " +
                "LaatsteWijziging = " + ZendatixUtil.ZendatixMySql.MaakMySqlDatumTijd(System.DateTime.Now, true) +
                ", ZorgSubTrajectZorgproductCode = '" + SqlTekst(AntwoordGrouper.m_ZorgProductCode) + "'" +
                ", ZorgSubTrajectHashZPZV = '" + SqlTekst(AntwoordGrouper.m_HashZPZV) + "', ZorgSubTrajectHerrekenHashCode = false " +
                ", ZorgSubTrajectHashDIS = '" + SqlTekst(AntwoordGrouper.m_HashDIS) + "', ZorgSubTrajectKosten = " +
                Kosten.ToString() + ", ZorgSubTrajectHonorarium = " + Honorarium.ToString() + ", ZorgSubTrajectIntegraal = " +
                Integraal.ToString() + ", ZorgSubTrajectTeBetalen = " + ToeTePassen.ToString() +
                ", InvoiceToPatient = " + InvoiceToPatient.ToString() +
                ", ZorgSubTrajectDeclaratieDataSet = '" + SqlTekst(AntwoordGrouper.m_DeclaratieSetNummer) + "', " +
                "ZorgSubTrajectDiagnoseCode = '" + SqlTekst(drSubTraject[0]["ZorgSubTrajectDiagnoseCode"].ToString()) + "', " +
                "SoftwareName = '" + SqlTekst(AntwoordGrouper.m_SoftwareName) + "' , GrouperCertificaat = '" + SqlTekst(AntwoordGrouper.m_CertificaatTekst) + "' , " +
                "GrouperNummer = '" + SqlTekst(AntwoordGrouper.m_GrouperNumber.ToString()) + "', GrouperTabelsetVersie = '" +
                SqlTekst(AntwoordGrouper.m_LastCalibrationTime) + "', ZorgSubTrajectZPZVVersie = '" + SqlTekst(AntwoordGrouper.m_HashZPZVVersie) + "', " +
                "ZorgSubTrajectHashDISVersie ='" + SqlTekst(AntwoordGrouper.m_HashDISVersie) + "', ZorgSubTrajectAanspraakZVW = " +
                AntwoordGrouper.m_AanspraakZVW.ToString() +
                " where ZorgSubTrajectNummer = " + ZorgSubTrajectNummer, true);
            // Clears every treatment link to this subtrajectory before relinking, so treatments
            // left out of the new answer lose their link.
            await Formulieren.RunSQLAsync("Update BS" + Program.VestigingString + "Behandelingen set GrouperSubTraject = null where GrouperSubTraject = " + ZorgSubTrajectNummer, true
            );
            // Each entry of m_ZorgActiviteitCodes is taken as a treatment number; Convert.ToInt32
            // throws for an entry that is not numeric.
            for (int i = 0; i < AntwoordGrouper.m_ZorgActiviteitCodes.Count; i++)
            {
                await Formulieren.RunSQLAsync("Update BS" + Program.VestigingString + "Behandelingen  set GrouperSubTraject = " + ZorgSubTrajectNummer +
                    " where BehandelingNummer = " + Convert.ToInt32(AntwoordGrouper.m_ZorgActiviteitCodes[i]).ToString(), true);
            }

            return true;

        }

        /// <summary>
        /// Setting this to false keeps messages out of dialogs; they are still added to
        /// pubListMessages.
        /// </summary>
        public static bool pubShowInteractiveMessages = true;
        /// <summary>
        /// Shared across all calls and not cleared in this class, so messages build up until a
        /// caller empties the list.
        /// </summary>
        public static List<string> pubListMessages = new List<string>();
        private static DataTable dtContractGroepen = new DataTable();
    }
}

/*
 * Tests the grouper flow from start to end against the test database. A trajectory is turned into
 * sub-trajectories, and then an XML request is built, stored and sent, and the answer is stored.
 * The tests then check the codes, hashes and prices that end up on the sub-trajectory and on its
 * treatments, including a second processing of a stored response. Other tests cover the insurer
 * lookup and the 2015 test delivery over conversion rows. Rows are made through the TestBasis
 * helpers and read back from the database. XML is searched by local name, so namespaces never
 * matter to the assertions.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorvoFen;
using Xunit;

namespace TorvoFen.Tests
{
    public class GrouperTests : TestBasis
    {
        /// <summary>
        /// Start date of the trajectories in these tests; the first sub-trajectory is expected to
        /// end its prognosis 89 days later.
        /// </summary>
        static readonly DateTime Start = new DateTime(2015, 3, 1);

        /// <summary>
        /// The grouper stand-in's declaration code for specialism 0310, diagnosis 25, care type 11.
        /// </summary>
        const string Declaratie = "D031002511";

        /// <summary>
        /// Builds a trajectory with treatments of activity class 1 on day 1 and day 20 after Begin,
        /// lets the form create its sub-trajectories, and returns the number of the first one in
        /// start order. The request test below expects both treatments inside this first
        /// sub-trajectory.
        /// </summary>
        static int EersteZorgSubTraject(int Pat, string Specialisme, string Diagnose, DateTime Begin)
        {
            return Convert.ToInt32(ZorgSubTrajecten(Traject(Pat, Begin, Specialisme, Diagnose, (1, ZorgActiviteit(1)), (20, ZorgActiviteit(1))), Pat)[0]["ZorgSubTrajectNummer"]);
        }

        static DataRow ZST(int Nummer)
        {
            return Rijen("BS02ZorgSubTrajecten", "ZorgSubTrajectNummer", Nummer)[0];
        }

        /// <summary>
        /// Passes an empty path, so no file is written. The request is then read back from the
        /// stored row rather than taken from memory. A returned number of 0 or less fails the test
        /// and shows the recorded messages.
        /// </summary>
        static XDocument Request(int ZorgSubTraject, bool Test)
        {
            int RequestNumber = Form1.GrouperRequestMaken(ZorgSubTraject, Test, "").Result;
            Assert.True(RequestNumber > 0, Meldingen());
            return XDocument.Parse(Rijen("BS02GrouperRequests", "RequestNumber", RequestNumber)[0]["Request"].ToString());
        }

        /// <summary>
        /// Takes the first element at any depth whose local name matches, whatever its namespace,
        /// and returns that element's attribute. Returns null when there is no such element or no
        /// such attribute.
        /// </summary>
        static string Attribuut(XDocument Document, string Element, string Naam)
        {
            return Document.Descendants().Where(e => e.Name.LocalName == Element).Select(e => (string)e.Attribute(Naam)).FirstOrDefault();
        }

        [Fact]
        public void ZKVBepalen_GeeftDeVerzekeraar_EnMeldtEenPatientZonderVerzekering()
        {
            // This patient has no insurer, so its sub-trajectory must keep ZKV 0 and must cause a
            // message.
            int Onverzekerd = EersteZorgSubTraject(Patient(), "0310", "25", Start);
            (int ZKV, int Groep) = Verzekeraar(InvoiceToPatient: true);
            int Pat = Patient(ZKV);
            int Verzekerd = EersteZorgSubTraject(Pat, "0310", "25", Start);
            // Clears the insurer and the invoice flag first, so the assertions below pass only if
            // the calculation fills them in again from the patient's policy and the contract.
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectZKV", 0, "ZorgSubTrajectNummer", Verzekerd);
            Zet("BS02ZorgSubTrajecten", "InvoiceToPatient", false, "ZorgSubTrajectNummer", Verzekerd);
            GrouperBeterSys.pubListMessages.Clear();

            // Called with -1, -1 and false; the assertions below expect this call to reach both
            // sub-trajectories made above.
            Assert.True(GrouperBeterSys.BerekenZKVbijSubTraject(-1, -1, false).Result);

            DataRow Rij = ZST(Verzekerd);
            Assert.Equal(ZKV, Rij["ZorgSubTrajectZKV"]);
            // 3311 is the UZOVI number that the Verzekeraar helper stores. The policy number is
            // "P" plus the patient number, as the Patient helper stores it.
            Assert.Equal("3311", Rij["ZorgSubTrajectUzovi"]);
            Assert.Equal("P" + Pat, Rij["ZorgSubTrajectZKVPolisNummer"]);
            // InvoiceToPatient comes back as true from the contract, even though it was cleared on
            // the sub-trajectory.
            Assert.Equal(true, Rij["InvoiceToPatient"]);
            Assert.Equal(0, ZST(Onverzekerd)["ZorgSubTrajectZKV"]);
            Assert.Contains("Bij patient " + ZST(Onverzekerd)["PatientNummer"] + " is iets verkeerd gegaan", Meldingen());
        }

        [Fact]
        public void GrouperRequestMaken_SlaatHetRequestOpEnSchrijftHetBestand()
        {
            int ZSTNummer = EersteZorgSubTraject(Patient(), "0310", "25", Start);
            // The file name contains the sub-trajectory number, so each run of this test uses its
            // own temporary file.
            string Bestand = Path.Combine(Path.GetTempPath(), "TorvoFenRequest" + ZSTNummer + ".xml");

            int RequestNumber = Form1.GrouperRequestMaken(ZSTNummer, true, Bestand).Result;

            DataRow Rij = Rijen("BS02GrouperRequests", "RequestNumber", RequestNumber)[0];
            Assert.Equal(ZSTNummer, Rij["ZorgSubTrajectNummer"]);
            XDocument Opgeslagen = XDocument.Parse(Rij["Request"].ToString());
            // The first child of the subtraject element carries the sub-trajectory number in its
            // extension attribute.
            Assert.Equal(ZSTNummer.ToString(), Opgeslagen.Descendants().First(e => e.Name.LocalName == "subtraject").Elements().First().Attribute("extension").Value);
            // Two zorgactiviteit elements: one for each treatment, on day 1 and on day 20.
            Assert.Equal(2, Opgeslagen.Descendants().Count(e => e.Name.LocalName == "zorgactiviteit"));
            // The written file names the request by its number in the extension of the id element,
            // which ties the file to the stored row.
            Assert.Equal(RequestNumber.ToString(), Attribuut(XDocument.Load(Bestand), "id", "extension"));
            File.Delete(Bestand);

            // A second request, for a new sub-trajectory and without a file, must still succeed
            // after the first one.
            int Later = EersteZorgSubTraject(Patient(), "0310", "25", Start);
            Assert.True(Form1.GrouperRequestMaken(Later, true, "").Result > 0, Meldingen());
        }

        [Fact]
        public void Request_DiagnoseBreedte_Aanspraak_Privacy()
        {
            // The same diagnosis 5 is used under two specialisms. The third sub-trajectory starts
            // on 1 May 2014.
            int Dermatologie = EersteZorgSubTraject(Patient(), "0310", "5", Start);
            int Plastisch = EersteZorgSubTraject(Patient(), "0304", "5", Start);
            int Voor2014Juni = EersteZorgSubTraject(Patient(), "0310", "5", new DateTime(2014, 5, 1));

            XDocument Test = Request(Dermatologie, true);
            // Diagnosis 5 is sent as "05" under specialism 0310 but as "005" under 0304, so the
            // padding depends on the specialism.
            Assert.Equal("05", Diagnose(Test));
            Assert.Equal("005", Diagnose(Request(Plastisch, true)));

            // The test request claims entitlement while there is no end date. Once the end date is
            // set to day 89 after start, a non-test request must send false.
            Assert.Equal("true", Aanspraak(Test));
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectEindDatum", Start.AddDays(89), "ZorgSubTrajectNummer", Dermatologie);
            Assert.Equal("false", Aanspraak(Request(Dermatologie, false)));

            // The privacy activity appears for the 2015 start but not for the 2014 start.
            Assert.Contains("ZORGACTIVITEITPRIVACY", Test.ToString());
            Assert.DoesNotContain("ZORGACTIVITEITPRIVACY", Request(Voor2014Juni, true).ToString());
        }

        static string Diagnose(XDocument Request)
        {
            // The code is taken from the last child of the typerendeDiagnose element. First throws
            // when the element is missing, which fails the test.
            return (string)Request.Descendants().First(e => e.Name.LocalName == "typerendeDiagnose").Elements().Last().Attribute("code");
        }

        static string Aanspraak(XDocument Request)
        {
            // Picks the parameter element that has a child with code AANSPRAAK, and reads the
            // value from that parameter's last child.
            XElement Parameter = Request.Descendants().First(e => e.Name.LocalName == "parameter" && e.Elements().Any(c => (string)c.Attribute("code") == "AANSPRAAK"));
            return (string)Parameter.Elements().Last().Attribute("value");
        }

        [Fact]
        public void Request_ZonderGrouperNaamOfAGB_WordtNietGemaakt()
        {
            int ZSTNummer = EersteZorgSubTraject(Patient(), "0310", "25", Start);
            // Blanks each column in turn. The settings are reloaded at the start of each pass, so
            // only one of the two columns is empty at a time.
            foreach (string Kolom in new[] { "GrouperNaam", "GrouperAGB" })
            {
                Form1.KoppelInstellingen("test", 2, 1, ConnectString);
                Program.dtVestiging.Rows[0][Kolom] = "";

                // Without a grouper name or AGB number, no request is made and the method returns
                // 0.
                Assert.Equal(0, Form1.GrouperRequestMaken(ZSTNummer, true, "").Result);
                Assert.Contains("de naam en agbnummer", Meldingen());
                // Clearing the messages makes the second pass find its own message rather than the
                // one left by the first pass.
                GrouperBeterSys.pubListMessages.Clear();
            }
        }

        [Fact]
        public void AanbiedenGrouper_SlaatCodesHashesEnPrijsOp_EnVerwerkGrouperantwoordDoetHetOpnieuw()
        {
            (int ZKV, int Groep) = Verzekeraar();
            Prijs(Groep, Declaratie, 10000, 5000);
            int Pat = Patient(ZKV);
            int ZSTNummer = EersteZorgSubTraject(Pat, "0310", "25", Start);

            // Builds the request, calls the grouper and stores its answer on the sub-trajectory
            // and on the treatments.
            Assert.True(Form1.AanbiedenGrouper(ZSTNummer, true).Result, Meldingen());

            DataRow Rij = ZST(ZSTNummer);
            Assert.Equal(Declaratie, Rij["ZorgSubTrajectGrouperDeclaratieCode"]);
            // The zorgproduct code is the declaration code without its leading D.
            Assert.Equal("031002511", Rij["ZorgSubTrajectZorgproductCode"]);
            // Both hashes are stored as 40-character strings, next to their version labels.
            Assert.Equal(40, Rij["ZorgSubTrajectHashZPZV"].ToString().Length);
            Assert.Equal("ZPZV.301", Rij["ZorgSubTrajectZPZVVersie"]);
            Assert.Equal(40, Rij["ZorgSubTrajectHashDIS"].ToString().Length);
            Assert.Equal("DIS.203", Rij["ZorgSubTrajectHashDISVersie"]);
            Assert.Equal(10000, Rij["ZorgSubTrajectHonorarium"]);
            Assert.Equal(5000, Rij["ZorgSubTrajectKosten"]);
            // The amount to pay is honorarium plus kosten: 10000 + 5000 = 15000.
            Assert.Equal(15000, Rij["ZorgSubTrajectTeBetalen"]);
            Assert.Equal("GrouperService stand-in 1.0", Rij["SoftwareName"]);
            // Every treatment of the patient points back to the sub-trajectory that was grouped.
            Assert.All(Rijen("BS02Behandelingen", "PatientNummer", Pat), b => Assert.Equal(ZSTNummer, b["GrouperSubTraject"]));

            // Takes the highest request number, which is the request made by the offer above.
            int RequestNumber = Rijen("BS02GrouperRequests", "ZorgSubTrajectNummer", ZSTNummer).Max(r => (int)r["RequestNumber"]);
            // Undoes three results of the offer, so that processing the response again has to
            // restore them.
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectGrouperDeclaratieCode", null, "ZorgSubTrajectNummer", ZSTNummer);
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectHonorarium", 0, "ZorgSubTrajectNummer", ZSTNummer);
            Zet("BS02Behandelingen", "GrouperSubTraject", null, "PatientNummer", Pat);

            // Processes the stored response of that request once more, which writes the code, the
            // price and the treatment links again.
            Assert.True(GrouperZorgSubTraject.VerwerkGrouperResponse(RequestNumber).Result);

            Assert.Equal(Declaratie, ZST(ZSTNummer)["ZorgSubTrajectGrouperDeclaratieCode"]);
            Assert.Equal(10000, ZST(ZSTNummer)["ZorgSubTrajectHonorarium"]);
            Assert.All(Rijen("BS02Behandelingen", "PatientNummer", Pat), b => Assert.Equal(ZSTNummer, b["GrouperSubTraject"]));
        }

        [Fact]
        public void AanbiedenGrouper_ZonderEinddatum_MaaktDeZorgSubTrajectenOokVanEenNieuwZorgtraject()
        {
            EersteZorgSubTraject(Patient(), "0310", "25", Start);
            int Pat = Patient();
            int ZT = Traject(Pat, Start, "0310", "25", (1, ZorgActiviteit(1)));
            int ZSTNummer = Nummer();
            // Inserts the sub-trajectory by hand with a prognosis end but no end date, instead of
            // letting ZorgSubTrajectenAanmaken create it.
            Voeg("BS02ZorgSubTrajecten", new { ZorgSubTrajectNummer = ZSTNummer, ZorgTrajectNummer = ZT, PatientNummer = Pat, SpecialismeCode = "0310",
                ZorgSubTrajectStartDatum = Start, ZorgSubTrajectEindDatumPrognose = Start.AddDays(89), ZorgSubTrajectAfsluitReden = 8, ZorgSubTrajectZorgType = 11, ZorgSubTrajectDiagnoseCode = "25" });

            Assert.True(Form1.AanbiedenGrouper(ZSTNummer, true).Result, Meldingen());

            Assert.DoesNotContain("Zorgtraject niet gevonden", Meldingen());
            // The missing end date is filled in from the prognosis, day 89.
            Assert.Equal(Start.AddDays(89), ZST(ZSTNummer)["ZorgSubTrajectEindDatum"]);
        }

        [Fact]
        public void GrouperFout_KomtInZorgSubTrajectError()
        {
            // Diagnosis "0" makes the grouper reject the request, so the offer returns false.
            int ZSTNummer = EersteZorgSubTraject(Patient(), "0310", "0", Start);

            Assert.False(Form1.AanbiedenGrouper(ZSTNummer, true).Result);

            // The grouper error is stored with a "DIAGNOSE: " prefix, and no declaration code is
            // written.
            Assert.StartsWith("DIAGNOSE: ", ZST(ZSTNummer)["ZorgSubTrajectError"].ToString());
            Assert.Equal("", ZST(ZSTNummer)["ZorgSubTrajectGrouperDeclaratieCode"].ToString());
        }

        [Fact]
        public void ZonderPrijsInDeContractgroep_GeldtHetPassantentarief()
        {
            (int ZKV, int Groep) = Verzekeraar();
            // The insurer's own group is set to use the passanten tariff, and it has no price of
            // its own.
            Zet("BS02ZKVContractGroepen", "GebruikPassantentarief", 1, "ZKVContractGroepNummer", Groep);
            int Passanten = Nummer();
            // A separate group, flagged as passanten tariff and valid for the whole of 2015, holds
            // the price that applies on the start date.
            Voeg("BS02ZKVContractGroepen", new { ZKVContractGroepNummer = Passanten, Passantentarief = true, DatumVan = new DateTime(2015, 1, 1), DatumTot = new DateTime(2015, 12, 31) });
            Prijs(Passanten, Declaratie, 777, 333);
            int ZSTNummer = EersteZorgSubTraject(Patient(ZKV), "0310", "25", Start);

            Assert.True(Form1.AanbiedenGrouper(ZSTNummer, true).Result, Meldingen());

            // The price therefore comes from the passanten group: 777 and 333.
            Assert.Equal(777, ZST(ZSTNummer)["ZorgSubTrajectHonorarium"]);
            Assert.Equal(333, ZST(ZSTNummer)["ZorgSubTrajectKosten"]);
        }

        [Fact]
        public void Testaanlevering_SchrijftDeDeclaratieCodeInDeConversie()
        {
            int ZSTNummer = EersteZorgSubTraject(Patient(), "0310", "25", Start);
            // A fresh SubTraject number links the sub-trajectory to a conversion row.
            int SubTraject = Nummer();
            Zet("BS02ZorgSubTrajecten", "SubTraject", SubTraject, "ZorgSubTrajectNummer", ZSTNummer);
            Voeg("BS02ConversieZorgactiviteiten", new { SubTraject });
            int Pat = Patient();
            int Leeg = Nummer();
            // A second conversion row belongs to a sub-trajectory whose trajectory has no
            // treatments.
            Voeg("BS02ZorgSubTrajecten", new { ZorgSubTrajectNummer = Leeg, ZorgTrajectNummer = Traject(Pat, Start, "0310", "25"), PatientNummer = Pat, SpecialismeCode = "0310",
                ZorgSubTrajectStartDatum = Start, ZorgSubTrajectEindDatumPrognose = Start.AddDays(89), ZorgSubTrajectDiagnoseCode = "25", SubTraject = Leeg });
            Voeg("BS02ConversieZorgactiviteiten", new { SubTraject = Leeg });

            // Runs the 2015 test delivery over all the conversion rows.
            GrouperBeterSys.BerekenGrouper2015();

            // The conversion row gets a different declaration code from the D031002511 that an
            // offer stores for the same specialism and diagnosis.
            Assert.Equal("D031002500", Rijen("BS02ConversieZorgactiviteiten", "SubTraject", SubTraject)[0]["GrouperDeclaratieCode"]);
            XDocument Request = XDocument.Parse(Rijen("BS02GrouperRequests", "ZorgSubTrajectNummer", ZSTNummer).Last()["Request"].ToString());
            // The value of the high date must not sort before the value of the low date in an
            // ordinal string comparison.
            Assert.True(string.CompareOrdinal(Attribuut(Request, "high", "value"), Attribuut(Request, "low", "value")) >= 0);
            // The sub-trajectory without treatments gets a grouper error on its conversion row
            // instead of a code.
            Assert.NotEqual("", Rijen("BS02ConversieZorgactiviteiten", "SubTraject", Leeg)[0]["GrouperError"].ToString());
            Assert.Contains("Testaanlevering doorlopen", Meldingen());
        }
    }
}

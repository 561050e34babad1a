/*
 * Tests the work-in-progress calculation at a peildatum. Each test builds a sub-trajectory with
 * one treatment and runs BerekenenOHW with a default contract group. It then checks the single OHW
 * row for that sub-trajectory: prices from the insurer's contract, prices from the default group,
 * or stored amounts when the sub-trajectory was invoiced before the peildatum. A second run must
 * update the existing row.
 */
using System;
using System.Data;
using TorvoFen;
using Xunit;

namespace TorvoFen.Tests
{
    /// <summary>
    /// Work in progress at a peildatum in 2013, so only the sub-trajectories of these tests count.
    /// </summary>
    public class OHWTests : TestBasis
    {
        static readonly DateTime Start = new DateTime(2013, 3, 1);
        static readonly DateTime PeilDatum = new DateTime(2013, 12, 31);
        const string Declaratie = "D031002511";

        static int ZorgSubTraject(int Pat)
        {
            // One treatment on day 1 gives a single sub-trajectory, and its number is returned.
            return Convert.ToInt32(ZorgSubTrajecten(Traject(Pat, Start, "0310", "25", (1, ZorgActiviteit(1))), Pat)[0]["ZorgSubTrajectNummer"]);
        }

        static DataRow OHW(int ZorgSubTraject)
        {
            DataRow[] Regels = Rijen("BS02ZorgSubTrajectenOHW", "ZorgSubTrajectNummer", ZorgSubTraject);
            // Requires exactly one OHW row per sub-trajectory, so a rerun that added a row instead
            // of updating would fail here.
            Assert.Single(Regels);
            return Regels[0];
        }

        /// <summary>
        /// Makes a new contract group with no dates, priced at 900 and 100, for use as the default
        /// group.
        /// </summary>
        static int StandaardGroep()
        {
            int Groep = Nummer();
            Voeg("BS02ZKVContractGroepen", new { ZKVContractGroepNummer = Groep });
            Prijs(Groep, Declaratie, 900, 100);
            return Groep;
        }

        [Fact]
        public void BerekenenOHW_SchrijftEenRegelMetPrijs_EnWerktDieBijBijEenTweedeRun()
        {
            (int ZKV, int Groep) = Verzekeraar();
            Prijs(Groep, Declaratie, 2000, 500);
            int ZST = ZorgSubTraject(Patient(ZKV));

            Form1.BerekenenOHW(PeilDatum, StandaardGroep()).Wait();

            DataRow Regel = OHW(ZST);
            Assert.Equal(Declaratie, Regel["OHWDeclaratieCodeGrouper"]);
            Assert.Equal("031002511", Regel["OHWZorgproductGrouper"]);
            Assert.Equal(2000, Regel["OHWHonorarium"]);
            Assert.Equal(500, Regel["OHWKosten"]);
            // The contract group recorded is the insurer's own group, not the default group passed
            // in.
            Assert.Equal(Groep, Regel["OHWZKVContractGroep"]);
            Assert.Equal(PeilDatum, Regel["OHWPeilDatum"]);

            // Raising the agreed honorarium to 2500 and running again must update the same row;
            // the OHW number stays the same.
            Zet("BS02ZKVContractGroepPrijsAfspraak", "BedragHonorarium", 2500, "ZKVContractGroepNummer", Groep);
            Form1.BerekenenOHW(PeilDatum, StandaardGroep()).Wait();

            Assert.Equal(2500, OHW(ZST)["OHWHonorarium"]);
            Assert.Equal(Regel["ZorgSubTrajectOHWNummer"], OHW(ZST)["ZorgSubTrajectOHWNummer"]);
        }

        [Fact]
        public void ZonderContractVanDeVerzekeraar_GeldtDeStandaardContractgroep()
        {
            int ZKV = Nummer();
            // This insurer has no contract row at all.
            Voeg("BSccZiektekostenVerzekeraars", new { ZKVNummer = ZKV, ZKVUzovi = "9999", ZKVRoepnaam = "Zonder contract" });
            int ZST = ZorgSubTraject(Patient(ZKV));

            Form1.BerekenenOHW(PeilDatum, StandaardGroep()).Wait();

            DataRow Regel = OHW(ZST);
            // The default group's 900 and 100 apply, the default-price flag is set, and the
            // insurer's name comes from its ZKVRoepnaam.
            Assert.Equal(900, Regel["OHWHonorarium"]);
            Assert.Equal(100, Regel["OHWKosten"]);
            Assert.Equal(true, Regel["ZorgSubTrajectOHWDefaultPrijs"]);
            Assert.Equal("Zonder contract", Regel["OHWZorgSubTrajectZKVNaam"]);
            Assert.Contains("Van deze ZKV is echter geen contract ingevoerd", Meldingen());
        }

        [Fact]
        public void ZonderKostenInDeContractgroep_EnZonderStandaardprijs_BlijftDePrijsVanDeContractgroep()
        {
            (int ZKV, int Groep) = Verzekeraar();
            // The contract gives kosten 0, and the default group passed in has no prices.
            Prijs(Groep, Declaratie, 2000, 0);
            int ZST = ZorgSubTraject(Patient(ZKV));
            int ZonderPrijzen = Nummer();
            Voeg("BS02ZKVContractGroepen", new { ZKVContractGroepNummer = ZonderPrijzen });

            Form1.BerekenenOHW(PeilDatum, ZonderPrijzen).Wait();

            DataRow Regel = OHW(ZST);
            // The contract prices of 2000 and 0 stay in place, and the default-price flag stays
            // false.
            Assert.Equal(2000, Regel["OHWHonorarium"]);
            Assert.Equal(0, Regel["OHWKosten"]);
            Assert.Equal(false, Regel["ZorgSubTrajectOHWDefaultPrijs"]);
        }

        [Fact]
        public void GefactureerdVoorDePeildatum_HoudtDeOpgeslagenBedragen()
        {
            int ZST = ZorgSubTraject(Patient());
            // The invoice date, 1 July 2013, lies before the peildatum, and amounts and a code are
            // already stored.
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectFactuurDatum", new DateTime(2013, 7, 1), "ZorgSubTrajectNummer", ZST);
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectHonorarium", 123, "ZorgSubTrajectNummer", ZST);
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectKosten", -5, "ZorgSubTrajectNummer", ZST);
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectGrouperDeclaratieCode", "OUD", "ZorgSubTrajectNummer", ZST);

            Form1.BerekenenOHW(PeilDatum, StandaardGroep()).Wait();

            DataRow Regel = OHW(ZST);
            // Honorarium 123 and code OUD are copied over. The test expects the stored kosten of
            // -5 to appear as -1.
            Assert.Equal(123, Regel["OHWHonorarium"]);
            Assert.Equal(-1, Regel["OHWKosten"]);
            Assert.Equal("OUD", Regel["OHWDeclaratieCodeGrouper"]);
            Assert.Equal(new DateTime(2013, 7, 1), Regel["OHWFactuurDatum"]);
            // No grouper request is made for a sub-trajectory that was already invoiced.
            Assert.Empty(Rijen("BS02GrouperRequests", "ZorgSubTrajectNummer", ZST));
        }
    }
}

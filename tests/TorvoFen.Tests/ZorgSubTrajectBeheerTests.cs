/*
 * Tests the management functions for sub-trajectories. These cover a run over all trajectories
 * that stores its errors and writes them to a CSV file, the no-activity flag with its log, and the
 * start-date check that moves a follow-up sub-trajectory back to the day after the previous one
 * ends unless it is already invoiced.
 */
using System;
using System.Data;
using System.IO;
using TorvoFen;
using Xunit;
using ZendatixUtil;

namespace TorvoFen.Tests
{
    public class ZorgSubTrajectBeheerTests : TestBasis
    {
        static readonly DateTime Start = new DateTime(2015, 3, 1);

        [Fact]
        public void AlleZorgSubTrajecten_BewaartDeFoutmeldingenEnBiedtZeAlsCSV()
        {
            int Pat = Patient();
            int ZT = Traject(Pat, Start, "0310", "25", (1, "999998"));
            // Message boxes answer Yes during this run.
            ZendatixMessageBoxNew.pubAntwoord = System.Windows.Forms.DialogResult.Yes;

            // Called with trajectory 0 and patient 0; the run still reaches the trajectory made
            // above, as the assertions show.
            Assert.True(Form1.ZorgSubTrajectenAanmaken(0, 0).Result);

            DataRow[] Fouten = Rijen("BS02ZorgSubTrajectenFoutmeldingen", "ZorgTrajectNummer", ZT);
            Assert.Contains(Fouten, f => f["Foutmelding"].ToString().Contains("ZorgActiviteit 999998"));
            // The CSV file's path contains the run number stored with the error rows.
            string Bestand = @"c:\myfiles\betersys\02\CreateZST\Run" + Fouten[0]["RunNummer"] + ".CSV";
            Assert.Contains("ZorgActiviteit 999998", File.ReadAllText(Bestand));
            // The unknown activity code does not stop the sub-trajectories from being made.
            Assert.NotEmpty(Rijen("BS02ZorgSubTrajecten", "ZorgTrajectNummer", ZT));
        }

        [Fact]
        public void GeenZA_ZetDeStatusEnLogtHem()
        {
            int Pat = Patient();
            int ZST = Convert.ToInt32(ZorgSubTrajecten(Traject(Pat, Start, "0310", "25", (1, ZorgActiviteit(1))), Pat)[0]["ZorgSubTrajectNummer"]);

            Assert.True(clZorgSubTrajecten.ZSTGeenZA(ZST, true).Result);

            Assert.Equal(true, Rijen("BS02ZorgSubTrajecten", "ZorgSubTrajectNummer", ZST)[0]["ZSTGeenZA"]);
            DataRow[] Log = Rijen("BS02LogZSTGeenZA", "LogZSTGeenZAZST", ZST);
            // The last log row, in key order, holds the new status and the user "test" that the
            // settings were linked with.
            Assert.Equal(true, Log[Log.Length - 1]["LogZSTGeenZANieuweStatus"]);
            Assert.Equal("test", Log[Log.Length - 1]["LogZSTGeenZAGebruiker"]);
        }

        static DataRow[] TweeZorgSubTrajecten()
        {
            int Pat = Patient();
            // Treatments on day 1 and day 100 give two sub-trajectories. The second one's start is
            // then moved from day 90 to day 95, so the start-date check has something to correct.
            int ZT = Traject(Pat, Start, "0310", "25", (1, ZorgActiviteit(1)), (100, ZorgActiviteit(1)));
            DataRow[] ZST = ZorgSubTrajecten(ZT, Pat);
            Assert.Equal(2, ZST.Length);
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectStartDatum", Start.AddDays(95), "ZorgSubTrajectNummer", ZST[1]["ZorgSubTrajectNummer"]);
            return ZST;
        }

        [Fact]
        public void ControleerStartDatum_HerstelHetVervolgOpDeDagNaHetEinde()
        {
            DataRow[] ZST = TweeZorgSubTrajecten();

            GrouperBeterSys.ControleerSubTrajectStartDatum(Program.Vestiging, (int)ZST[0]["ZorgTrajectNummer"]).Wait();

            // The follow-up starts again on day 90, the day after the first sub-trajectory ends on
            // day 89.
            Assert.Equal(Start.AddDays(90), Rijen("BS02ZorgSubTrajecten", "ZorgSubTrajectNummer", ZST[1]["ZorgSubTrajectNummer"])[0]["ZorgSubTrajectStartDatum"]);
        }

        [Fact]
        public void ControleerStartDatum_GefactureerdVervolg_WordtGemeldEnNietGewijzigd()
        {
            DataRow[] ZST = TweeZorgSubTrajecten();
            // An invoice number marks the follow-up as invoiced, so the check only reports it and
            // leaves day 95 in place.
            Zet("BS02ZorgSubTrajecten", "ZorgSubTrajectFactuurNummer", 1, "ZorgSubTrajectNummer", ZST[1]["ZorgSubTrajectNummer"]);

            GrouperBeterSys.ControleerSubTrajectStartDatum(Program.Vestiging, (int)ZST[0]["ZorgTrajectNummer"]).Wait();

            Assert.Equal(Start.AddDays(95), Rijen("BS02ZorgSubTrajecten", "ZorgSubTrajectNummer", ZST[1]["ZorgSubTrajectNummer"])[0]["ZorgSubTrajectStartDatum"]);
            Assert.Contains("ZorgSubTraject " + ZST[1]["ZorgSubTrajectNummer"] + " heeft een onjuiste startdatum, maar is al gefactureerd", Meldingen());
        }
    }
}

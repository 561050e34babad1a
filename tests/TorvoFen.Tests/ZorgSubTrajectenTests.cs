/*
 * Tests how ZorgSubTrajectenAanmaken splits a trajectory, with the days counted from 1 March 2015.
 * These cover the initial sub-trajectory, the extension after an activity of class 5, the cut at
 * the 120-day limit, a follow-up of type 21, and the message for an activity code that is not
 * found.
 */
using System;
using System.Data;
using Xunit;

namespace TorvoFen.Tests
{
    public class ZorgSubTrajectenTests : TestBasis
    {
        static readonly DateTime Start = new DateTime(2015, 3, 1);

        [Fact]
        public void ZorgSubTrajectenAanmaken_MaaktHetInitieleZorgSubTraject()
        {
            int Pat = Patient();
            DataRow[] ZST = ZorgSubTrajecten(Traject(Pat, Start, "0310", "25", (1, ZorgActiviteit(1))), Pat);

            Assert.Single(ZST);
            Assert.Equal(Start, ZST[0]["ZorgSubTrajectStartDatum"]);
            // The initial sub-trajectory runs from the start to day 89, which is 90 days counting
            // both ends, with close reason 8 and care type 11.
            Assert.Equal(Start.AddDays(89), ZST[0]["ZorgSubTrajectEindDatumPrognose"]);
            Assert.Equal(8, ZST[0]["ZorgSubTrajectAfsluitReden"]);
            Assert.Equal(11, ZST[0]["ZorgSubTrajectZorgType"]);
            Assert.Equal("25", ZST[0]["ZorgSubTrajectDiagnoseCode"]);
            Assert.Equal(false, ZST[0]["ZSTGeenZA"]);
        }

        [Fact]
        public void ZPK5_VerlengtTot42DagenNaDeActiviteitMetReden06()
        {
            int Pat = Patient();
            DataRow[] ZST = ZorgSubTrajecten(Traject(Pat, Start, "0310", "25", (1, ZorgActiviteit(1)), (50, ZorgActiviteit(5))), Pat);

            Assert.Single(ZST);
            // A class 5 activity on day 50 extends the prognosis to 50 + 42 = day 92, with close
            // reason 6.
            Assert.Equal(Start.AddDays(92), ZST[0]["ZorgSubTrajectEindDatumPrognose"]);
            Assert.Equal(6, ZST[0]["ZorgSubTrajectAfsluitReden"]);
        }

        [Fact]
        public void ZPK5_VoorbijDe120Dagen_WordtAfgekaptMetReden12EnEenVervolg()
        {
            int Pat = Patient();
            DataRow[] ZST = ZorgSubTrajecten(Traject(Pat, Start, "0310", "25", (1, ZorgActiviteit(1)), (80, ZorgActiviteit(5))), Pat);

            Assert.Equal(2, ZST.Length);
            // Day 80 + 42 = day 122 passes the limit, so the sub-trajectory is cut at day 119 with
            // reason 12, and a follow-up starts on day 120.
            Assert.Equal(Start.AddDays(119), ZST[0]["ZorgSubTrajectEindDatumPrognose"]);
            Assert.Equal(12, ZST[0]["ZorgSubTrajectAfsluitReden"]);
            Assert.Equal(Start.AddDays(120), ZST[1]["ZorgSubTrajectStartDatum"]);
        }

        [Fact]
        public void ActiviteitNaHetInitieleZorgSubTraject_GeeftEenVervolgVanType21()
        {
            int Pat = Patient();
            DataRow[] ZST = ZorgSubTrajecten(Traject(Pat, Start, "0310", "25", (1, ZorgActiviteit(1)), (100, ZorgActiviteit(1))), Pat);

            Assert.Equal(2, ZST.Length);
            Assert.Equal(Start.AddDays(89), ZST[0]["ZorgSubTrajectEindDatumPrognose"]);
            // A treatment on day 100 lies after day 89, so a follow-up of type 21 starts on day 90
            // and runs to day 89 + 120 = 209, with reason 12.
            Assert.Equal(Start.AddDays(90), ZST[1]["ZorgSubTrajectStartDatum"]);
            Assert.Equal(21, ZST[1]["ZorgSubTrajectZorgType"]);
            Assert.Equal(Start.AddDays(89 + 120), ZST[1]["ZorgSubTrajectEindDatumPrognose"]);
            Assert.Equal(12, ZST[1]["ZorgSubTrajectAfsluitReden"]);
        }

        [Fact]
        public void OnbekendeActiviteitCode_WordtGemeld()
        {
            int Pat = Patient();
            int ZT = Traject(Pat, Start, "0310", "25", (1, "999999"));
            ZorgSubTrajecten(ZT, Pat);

            // The message names the code, the trajectory and the patient.
            Assert.Contains("ZorgActiviteit 999999 in zorgtraject " + ZT + " bij patientnummer " + Pat + " niet gevonden", Meldingen());
        }
    }
}

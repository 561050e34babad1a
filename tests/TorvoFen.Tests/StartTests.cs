/*
 * Shows the real form and checks the settings it links on load. It then types a letter into the
 * sub-trajectory field through the form's private fields and clicks the button, which must record
 * a message.
 */
using System.Reflection;
using System.Windows.Forms;
using TorvoFen;
using Xunit;

namespace TorvoFen.Tests
{
    public class StartTests : TestBasis
    {
        [Fact]
        public void Form1_KoppeltDeInstellingen_EnMeldtEenLetterInEenGetalveld()
        {
            // Clearing these two values means the assertions can only pass if loading the form
            // sets them.
            Program.Gebruiker = null;
            Program.dtVestiging = null;
            using (Form1 Scherm = new Form1())
            {
                Scherm.Show();

                Assert.Equal("torvofen-test", Program.Gebruiker);
                Assert.Equal(2, Program.Vestiging);
                // The branch string "02" must still read back as branch 2.
                Program.VestigingString = "02";
                Assert.Equal(2, Program.Vestiging);
                Assert.Equal("http://127.0.0.1:8090/", Program.dtVestiging.Rows[0]["GrouperURL"]);

                ((TextBox)typeof(Form1).GetField("txtZorgSubTraject", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Scherm)).Text = "a";
                ((Button)typeof(Form1).GetField("btnGeenZA", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Scherm)).PerformClick();

                // The message is recorded because the constructor made message boxes unattended.
                Assert.Contains("Zorgsubtraject moet een getal zijn", Meldingen());
            }
        }
    }
}

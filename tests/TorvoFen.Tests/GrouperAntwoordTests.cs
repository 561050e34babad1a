/*
 * Feeds hand-written XML fragments to GrouperHash.Lees and GrouperZorgProductDeclaratie.Lees and
 * checks the fields they fill. The hash test also checks the warning text through Meldingen from
 * TestBasis.
 */
using System.Xml;
using TorvoFen;
using Xunit;

namespace TorvoFen.Tests
{
    /// <summary>
    /// How a declaration in the grouper's answer is read.
    /// </summary>
    public class GrouperAntwoordTests : TestBasis
    {
        /// <summary>
        /// Hands back the root element, so Lees receives the hashTotal or declaratie node itself
        /// rather than the document.
        /// </summary>
        static XmlNode Xml(string Tekst)
        {
            XmlDocument Document = new XmlDocument();
            Document.LoadXml(Tekst);
            return Document.DocumentElement;
        }

        [Fact]
        public void GrouperHash_SorteertDeWaardenOpMethodeCode()
        {
            GrouperHash Hash = new GrouperHash();
            // Each value is followed by the methodCode that names it. The asserts expect the
            // version fields to keep the whole code, for example ZPZV.300.
            Hash.Lees(Xml("<hashTotal><value>a</value><methodCode code=\"ZAZV.201\"/><value>b</value><methodCode code=\"ZPZV.300\"/>" +
                "<value>c</value><methodCode code=\"DIS.202\"/></hashTotal>"));

            Assert.Equal("a", Hash.HashZAZV);
            Assert.Equal("b", Hash.HashZPZV);
            Assert.Equal("ZPZV.300", Hash.HashZPZVVersie);
            Assert.Equal("c", Hash.HashDIS);
            Assert.Equal("DIS.202", Hash.HashDISVersie);

            // This reads again into the same object, now with an unknown code. The asserts expect
            // HashDIS to be cleared to "" and a message naming XYZ.1.
            Hash.Lees(Xml("<hashTotal><value>d</value><methodCode code=\"XYZ.1\"/></hashTotal>"));

            Assert.Equal("", Hash.HashDIS);
            Assert.Contains("Onbekende Hash code: XYZ.1", Meldingen());
        }

        [Fact]
        public void Declaratie_Reference3VoegtToe_EnDerivedFrom4ZetAanspraak()
        {
            GrouperZorgProductDeclaratie Declaratie = new GrouperZorgProductDeclaratie();
            // There are two derivedFrom4 elements, true before false, and two reference3 elements.
            // The true value must be kept, and both activity ids must come back in order with
            // their leading zeros.
            Declaratie.Lees(Xml("<declaratie><code code=\"D1\"/>" +
                "<derivedFrom3><zorgproduct><code code=\"P1\"/></zorgproduct></derivedFrom3>" +
                "<derivedFrom4><aanspraakZVW><value value=\"true\"/></aanspraakZVW></derivedFrom4>" +
                "<derivedFrom4><aanspraakZVW><value value=\"false\"/></aanspraakZVW></derivedFrom4>" +
                "<reference3><zorgactiviteit><id extension=\"0000000012\"/></zorgactiviteit></reference3>" +
                "<reference3><zorgactiviteit><id extension=\"0000000013\"/></zorgactiviteit></reference3></declaratie>"));

            Assert.Equal("D1", Declaratie.Code);
            Assert.Equal("P1", Declaratie.ProductCode);
            Assert.True(Declaratie.m_AanspraakZVW);
            Assert.Equal(new[] { "0000000012", "0000000013" }, Declaratie.GrouperZorgactiviteiten);
        }
    }
}

// STAND-IN for the clinic's grouper service, which passes a request to the national grouper and
// writes the answer on the request's row. The national grouper derives care products from
// thousands of rules; this stand-in does not. It answers by one plain rule:
//   - the request is read from BS{VV}GrouperRequests (Request column) for ?id=N&vestiging=V,
//     on any path;
//   - no activity, or a diagnosis that is 0 or no number, gives an error answer;
//   - product code = specialism (4 digits) + diagnosis (3 digits) + care type (2 digits);
//     declaration code = "D" + product code;
//   - hash totals are SHA-1 (hex) over the activities as "code;date" lines in request order:
//     ZAZV.201 over the activities, ZPZV.301 over the product code and the activities, DIS.203
//     over the declaration code and the activities;
//   - each activity id is sent back, and the request's AANSPRAAK value is echoed.
// The answer, an FICR_IN910101NL01 message, is written in the Response column before the HTTP
// call returns. Usage: mono GrouperService.exe PORT "CONNECTION STRING"
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using MySqlConnector;

namespace GrouperService
{
    public static class Program
    {
        static readonly XNamespace Hl7 = "urn:hl7-org:v3";
        static string ConnectString;

        public static void Main(string[] args)
        {
            ConnectString = args[1];
            HttpListener Luisteraar = new HttpListener();
            Luisteraar.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            Luisteraar.Start();
            Console.WriteLine("Grouper stand-in on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext Context = Luisteraar.GetContext();
                string Tekst;
                try
                {
                    int Request = Convert.ToInt32(Context.Request.QueryString["id"]);
                    string Vestiging = Convert.ToInt32(Context.Request.QueryString["vestiging"]).ToString().PadLeft(2, '0');
                    Tekst = Beantwoord(Request, Vestiging);
                }
                catch (Exception Ex)
                {
                    Context.Response.StatusCode = 500;
                    Tekst = Ex.Message;
                }
                byte[] Bytes = Encoding.UTF8.GetBytes(Tekst);
                Context.Response.OutputStream.Write(Bytes, 0, Bytes.Length);
                Context.Response.Close();
            }
        }

        static string Beantwoord(int Request, string Vestiging)
        {
            using (MySqlConnection Verbinding = new MySqlConnection(ConnectString))
            {
                Verbinding.Open();
                MySqlCommand Lees = new MySqlCommand("Select Request from BS" + Vestiging + "GrouperRequests where RequestNumber = @Request", Verbinding);
                Lees.Parameters.AddWithValue("@Request", Request);
                string Tekst = Lees.ExecuteScalar() as string;
                if (Tekst == null)
                {
                    throw new Exception("Request " + Request + " not found");
                }
                XDocument Antwoord = MaakAntwoord(Request, XDocument.Parse(Tekst));
                MySqlCommand Schrijf = new MySqlCommand("Update BS" + Vestiging + "GrouperRequests set Response = @Response where RequestNumber = @Request", Verbinding);
                Schrijf.Parameters.AddWithValue("@Response", Antwoord.ToString());
                Schrijf.Parameters.AddWithValue("@Request", Request);
                Schrijf.ExecuteNonQuery();
                return "OK " + Request;
            }
        }

        static IEnumerable<XElement> Alle(XContainer Bij, string Naam)
        {
            return Bij.Descendants().Where(e => e.Name.LocalName == Naam);
        }

        static string Attribuut(XElement Element, string Naam)
        {
            return (string)Element?.Attribute(Naam) ?? "";
        }

        static XElement Element(string Naam, params object[] Inhoud)
        {
            return new XElement(Hl7 + Naam, Inhoud);
        }

        static string Sha1(string Tekst)
        {
            using (SHA1 Hash = SHA1.Create())
            {
                return string.Concat(Hash.ComputeHash(Encoding.UTF8.GetBytes(Tekst)).Select(b => b.ToString("x2")));
            }
        }

        static XDocument MaakAntwoord(int Request, XDocument Vraag)
        {
            XElement SubTraject = Alle(Vraag, "subtraject").FirstOrDefault();
            List<XElement> Activiteiten = Alle(Vraag, "zorgactiviteit").ToList();
            string Specialisme = Attribuut(Alle(Vraag, "responsibleParty").SelectMany(e => Alle(e, "code")).FirstOrDefault(), "code");
            string Diagnose = Attribuut(Alle(Vraag, "typerendeDiagnose").SelectMany(e => Alle(e, "value")).FirstOrDefault(), "code");
            string ZorgType = Attribuut(SubTraject?.Elements().FirstOrDefault(e => e.Name.LocalName == "code"), "code");
            XElement Aanspraak = Alle(Vraag, "parameter").FirstOrDefault(p => Alle(p, "code").Any(c => Attribuut(c, "code") == "AANSPRAAK"));
            string AanspraakWaarde = Attribuut(Aanspraak?.Elements().FirstOrDefault(e => e.Name.LocalName == "value"), "value");

            List<XElement> Fouten = new List<XElement>();
            if (Activiteiten.Count == 0)
            {
                Fouten.Add(Fout("GEENZA", "Het subtraject bevat geen zorgactiviteiten"));
            }
            if (!int.TryParse(Diagnose, out int DiagnoseCode) || DiagnoseCode == 0)
            {
                Fouten.Add(Fout("DIAGNOSE", "Ongeldige diagnosecode: '" + Diagnose + "'"));
            }

            XElement DeclaratieSet = Element("Declaratiedataset",
                Element("id", new XAttribute("extension", Attribuut(Alle(Vraag, "Declaratiedataset").SelectMany(e => e.Elements()).FirstOrDefault(), "extension"))));
            if (Fouten.Count == 0)
            {
                string Product = Specialisme.PadLeft(4, '0') + DiagnoseCode.ToString().PadLeft(3, '0') + ZorgType.PadLeft(2, '0');
                string Declaratie = "D" + Product;
                string Regels = string.Concat(Activiteiten.Select(a => Attribuut(a.Elements().FirstOrDefault(e => e.Name.LocalName == "code"), "code") + ";" +
                    Attribuut(a.Elements().FirstOrDefault(e => e.Name.LocalName == "effectiveTime"), "value") + "\n"));
                XElement Declaratieelement = Element("declaratie",
                    Element("code", new XAttribute("code", Declaratie)),
                    Element("derivation", Element("hashTotal",
                        Element("value", Sha1(Regels)), Element("methodCode", new XAttribute("code", "ZAZV.201")),
                        Element("value", Sha1(Product + "\n" + Regels)), Element("methodCode", new XAttribute("code", "ZPZV.301")),
                        Element("value", Sha1(Declaratie + "\n" + Regels)), Element("methodCode", new XAttribute("code", "DIS.203")))),
                    Element("derivedFrom3", Element("zorgproduct", Element("code", new XAttribute("code", Product)))),
                    Element("derivedFrom4", Element("aanspraakZVW", Element("value", new XAttribute("value", AanspraakWaarde)))),
                    Element("reference", Element("subtraject", Element("id", new XAttribute("extension", Attribuut(SubTraject?.Elements().First(), "extension"))))),
                    Activiteiten.Select(a => Element("reference3", Element("zorgactiviteit", Element("id", new XAttribute("extension", Attribuut(a.Elements().First(), "extension")))))));
                DeclaratieSet.Add(Element("component", Declaratieelement));
            }

            return new XDocument(Element("FICR_IN910101NL01",
                Element("id", new XAttribute("root", "2.16.528.1.1007.3.3.4021.1.1"), new XAttribute("extension", Request)),
                Element("creationTime", new XAttribute("value", DateTime.Now.ToString("yyyyMMddHHmmss"))),
                Element("interactionId", new XAttribute("root", "2.16.840.1.113883.1.6"), new XAttribute("extension", "FICR_IN910101NL01")),
                Element("acknowledgement", new XAttribute("typeCode", Fouten.Count == 0 ? "AA" : "AE"), Fouten),
                Element("sender", Element("device",
                    Element("id", new XAttribute("extension", "STANDIN-1")),
                    Element("manufacturerModelName", "Grouper stand-in, no certificate"),
                    Element("softwareName", "GrouperService stand-in 1.0"),
                    Element("lastCalibrationTime", new XAttribute("value", "STANDIN")))),
                Element("ControlActProcess", Element("subject", DeclaratieSet))));
        }

        static XElement Fout(string Code, string Tekst)
        {
            return Element("acknowledgementDetail", new XAttribute("typeCode", "E"), Element("code", new XAttribute("code", Code)), Element("text", Tekst));
        }
    }
}

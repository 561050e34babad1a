/*
 * Starts the Windows Forms application with Form1 as its main window and holds static settings
 * shared across the whole process.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace TorvoFen
{
    public static class Program
    {
        static public string Gebruiker { get; set; }
        static public int MySQLServer { get; set; }
        static public int Vestiging { get; set; }
        static public DataTable dtVestiging { get; set; }
        /// <summary>
        /// Reads Vestiging as a two-digit string (5 gives "05", 123 stays "123") and writes it back
        /// by parsing, so "05" sets 5 and a non-numeric string throws.
        /// </summary>
        static public string VestigingString { get { return Vestiging.ToString().PadLeft(2, '0'); } set { Vestiging = Convert.ToInt32(value); } }

        static public string ConnectString { get; set; }

        static public bool ZendatixMedewerker = false;
        static public bool ToonDebugMededelingen = false;
        static public int ZendatixBreedte = 0;
        static public DateTime PeilDatumZorgActiviteiten = new DateTime(2099, 1, 1);
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This call must come before any window is created, or it throws. Run then blocks
            // until Form1 closes.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}

/*
 * Holds two helpers for the forms. RunSQLAsync runs one SQL statement that returns no rows against
 * Program.ConnectString and reports success as an already finished task. MinDatum picks the
 * earlier of two dates.
 */
using System;
using System.Threading.Tasks;
using MySqlConnector;
using TorvoFen;
using ZendatixUtil;

namespace BeterSysUtil
{
    public static class Formulieren
    {
        /// <summary>
        /// Runs the statement before it returns. A failing statement gives false, and is shown
        /// when ToonFout is set.
        /// </summary>
        public static Task<bool> RunSQLAsync(string Sql, bool ToonFout)
        {
            try
            {
                using (MySqlConnection Verbinding = new MySqlConnection(Program.ConnectString))
                using (MySqlCommand Opdracht = new MySqlCommand(Sql, Verbinding))
                {
                    // The connection is opened by hand because ExecuteNonQuery needs an open
                    // connection. The using blocks close it again, also when the statement throws.
                    Verbinding.Open();
                    Opdracht.ExecuteNonQuery();
                }
                return Task.FromResult(true);
            }
            catch (Exception Ex)
            {
                if (ToonFout)
                {
                    ZendatixMessageBoxNew.Show("Fout bij het bijwerken van de database: " + Ex.Message + "\r\n" + Sql, "");
                }
                return Task.FromResult(false);
            }
        }

        public static DateTime MinDatum(DateTime Datum1, DateTime Datum2)
        {
            // When both dates are equal, Datum2 is returned, which is the same moment.
            return Datum1 < Datum2 ? Datum1 : Datum2;
        }
    }
}

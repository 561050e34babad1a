using System;
using System.Data;
using System.Threading.Tasks;
using MySqlConnector;
using TorvoFen;
using ZendatixUtil;

namespace BeterSysUtil
{
    /// <summary>
    /// Reads tables from the MariaDB database that Program.ConnectString names. There is one
    /// server, so the server numbers that callers pass lead to the same database.
    /// </summary>
    public static class DataTabellen
    {
        public static string ConnectString(int MySQLServer, bool Beheer)
        {
            return Program.ConnectString;
        }

        public static DataTable dtAlgemeen(string Sql, int MySQLServer)
        {
            return dtAlgemeen(Sql);
        }

        /// <summary>
        /// Returns null when the query fails, after showing why, and an empty table when it finds
        /// no rows.
        /// </summary>
        public static DataTable dtAlgemeen(string Sql, params MySqlParameter[] Parameters)
        {
            try
            {
                using (MySqlConnection Verbinding = new MySqlConnection(Program.ConnectString))
                using (MySqlCommand Opdracht = new MySqlCommand(Sql, Verbinding))
                {
                    Opdracht.Parameters.AddRange(Parameters);
                    DataTable Tabel = new DataTable();
                    new MySqlDataAdapter(Opdracht).Fill(Tabel);
                    return Tabel;
                }
            }
            catch (Exception Ex)
            {
                ZendatixMessageBoxNew.Show("Fout bij het lezen van de database: " + Ex.Message + "\r\n" + Sql, "");
                return null;
            }
        }

        public static Task<DataTable> dtAlgemeenAsync(string Sql)
        {
            return Task.FromResult(dtAlgemeen(Sql));
        }

        public static Task<int> HaalSysteemTabelIntOpNaam(string Naam)
        {
            return HaalSysteemTabelIntOpNaamAsync(Naam, 0);
        }

        /// <summary>
        /// Takes the next number of counter Naam in the system table and raises the counter in one
        /// statement, so no two callers get the same number. A counter that is not there yet starts
        /// at 1. FoutWaarde is returned when the database cannot be reached.
        /// </summary>
        public static Task<int> HaalSysteemTabelIntOpNaamAsync(string Naam, int FoutWaarde)
        {
            DataTable Tabel = dtAlgemeen("Insert into BS" + Program.VestigingString + "Systeem (SysteemNaam, SysteemWaarde) values (@Naam, last_insert_id(1)) " +
                "on duplicate key update SysteemWaarde = last_insert_id(SysteemWaarde + 1); Select last_insert_id() as Nummer;",
                new MySqlParameter("@Naam", Naam));
            if (Tabel == null || Tabel.Rows.Count == 0)
            {
                return Task.FromResult(FoutWaarde);
            }
            return Task.FromResult(Convert.ToInt32(Tabel.Rows[0]["Nummer"]));
        }
    }
}

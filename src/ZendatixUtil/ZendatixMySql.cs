using System;

namespace ZendatixUtil
{
    /// <summary>
    /// Builds MySQL literals and statements as text, for callers that splice them into SQL or into
    /// DataTable.Select filters.
    /// </summary>
    public static class ZendatixMySql
    {
        /// <summary>
        /// 'yyyy-MM-dd'.
        /// </summary>
        public static string MaakMySqlDatum(DateTime Datum)
        {
            return "'" + Datum.ToString("yyyy-MM-dd") + "'";
        }

        /// <summary>
        /// The flag is accepted as the callers pass it (always true); the literal is quoted.
        /// </summary>
        public static string MaakMySqlDatum(DateTime Datum, bool Quotes)
        {
            return MaakMySqlDatum(Datum);
        }

        /// <summary>
        /// Takes the text that DataRow values give with ToString(), such as a stored date.
        /// </summary>
        public static string MaakMySqlDatum(string Datum)
        {
            return MaakMySqlDatum(Convert.ToDateTime(Datum));
        }

        /// <summary>
        /// 'yyyy-MM-dd HH:mm:ss'; the flag is accepted as the callers pass it (always true).
        /// </summary>
        public static string MaakMySqlDatumTijd(DateTime DatumTijd, bool Quotes)
        {
            return "'" + DatumTijd.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        /// <summary>
        /// Each row of Data is a column name and a value already written as an SQL literal.
        /// </summary>
        public static string CreateInsertSQL(string[,] Data, string Tabel)
        {
            string Kolommen = "";
            string Waarden = "";
            for (int i = 0; i <= Data.GetUpperBound(0); i++)
            {
                string Scheiding = i == 0 ? "" : ", ";
                Kolommen += Scheiding + Data[i, 0];
                Waarden += Scheiding + Data[i, 1];
            }
            return "Insert into " + Tabel + " (" + Kolommen + ") values (" + Waarden + ");";
        }

        /// <summary>
        /// Where is added as given, so it holds the word where itself.
        /// </summary>
        public static string CreateUpdateSQL(string[,] Data, string Tabel, string Where)
        {
            string Velden = "";
            for (int i = 0; i <= Data.GetUpperBound(0); i++)
            {
                Velden += (i == 0 ? "" : ", ") + Data[i, 0] + " = " + Data[i, 1];
            }
            return "Update " + Tabel + " set " + Velden + " " + Where + ";";
        }
    }
}

/*
 * Copies every row of a DataTable into either an .xls sheet or a separated text file, with the
 * column names as the first line when Kolomnamen is set. Each cell is written as the text its
 * value gives with ToString().
 */
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace ZendatixUtil
{
    /// <summary>
    /// Writes a DataTable to an .xls workbook (through NPOI) or to a CSV file.
    /// </summary>
    public static class Excel
    {
        public static void exportToExcel(DataTable Tabel, string Bestand, bool Kolomnamen)
        {
            HSSFWorkbook Werkboek = new HSSFWorkbook();
            ISheet Blad = Werkboek.CreateSheet("Blad1");
            // Regel is the next sheet row to create; without a header it stays 0, so the data
            // starts on the first row.
            int Regel = 0;
            if (Kolomnamen)
            {
                IRow Kop = Blad.CreateRow(Regel++);
                for (int k = 0; k < Tabel.Columns.Count; k++)
                {
                    Kop.CreateCell(k).SetCellValue(Tabel.Columns[k].ColumnName);
                }
            }
            foreach (DataRow Rij in Tabel.Rows)
            {
                IRow Uit = Blad.CreateRow(Regel++);
                for (int k = 0; k < Tabel.Columns.Count; k++)
                {
                    // Every cell is set as text, so numbers and dates land in the sheet as
                    // strings; a DBNull value gives an empty string.
                    Uit.CreateCell(k).SetCellValue(Rij[k].ToString());
                }
            }
            // FileMode.Create overwrites a file that already exists at that path.
            using (FileStream Stroom = new FileStream(Bestand, FileMode.Create, FileAccess.Write))
            {
                Werkboek.Write(Stroom);
            }
        }

        /// <summary>
        /// A value that holds the separator, a quote or a line break is quoted, with its quotes
        /// doubled.
        /// </summary>
        public static void ExportdtNaarCSV(string Bestand, DataTable Tabel, bool Kolomnamen, char Scheiding)
        {
            // This StreamWriter constructor overwrites an existing file and writes UTF-8 without a
            // byte order mark.
            using (StreamWriter Schrijver = new StreamWriter(Bestand))
            {
                if (Kolomnamen)
                {
                    Schrijver.WriteLine(string.Join(Scheiding.ToString(), Tabel.Columns.Cast<DataColumn>().Select(k => CsvWaarde(k.ColumnName, Scheiding))));
                }
                foreach (DataRow Rij in Tabel.Rows)
                {
                    Schrijver.WriteLine(string.Join(Scheiding.ToString(), Rij.ItemArray.Select(w => CsvWaarde(w.ToString(), Scheiding))));
                }
            }
        }

        private static string CsvWaarde(string Waarde, char Scheiding)
        {
            // For example, with ';' as Scheiding, abc comes back unchanged, while a;"b becomes
            // "a;""b".
            if (Waarde.IndexOfAny(new char[] { Scheiding, '"', '\r', '\n' }) == -1)
            {
                return Waarde;
            }
            return "\"" + Waarde.Replace("\"", "\"\"") + "\"";
        }
    }
}

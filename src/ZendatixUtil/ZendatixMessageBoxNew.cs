using System.Collections.Generic;
using System.Windows.Forms;

namespace ZendatixUtil
{
    /// <summary>
    /// Shows a message to the user. For unattended runs pubOnbewaakt is set (only tests do): each
    /// text is then kept in pubGetoondeMeldingen and pubAntwoord is returned without showing.
    /// </summary>
    public static class ZendatixMessageBoxNew
    {
        public static bool pubOnbewaakt = false;
        public static DialogResult pubAntwoord = DialogResult.OK;
        public static List<string> pubGetoondeMeldingen = new List<string>();

        public static DialogResult Show(string Tekst)
        {
            return Show(Tekst, "", MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "");
        }

        public static DialogResult Show(string Tekst, string Titel)
        {
            return Show(Tekst, Titel, MessageBoxButtons.OK, MessageBoxIcon.None, true, "", "");
        }

        public static DialogResult Show(string Tekst, string Titel, MessageBoxButtons Knoppen)
        {
            return Show(Tekst, Titel, Knoppen, MessageBoxIcon.None, true, "", "");
        }

        /// <summary>
        /// The last three arguments are accepted as the callers pass them and change nothing here.
        /// </summary>
        public static DialogResult Show(string Tekst, string Titel, MessageBoxButtons Knoppen, MessageBoxIcon Icoon,
            bool Bewaren, string HelpBestand, string HelpOnderwerp)
        {
            if (pubOnbewaakt)
            {
                pubGetoondeMeldingen.Add(Tekst);
                return pubAntwoord;
            }
            return MessageBox.Show(Tekst, Titel, Knoppen, Icoon);
        }
    }
}

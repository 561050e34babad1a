using System.Collections.Generic;
using System.Windows.Forms;

namespace ZendatixUtil
{
    /// <summary>
    /// Shows a list of messages in a plain window with a title, modal or not. Unattended (see
    /// ZendatixMessageBoxNew) the messages are kept there instead.
    /// </summary>
    public class clFastReportMeldingen
    {
        public string pubRapportTitel = "";
        public bool pubShowModal = true;
        public List<string> pubListMeldingen = new List<string>();

        public void ToonMeldingen()
        {
            if (ZendatixMessageBoxNew.pubOnbewaakt)
            {
                ZendatixMessageBoxNew.pubGetoondeMeldingen.AddRange(pubListMeldingen);
                return;
            }
            Form Scherm = new Form() { Text = pubRapportTitel, Width = 700, Height = 450 };
            TextBox Meldingen = new TextBox()
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Text = string.Join("\r\n", pubListMeldingen)
            };
            Scherm.Controls.Add(Meldingen);
            if (pubShowModal)
            {
                Scherm.ShowDialog();
                Scherm.Dispose();
            }
            else
            {
                Scherm.Show();
            }
        }
    }
}

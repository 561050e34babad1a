/*
 * Builds a small modal form with the question, one text box and an OK button. It hands back what
 * was typed, or the default when the form is closed without OK.
 */
using System.Windows.Forms;

namespace ZendatixUtil
{
    public class InputBoxResult
    {
        public string Text;
    }

    /// <summary>
    /// Asks the user for one line of text. Unattended (see ZendatixMessageBoxNew) the default is
    /// returned.
    /// </summary>
    public static class InputBox
    {
        public static InputBoxResult Show(string Vraag, string Titel, string Standaard, bool Wachtwoord, bool MeerdereRegels)
        {
            if (ZendatixMessageBoxNew.pubOnbewaakt)
            {
                return new InputBoxResult() { Text = Standaard };
            }
            using (Form Scherm = new Form())
            {
                Label Tekst = new Label() { Text = Vraag, Dock = DockStyle.Top, AutoSize = true };
                TextBox Invoer = new TextBox() { Text = Standaard, Dock = DockStyle.Top, UseSystemPasswordChar = Wachtwoord, Multiline = MeerdereRegels };
                Button Ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                Scherm.Text = Titel;
                Scherm.Width = 500;
                // The taller form leaves room for several lines of input when MeerdereRegels is
                // set.
                Scherm.Height = MeerdereRegels ? 250 : 130;
                // Docking is laid out from the last control in the collection to the first. Ok
                // therefore takes the bottom edge and Tekst the top edge, and Invoer docks just
                // below the label.
                Scherm.Controls.AddRange(new Control[] { Invoer, Tekst, Ok });
                Scherm.AcceptButton = Ok;
                // Closing the window by its close button gives Cancel, so the default comes back
                // even when the text was edited.
                return new InputBoxResult() { Text = Scherm.ShowDialog() == DialogResult.OK ? Invoer.Text : Standaard };
            }
        }
    }
}

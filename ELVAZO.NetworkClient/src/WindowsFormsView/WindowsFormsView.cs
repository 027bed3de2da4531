using System;
using System.Drawing;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.WindowsFormsView
{
    /// <summary>
    /// Sitzungsfenster: die Ausgabe des Servers (nur lesen) über einer Eingabezeile, Enter sendet die Zeile
    /// </summary>
    internal class WindowsFormsView
    {
        private Form form;
        private TextBox outputTextBox;
        private TextBox inputTextBox;

        /// <summary>
        /// Wird ausgelöst, wenn der Anwender eine Zeile mit Enter abschickt
        /// </summary>
        public event EventHandler<string> LineEntered;

        /// <summary>
        /// Erstellt das Sitzungsfenster, ohne es anzuzeigen
        /// </summary>
        /// <param name="title">Titel des Fensters</param>
        /// <param name="icon">Icon des Fensters</param>
        public void CreateView(string title, Icon icon)
        {
            try
            {
                outputTextBox = new TextBox();
                outputTextBox.Multiline = true;
                outputTextBox.ReadOnly = true;
                outputTextBox.ScrollBars = ScrollBars.Vertical;
                outputTextBox.Dock = DockStyle.Fill;
                outputTextBox.Font = new Font(FontFamily.GenericMonospace, 10);

                inputTextBox = new TextBox();
                inputTextBox.Dock = DockStyle.Bottom;
                inputTextBox.Font = outputTextBox.Font;
                inputTextBox.KeyDown += InputTextBox_KeyDown;

                form = new Form();
                form.Text = title;
                form.Icon = icon;
                form.ClientSize = new Size(800, 500);
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Controls.Add(outputTextBox);
                form.Controls.Add(inputTextBox);
                form.ActiveControl = inputTextBox;

                // Das Handle schon jetzt erzeugen, damit Zeilen des Servers vor dem Anzeigen ankommen können
                IntPtr handle = form.Handle;
            }
            catch (Exception exception)
            {
                throw new WindowsFormsViewException("Das Sitzungsfenster kann nicht erstellt werden.", exception);
            }
        }

        /// <summary>
        /// Zeigt das Sitzungsfenster, bis es geschlossen wird
        /// </summary>
        public void ShowView()
        {
            try
            {
                Application.Run(form);
            }
            catch (Exception exception)
            {
                throw new WindowsFormsViewException("Das Sitzungsfenster kann nicht angezeigt werden.", exception);
            }
        }

        /// <summary>
        /// Zeigt eine Zeile des Servers an, aus jedem Thread; nach dem Schließen des Fensters (kein Handle mehr) nichts
        /// </summary>
        public void ShowLine(string line)
        {
            if (form.IsHandleCreated)
            {
                form.BeginInvoke(new Action(() => outputTextBox.AppendText(line + Environment.NewLine)));
            }
        }

        /// <summary>
        /// Schließt das Sitzungsfenster, aus jedem Thread; hat der Anwender es schon geschlossen, nichts
        /// </summary>
        public void CloseView()
        {
            if (form.IsHandleCreated)
            {
                form.BeginInvoke(new Action(form.Close));
            }
        }

        private void InputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                string line = inputTextBox.Text;
                inputTextBox.Clear();
                LineEntered?.Invoke(this, line);
            }
        }
    }
}

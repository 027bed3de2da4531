/*
 * A user control that stacks a bold title, a message line and a progress bar, and exposes the two
 * texts and the bar's value and maximum as properties. Setting Maximum to 0 switches the bar to
 * marquee style, an endless running bar, and any other maximum switches it back to a continuous
 * bar.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.WindowsFormsView.Progressbar
{
    /// <summary>
    /// Fortschrittsanzeige mit Titel und Meldung; Maximum 0 zeigt einen laufenden Balken ohne Ende
    /// </summary>
    internal class ucProgressbar : UserControl
    {
        private readonly Label titleLabel = new Label();
        private readonly Label messageLabel = new Label();
        private readonly ProgressBar progressBar = new ProgressBar();

        public ucProgressbar()
        {
            BackColor = Color.White;
            Padding = new Padding(12);

            titleLabel.Dock = DockStyle.Top;
            titleLabel.Height = 40;
            titleLabel.Font = new Font(Font.FontFamily, 14, FontStyle.Bold);
            messageLabel.Dock = DockStyle.Top;
            messageLabel.Height = 30;
            progressBar.Dock = DockStyle.Bottom;
            progressBar.Height = 24;

            // WinForms docks controls starting with the one added last, so the title takes the top
            // edge first, the message goes below it, and the bar goes to the bottom.
            Controls.Add(progressBar);
            Controls.Add(messageLabel);
            Controls.Add(titleLabel);
        }

        public string Title
        {
            get
            {
                return titleLabel.Text;
            }
            set
            {
                titleLabel.Text = value;
            }
        }

        public string Message
        {
            get
            {
                return messageLabel.Text;
            }
            set
            {
                messageLabel.Text = value;
            }
        }

        public int Value
        {
            get
            {
                return progressBar.Value;
            }
            set
            {
                // ProgressBar throws if the value lies outside its minimum (0 here) and Maximum,
                // so Maximum has to be set first.
                progressBar.Value = value;
            }
        }

        public int Maximum
        {
            get
            {
                return progressBar.Maximum;
            }
            set
            {
                progressBar.Maximum = value;
                progressBar.Style = value == 0 ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            }
        }
    }
}

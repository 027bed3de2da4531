using System.Drawing;
using System.Windows.Forms;

namespace ELVAZO.NetworkClient.Resources
{
    /// <summary>
    /// Ressourcen des Clients: das ELVAZO-Icon und das Symbol des Sessionmanagers im Infobereich
    /// </summary>
    internal class ResourceProvider
    {
        private readonly Icon icon = new Icon(typeof(ResourceProvider).Assembly.GetManifestResourceStream("ELVAZO.NetworkClient.ELVAZO1.ico"));
        private NotifyIcon managerIcon;

        /// <summary>
        /// Das ELVAZO-Icon
        /// </summary>
        public Icon Icon
        {
            get
            {
                return icon;
            }
        }

        /// <summary>
        /// Zeigt das Symbol des Sessionmanagers im Infobereich, "Beenden" im Menü beendet die Nachrichtenschleife
        /// </summary>
        public void SetupManager()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Beenden", null, (sender, e) => Application.Exit());

            managerIcon = new NotifyIcon();
            managerIcon.Icon = icon;
            managerIcon.Text = "ELVAZO Network Client";
            managerIcon.ContextMenuStrip = menu;
            managerIcon.Visible = true;
        }

        /// <summary>
        /// Entfernt das Symbol des Sessionmanagers
        /// </summary>
        public void DestroyManager()
        {
            managerIcon.Visible = false;
            managerIcon.ContextMenuStrip.Dispose();
            managerIcon.Dispose();
        }
    }
}

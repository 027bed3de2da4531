using System.Configuration;
using System.Globalization;
using ELVAZO.NetworkClient.Resources;

namespace ELVAZO.NetworkClient.Controller
{
    /// <summary>
    /// Steuert eine Sitzung: verbindet den Adapter mit dem ELVAZO-Server und die Ansicht mit dem Adapter
    /// </summary>
    internal class NetworkClientController
    {
        public DUCPAdapter.DUCPAdapter Adapter { get; set; }

        public WindowsFormsView.WindowsFormsView View { get; set; }

        public ResourceProvider ResourceProvider { get; set; }

        /// <summary>
        /// Startet ein Programm auf dem ELVAZO-Server und zeigt die Sitzung, bis der Server die Verbindung
        /// oder der Anwender das Fenster schließt
        /// </summary>
        /// <param name="programCall">Programmaufruf mit Argumenten</param>
        public void StartProgram(string programCall)
        {
            // Server aus der App.config, Format host:port
            string[] server = ConfigurationManager.AppSettings["DUCPServer"].Split(':');

            View.CreateView("ELVAZO Network Client - " + programCall, ResourceProvider.Icon);
            View.LineEntered += (sender, line) => Adapter.SendLine(line);
            Adapter.LineReceived += (sender, line) => View.ShowLine(line);
            Adapter.Closed += (sender, e) => View.CloseView();

            Adapter.Connect(server[0], int.Parse(server[1], CultureInfo.InvariantCulture));
            Adapter.SendLine(programCall);

            View.ShowView();
            Adapter.Close();
        }
    }
}

using System;

namespace ELVAZO.NetworkClient.WindowsFormsView
{
    /// <summary>
    /// Fehler beim Erstellen oder Anzeigen des Sitzungsfensters
    /// </summary>
    internal class WindowsFormsViewException : Exception
    {
        public WindowsFormsViewException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

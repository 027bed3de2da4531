using System;
using System.Diagnostics;
using System.Globalization;

namespace ELVAZO.ILM.Common.Services.Log
{
    /// <summary>
    /// Protokoll des ELVAZO Network Client
    /// </summary>
    public interface IElvazoClientLog
    {
        /// <summary>
        /// Wichtiges Ereignis des Programmablaufs protokollieren
        /// </summary>
        void Key(string format, params object[] args);

        /// <summary>
        /// Meldung an den Anwender protokollieren
        /// </summary>
        void Client(string message);

        /// <summary>
        /// Fehler mit Exception protokollieren
        /// </summary>
        void Error(string message, Exception exception);

        /// <summary>
        /// Debug-Meldung protokollieren
        /// </summary>
        void DebugFormat(string format, params object[] args);
    }

    /// <summary>
    /// Schreibt jede Meldung als eine Zeile (Zeit, Level, Typ, Meldung) über System.Diagnostics.Trace,
    /// die Listener stehen in der App.config
    /// </summary>
    public class ElvazoClientLogger : IElvazoClientLog
    {
        private readonly string typeName;

        private ElvazoClientLogger(Type type)
        {
            typeName = type.FullName;
        }

        /// <summary>
        /// Logger für einen Typ holen
        /// </summary>
        /// <param name="type">Typ, der protokolliert</param>
        /// <returns>Logger für den Typ</returns>
        public static IElvazoClientLog GetLogger(Type type)
        {
            return new ElvazoClientLogger(type);
        }

        public void Key(string format, params object[] args)
        {
            Write("KEY", string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public void Client(string message)
        {
            Write("CLIENT", message);
        }

        public void Error(string message, Exception exception)
        {
            Write("ERROR", message + Environment.NewLine + exception);
        }

        public void DebugFormat(string format, params object[] args)
        {
            Write("DEBUG", string.Format(CultureInfo.InvariantCulture, format, args));
        }

        private void Write(string level, string message)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}", DateTime.Now, level, typeName, message));
        }
    }
}

using System;
using System.Globalization;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Feld in der Konfiguration
    /// </summary>
    internal class ElvazoPlusLayoutField
    {
        /// <summary>
        /// Name des Feldes
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Startposition
        /// </summary>
        public int Start
        {
            get;
            set;
        }

        /// <summary>
        /// Stop im Satz
        /// </summary>
        public int End
        {
            get;
            set;
        }

        /// <summary>
        /// Datentype
        /// </summary>
        public ElvazoPlusLayoutFieldType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Anzahl Nachkommastellen
        /// </summary>
        public int Decimals
        {
            get;
            set;
        }

        /// <summary>
        /// Länge des Feldes im Satz
        /// </summary>
        public int Length
        {
            get
            {
                // Start and End are both 1-based and inclusive, so Start 5 and End 12 gives a
                // length of 8.
                return End - Start + 1;
            }
        }

        /// <summary>
        /// Anzeige für die Interaktion mit dem Nutzer
        /// </summary>
        /// <returns>Nutzerfreundliche DarStellung des Feldes</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentUICulture, "{0} - {1}, Position {2}, Länge {3}", Name, Type, Start, Length);
        }
    }
}

using System;
using System.Globalization;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Formatierung von Feldwerten für Sätze mit fester Feldlänge
    /// </summary>
    internal static class ElvazoPlusFieldExtensions
    {
        /// <summary>
        /// Text rechts mit Leerzeichen auffüllen oder abschneiden
        /// </summary>
        /// <param name="text">Feldinhalt</param>
        /// <param name="length">Länge des Feldes</param>
        /// <returns>Text mit genau der Länge des Feldes</returns>
        public static string PadExactRight(this string text, int length)
        {
            return text.PadRight(length).Substring(0, length);
        }

        /// <summary>
        /// Zahl als ELVAZO-Feld formatieren: ohne Dezimaltrenner (die Nachkommastellen sind implizit),
        /// rechtsbündig mit führenden Nullen, ein negativer Wert mit '-' an der ersten Stelle
        /// </summary>
        /// <param name="value">Wert des Feldes</param>
        /// <param name="decimals">Anzahl Nachkommastellen</param>
        /// <param name="length">Länge des Feldes</param>
        /// <returns>Zahl mit genau der Länge des Feldes</returns>
        public static string ToDDXPField(this decimal value, int decimals, int length)
        {
            decimal rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            string digits = decimal.Truncate(Math.Abs(rounded) * (decimal)Math.Pow(10, decimals)).ToString(CultureInfo.InvariantCulture);
            string sign = rounded < 0 ? "-" : string.Empty;

            if (sign.Length + digits.Length > length)
            {
                throw new OverflowException(string.Format(CultureInfo.CurrentUICulture, "Der Wert {0} passt nicht in ein Feld mit {1} Stellen.", value, length));
            }

            return sign + digits.PadLeft(length - sign.Length, '0');
        }
    }
}

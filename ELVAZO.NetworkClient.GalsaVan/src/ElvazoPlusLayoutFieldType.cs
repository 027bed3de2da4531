namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Datentyp eines Feldes in der Konfiguration
    /// </summary>
    internal enum ElvazoPlusLayoutFieldType
    {
        /// <summary>
        /// Text, linksbündig mit Leerzeichen aufgefüllt
        /// </summary>
        Alpha,

        /// <summary>
        /// Zahl mit impliziten Nachkommastellen, rechtsbündig mit führenden Nullen
        /// </summary>
        Numeric,

        /// <summary>
        /// Datum im Format yyyyMMdd
        /// </summary>
        Date
    }
}

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Satzart einer Sektion in der Konfiguration
    /// </summary>
    internal enum ElvazoPlusLayoutRecordType
    {
        /// <summary>
        /// Einfacher Satz ohne Positionen
        /// </summary>
        General,

        /// <summary>
        /// Kopfsatz (K-Satz)
        /// </summary>
        Header,

        /// <summary>
        /// Positionssatz (P-Satz) zu einem Kopfsatz
        /// </summary>
        Position
    }
}

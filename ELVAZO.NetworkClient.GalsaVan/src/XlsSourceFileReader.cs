namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Reader für Excel-Quelldatei (XLSX): jedes Tabellenblatt ist eine Tabelle, Zeile 1 enthält die Feldnamen.
    /// Die Tabellenblätter werden nach den Regeln der Access-Quelldatei gelesen.
    /// </summary>
    internal class XlsSourceFileReader : AccdbSourceFileReader
    {
        /// <summary>
        /// Verbindungstext für Excel 2007 und neuer, Zeile 1 als Feldnamen
        /// </summary>
        protected override string ConnectionStringFormat
        {
            get
            {
                return "Provider={0}; Data Source={1}; Extended Properties=\"Excel 12.0 Xml;HDR=YES\";";
            }
        }

        /// <summary>
        /// Der OLE DB Provider nennt ein Tabellenblatt NAME$ oder 'NAME$'
        /// </summary>
        /// <param name="schemaTableName">Tabellenname aus dem Schema der Excel-Datei</param>
        /// <returns>Name des Tabellenblatts</returns>
        protected override string SectionTableName(string schemaTableName)
        {
            return schemaTableName.Trim('\'').TrimEnd('$');
        }

        /// <summary>
        /// Tabellenblatt als Tabelle NAME$ in eckige Klammern setzen
        /// </summary>
        /// <param name="tableName">Name des Tabellenblatts</param>
        /// <returns>Geklammerter Tabellenname</returns>
        protected override string QuoteTableName(string tableName)
        {
            return base.QuoteTableName(tableName + "$");
        }
    }
}

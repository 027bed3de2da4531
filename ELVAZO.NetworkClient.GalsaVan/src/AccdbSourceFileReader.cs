/*
 * Reads an Access database through OLE DB and turns the rows of each configured table into
 * SourceRecord objects, grouped per section name. It gets the newest ACE provider from
 * ElvazoPlusFileConverter and opens one connection. It then walks every table in the schema and
 * matches each table name against the layout configuration. For header sections it also queries
 * the matching position table once per header row, using that row's Id. The three virtual members
 * let a subclass change the connection string, how a schema name maps to a section name, and how a
 * table name is quoted in SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Reader für Access-Quelldatei
    /// </summary>
    internal class AccdbSourceFileReader : ISourceFileReader
    {
        /// <summary>
        /// Lesen der Quell-Datei und konvertieren anhand der ElvazoPlus-Definition
        /// </summary>
        /// <param name="sourceFileName">Dateiname der Import-Datei</param>
        /// <param name="configuration">DIASPLUS.TXT Konfiguration</param>
        /// <returns>Array der Import-Daten für ELVAZO-iS</returns>
        public Dictionary<string, SourceContent> ParseFile(string sourceFileName, ElvazoPlusLayoutConfiguration configuration)
        {
            // Keyed by the upper-cased section name from SourceRecord. An entry appears only once
            // a table has returned at least one row, and tables that map to the same section add
            // to the same entry.
            Dictionary<string, SourceContent> contentResult = new Dictionary<string, SourceContent>();

            string oleDBProvider = ElvazoPlusFileConverter.FindOleDBAceProvider();

            // This check sits outside the try block, so a missing provider surfaces as this
            // message rather than as the generic read error below.
            if (string.IsNullOrEmpty(oleDBProvider))
            {
                throw new NotSupportedException(string.Format(CultureInfo.CurrentUICulture, "Es ist kein Daten-Provider für Zugriff auf die Access-Datenbank '{0}' installiert!", sourceFileName));
            }

            try
            {
                // The result is, for example, "Provider=Microsoft.ACE.OLEDB.12.0; Data
                // Source=C:\in\data.accdb;". InvariantCulture keeps the formatting independent of
                // the user's locale.
                string connectionString = string.Format(CultureInfo.InvariantCulture, ConnectionStringFormat, oleDBProvider, sourceFileName);

                using (var dataConnection = new OleDbConnection(connectionString))
                {
                    dataConnection.Open();

                    // The schema lists every table in the file. Tables whose name matches no
                    // configured section are dropped by the null check below.
                    DataTable tables = dataConnection.GetSchema("Tables");
                    if (tables != null)
                    {
                        foreach (DataRow table in tables.Rows)
                        {
                            // In this class the name passes through unchanged; a subclass can map
                            // schema names to section names.
                            string tableName = SectionTableName(table["TABLE_NAME"].ToString());

                            // _K in der Tabelle entfernen
                            if (tableName.EndsWith("_K", StringComparison.OrdinalIgnoreCase))
                            {
                                // For example, "AUFTRAG_K" becomes "AUFTRAG", the name used to
                                // look up the layout section.
                                tableName = tableName.Substring(0, tableName.Length - 2);
                            }

                            // load type from Layout config
                            ElvazoPlusLayoutSection headerSection = configuration.LoadSection(tableName, ElvazoPlusLayoutRecordType.Header);
                            if (headerSection == null)
                                continue;

                            // Position data is read only through its header row below, never as a
                            // table of its own.
                            if (headerSection.RecordType == ElvazoPlusLayoutRecordType.Position)
                                continue;

                            // try to get position section
                            ElvazoPlusLayoutSection posSection = null;
                            if (headerSection.RecordType == ElvazoPlusLayoutRecordType.Header)
                            {
                                // Throws when the configuration has no position section under the
                                // header's name. That exception reaches the catch block and is
                                // rewrapped there.
                                posSection = LoadPositionSection(configuration, headerSection);

                                // For header sections the rows are read from name + "_K", whether
                                // or not the schema name carried that suffix.
                                tableName = tableName + "_K";

                            }

                            using (var sectionCommand = dataConnection.CreateCommand())
                            {
                                // Table names are concatenated rather than passed as parameters,
                                // so QuoteTableName is what keeps each one a single bracketed
                                // identifier.
                                sectionCommand.CommandText = "SELECT * FROM " + QuoteTableName(tableName);

                                using (var queryData = sectionCommand.ExecuteReader())
                                {
                                    // read all entries from each table
                                    while (queryData.Read())
                                    {
                                        // The record takes the section's name and type so that
                                        // WriteFile can later load the matching layout for it.
                                        SourceRecord sourceRecord = new SourceRecord(headerSection.Name);
                                        sourceRecord.Type = headerSection.RecordType;

                                        if (!contentResult.ContainsKey(sourceRecord.Name))
                                        {
                                            contentResult.Add(sourceRecord.Name, new SourceContent(sourceRecord.Name));
                                        }

                                        // The record is added before its fields are filled.
                                        // Because the same object is shared, the fields added next
                                        // are still part of the stored record.
                                        contentResult[sourceRecord.Name].AddRecord(sourceRecord);

                                        // Copies only the columns the section defines and skips
                                        // NULL values. It returns the value of the "Id" column, or
                                        // an empty string if there is none.
                                        string sectionId = SourceRecord.AddFieldsToRecord(queryData, headerSection, sourceRecord);

                                        // content from subsection
                                        if (headerSection.RecordType == ElvazoPlusLayoutRecordType.Header && !string.IsNullOrEmpty(sectionId))
                                        {
                                            // create command for subrecord
                                            using (var subCommand = dataConnection.CreateCommand())
                                            {
                                                // Positions come from header name + "_P", filtered
                                                // by the foreign key ID_K. For example, header
                                                // "AUFTRAG" reads [AUFTRAG_P] WHERE ID_K = that
                                                // row's Id.
                                                subCommand.CommandText = "SELECT * FROM " + QuoteTableName(posSection.Name + "_P") + " WHERE ID_K=@id";
                                                // The Id is bound as a VarChar parameter instead of
                                                // being spliced into the SQL text.
                                                subCommand.Parameters.Add("@id", OleDbType.VarChar).Value = sectionId;

                                                using (var subData = subCommand.ExecuteReader())
                                                {
                                                    while (subData.Read())
                                                    {
                                                        // add positions section
                                                        SourceRecord subRecord = new SourceRecord(posSection.Name);
                                                        subRecord.Type = posSection.RecordType;
                                                        SourceRecord.AddFieldsToRecord(subData, posSection, subRecord);
                                                        sourceRecord.AddSubrecord(subRecord);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (!queryData.IsClosed)
                                    {
                                        queryData.Close();
                                    }
                                }
                            }
                        }
                    }
                    dataConnection.Close();
                }
            }
            catch (Exception loadException)
            {
                // Every failure inside the try block, including a missing position section and SQL
                // errors, leaves as a NotSupportedException naming the file, with the original
                // exception kept as the inner one.
                throw new NotSupportedException(string.Format(CultureInfo.CurrentUICulture, "Die Import-Datei '{0}' kann nicht gelesen werden.", sourceFileName), loadException);
            }

            return contentResult;
        }

        /// <summary>
        /// Positionssatz zu einem Kopfsatz aus der Konfiguration laden
        /// </summary>
        /// <param name="configuration">DIASPLUS.TXT Konfiguration</param>
        /// <param name="headerSection">Sektion des Kopfsatzes</param>
        /// <returns>Sektion des Positionssatzes</returns>
        internal static ElvazoPlusLayoutSection LoadPositionSection(ElvazoPlusLayoutConfiguration configuration, ElvazoPlusLayoutSection headerSection)
        {
            // The lookup uses the header's own name. LoadSection also accepts a General section
            // with that name, so the returned section need not be of type Position.
            ElvazoPlusLayoutSection posSection = configuration.LoadSection(headerSection.Name, ElvazoPlusLayoutRecordType.Position);
            if (posSection == null)
            {
                throw new NotSupportedException(string.Format(CultureInfo.CurrentUICulture, "Für Satzart '{0}' ist kein Positionssatz definiert!", headerSection.Name));
            }
            return posSection;
        }

        /// <summary>
        /// Verbindungstext für den OLE DB Provider ({0}) und die Quelldatei ({1})
        /// </summary>
        protected virtual string ConnectionStringFormat
        {
            get
            {
                // {0} takes the provider name and {1} the database path.
                return "Provider={0}; Data Source={1};";
            }
        }

        /// <summary>
        /// Name der Tabelle, wie er in der Satzart-Zuordnung verwendet wird
        /// </summary>
        /// <param name="schemaTableName">Tabellenname aus dem Schema der Datenquelle</param>
        /// <returns>Tabellenname</returns>
        protected virtual string SectionTableName(string schemaTableName)
        {
            return schemaTableName;
        }

        /// <summary>
        /// Tabellenname als Bezeichner in eckige Klammern setzen
        /// </summary>
        /// <param name="tableName">Name der Tabelle</param>
        /// <returns>Geklammerter Tabellenname</returns>
        protected virtual string QuoteTableName(string tableName)
        {
            // Brackets are removed before wrapping, so "Auf]trag" becomes "[Auftrag]" and a name
            // cannot close the identifier early.
            return "[" + tableName.Replace("[", string.Empty).Replace("]", string.Empty) + "]";
        }
    }
}

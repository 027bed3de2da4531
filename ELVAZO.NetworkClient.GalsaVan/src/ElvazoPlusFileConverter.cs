using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Text;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Konvertiert die Quelldatei in Dateien im ELVAZO-iS-Format
    /// </summary>
    public static class ElvazoPlusFileConverter
    {
        /// <summary>
        /// Konvertiert die Quelldatei in Dateien im ELVAZO-iS-Format
        /// </summary>
        /// <param name="elvazoPlusLayout">Inhalt der Konfigurationsdatei (üblicherweise die DIASPLUS.TXT)</param>
        /// <param name="sourceFileName">Pfad für die Quelldatei</param>
        /// <param name="targetDir">Verzeichnis in das die zu erstellenden GalsaVan-Dateien gelegt sollen</param>
        /// <param name="system">Name des ELVAZO-S-Systems, das verwendet wird um die Dateien zu importieren</param>
        /// <param name="creationDate">Zeitstempel für die Erstellung der Import-Dateien</param>
        /// <returns>Liste der erstellten Import-Dateien</returns>
        public static string[] ConvertFile(string[] elvazoPlusLayout, string sourceFileName, string targetDir, string system, DateTime creationDate)
        {
            // Holds the names of the written files, which are the dictionary keys, since WriteFile
            // names each file after its section.
            List<string> createdImportFiles = new List<string>();
            ElvazoPlusLayoutConfiguration configuration = new ElvazoPlusLayoutConfiguration();

            // Parsen der Layout-Definition
            if (!configuration.ParseConfiguration(elvazoPlusLayout))
            {
                throw new NotSupportedException("Die Konfigurationsdatei 'DIASPLUS.TXT' kann nicht gelesen werden oder enthält ungültige Daten.");
            }

            // Import-Datei-Typ ist die Dateiendung (ohne Punkt in Großbuschstaben konvertiert)
            string sourceFileType = Path.GetExtension(sourceFileName).TrimStart('.').ToUpperInvariant();

            // Loader für die Quelldatei basierend auf der Dateierweiterung erstellen
            ISourceFileReader sourceReader = ElvazoPlusLayoutConfiguration.CreateSourceFileLoader(sourceFileType);

            if (sourceReader == null)
            {
                throw new NotSupportedException(string.Format(CultureInfo.CurrentUICulture, "Der angegebene Dateityp '{0}' wird nicht unterstützt." + Environment.NewLine +
                    "Es werden nur die Dateiformate CSV, XLSX, ACCDB und XML unterstützt.", sourceFileType));
            }

            // Inhalt der Import-Datei in Kommando-dictionary laden
            Dictionary<string, SourceContent> fileContent = sourceReader.ParseFile(sourceFileName, configuration);
            // An empty result is an error, so no empty output set is ever produced.
            if (fileContent.Count == 0)
            {
                throw new NotSupportedException(string.Format(CultureInfo.CurrentUICulture, "Die Import-Datei '{0}' enthält keine verarbeitbaren Daten.", sourceFileName));
            }

            // erstellen der Import-Datei
            WriteFile(targetDir, configuration, fileContent, system, creationDate);

            // The returned names are file names relative to targetDir, not full paths.
            createdImportFiles.AddRange(fileContent.Keys);

            return createdImportFiles.ToArray();
        }


        /// <summary>
        /// Erstellen der Datei im ELVAZO-iS-Format mithilfe der Layout-Konfiguration
        /// </summary>
        /// <param name="targetFileDirectory">Verzeichnis, in das die Import-Dateien geschrieben werden</param>
        /// <param name="configuration">DIASPLUS.TXT Layout</param>
        /// <param name="fileContent">Inhalt der Quell-Datei</param>
        /// <param name="system">ELVAZO-iS-System für die Import-Datei</param>
        /// <param name="creationDate">Zeitstempel für die Import-Datei</param>
        private static void WriteFile(string targetFileDirectory, ElvazoPlusLayoutConfiguration configuration, Dictionary<string, SourceContent> fileContent, string system, DateTime creationDate)
        {
            // Output file für jeden Kommando-Typ im ELVAZO-FILE
            foreach (var fileData in fileContent.Values)
            {
                // Output-Stream für den Export der Datei
                string targetFilePath = Path.Combine(targetFileDirectory, fileData.Name);

                // Existing files are overwritten, and the system default ANSI code page is used.
                using (StreamWriter outputFile = new StreamWriter(targetFilePath, false, Encoding.Default))
                {
                    ElvazoPlusLayoutSection layoutSection = null;

                    // erstellen der Sektion in der Export-Datei
                    string lastSection = string.Empty;
                    foreach (SourceRecord targetRecord in fileData.Records)
                    {
                        // neue Konfigurationssektion muss geschrieben werden
                        if (!targetRecord.Name.Equals(lastSection))
                        {
                            // The header line is written again each time the record name changes
                            // from the previous record.
                            layoutSection = configuration.LoadSection(targetRecord.Name, targetRecord.Type);
                            // If no layout matches, layoutSection keeps its previous value (or
                            // null on the first record), and BaseContent below relies on it.
                            if (layoutSection != null)
                            {
                                // create header line
                                outputFile.WriteLine(layoutSection.Name.PadExactRight(10) + "ELVAZO-iS Datenimport".PadExactRight(20) + system.PadExactRight(20) + creationDate.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo));

                                lastSection = layoutSection.Name;
                            }
                        }

                        // neuen Satz in Datei schreiben
                        string fileRecordData = layoutSection.BaseContent();

                        // check if sub records must be inserted
                        if (targetRecord.SubRecords.Count > 0)
                        {
                            fileRecordData = layoutSection.BaseContent();
                        }

                        // werte in die Ausgabe-Zeile kopieren
                        foreach (var targetField in targetRecord.SourceFields)
                        {
                            ElvazoPlusLayoutField layoutField = layoutSection.Field(targetField.Name);
                            if (layoutField != null)
                            {
                                fileRecordData = AddFieldToRecord(fileRecordData, targetField, layoutField);
                            }
                        }

                        // Trailing blanks are removed, so written lines can be shorter than
                        // RecordLength.
                        outputFile.WriteLine(fileRecordData.TrimEnd());

                        // Position records are written straight after their header record, each
                        // with its own layout looked up by name and type.
                        foreach (var subRecord in targetRecord.SubRecords)
                        {
                            ElvazoPlusLayoutSection layoutSectionSub = configuration.LoadSection(subRecord.Name, subRecord.Type);

                            // Sub-records without a matching layout are dropped silently.
                            if (layoutSectionSub == null)
                                continue;

                            string subRecordData = layoutSectionSub.BaseContent();

                            // werte in die Ausgabe-Zeile kopieren
                            foreach (var targetField in subRecord.SourceFields)
                            {
                                ElvazoPlusLayoutField layoutField = layoutSectionSub.Field(targetField.Name);
                                if (layoutField != null)
                                {
                                    subRecordData = AddFieldToRecord(subRecordData, targetField, layoutField);
                                }
                            }

                            outputFile.WriteLine(subRecordData.TrimEnd());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Feld zu Satz hinzufügen
        /// </summary>
        /// <param name="originalString">Aktueller Satz</param>
        /// <param name="sourceField">Quell-Daten für das Feld</param>
        /// <param name="layoutField">Layout für das Feld</param>
        /// <returns>aktualisierter Satz</returns>
        private static string AddFieldToRecord(string originalString, SourceField sourceField, ElvazoPlusLayoutField layoutField)
        {
            // The formatted value must be exactly layoutField.Length characters, or the record
            // length shifts after this field.
            string fieldValue = FormatFieldText(sourceField.Value, layoutField);

            // string aufteilen und formatiertes Feld dazwischenfügen
            string before = originalString.Substring(0, layoutField.Start - 1);
            string after = originalString.Substring(layoutField.End);

            return before + fieldValue + after;
        }


        /// <summary>
        /// konvertieren des Textes in das Format des Zielfeldes
        /// </summary>
        /// <param name="fieldText">Feldinhalt aus der Importdatei</param>
        /// <param name="layoutField">Ziel-Definition</param>
        /// <returns>konvertierter Ziel-Text</returns>
        private static string FormatFieldText(string fieldText, ElvazoPlusLayoutField layoutField)
        {
            try
            {
                // All blanks is the default when a date or number cannot be interpreted or is
                // empty.
                string fieldValue = new string(' ', layoutField.Length);

                switch (layoutField.Type)
                {
                    case ElvazoPlusLayoutFieldType.Date:
                        int dummyInt;
                        DateTime parsedDate;
                        // An eight-digit integer is taken as already in yyyyMMdd form and passed
                        // through unchanged.
                        if (int.TryParse(fieldText, out dummyInt) && fieldText.Trim().Length == 8)
                        {
                            fieldValue = fieldText;
                        }
                        else if (DateTime.TryParse(fieldText, out parsedDate))
                        {
                            fieldValue = parsedDate.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
                        }
                        break;
                    case ElvazoPlusLayoutFieldType.Numeric:
                        if (!string.IsNullOrWhiteSpace(fieldText))
                        {
                            // Numbers must use the invariant format with a point as decimal
                            // separator.
                            fieldValue = Convert.ToDecimal(fieldText, CultureInfo.InvariantCulture).ToDDXPField(layoutField.Decimals, layoutField.Length);
                        }
                        break;
                    case ElvazoPlusLayoutFieldType.Alpha:
                        fieldValue = fieldText.PadExactRight(layoutField.Length);
                        break;
                }

                return fieldValue;
            }
            catch (Exception formatException)
            {
                // Every formatting error is rethrown as NotSupportedException naming the field and
                // the raw value.
                throw new NotSupportedException(string.Format(CultureInfo.CurrentUICulture, "Fehler beim Formatieren von Feld {0}. Wert: '{1}'", layoutField, fieldText), formatException);
            }
        }

        /// <summary>
        /// Ermitteln, ob OLE DB Ace Provider verfügbar ist
        /// </summary>
        /// <returns>Name des neuesten OLE DB Ace Providers</returns>
        public static string FindOleDBAceProvider()
        {
            decimal maxVersion = 0;
            string provider = string.Empty;

            // The enumerator lists the installed OLE DB providers; column 0 holds the provider
            // name.
            OleDbDataReader rootEnumerator = OleDbEnumerator.GetRootEnumerator();

            while (rootEnumerator.Read())
            {
                string colValue = rootEnumerator[0] as string;

                if (!string.IsNullOrEmpty(colValue))
                {
                    if (colValue.StartsWith("Microsoft.ACE.OLEDB", StringComparison.OrdinalIgnoreCase))
                    {
                        decimal realVersion = 0;

                        // Characters from index 20 onward are the version suffix, e.g.
                        // "Microsoft.ACE.OLEDB.12.0" gives 12.0, parsed with the current culture.
                        if (decimal.TryParse(colValue.Substring(20), out realVersion))
                        {
                            if (realVersion > maxVersion)
                            {
                                maxVersion = realVersion;
                                provider = colValue;
                            }
                        }
                    }
                }
            }
            rootEnumerator.Close();
            // An empty string means no ACE provider was found.
            return provider;
        }
    }
}

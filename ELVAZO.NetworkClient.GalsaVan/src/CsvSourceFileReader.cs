/*
 * Reads a semicolon-separated file laid out for a single section and turns it into SourceRecord
 * objects. The first line names the section, the second line gives the column names for header or
 * general rows, and for header sections the third line gives the column names for position rows.
 * After that, a General section takes every line as one record. A Header section starts a record
 * on each "K" line and attaches each "P" line as a position of the most recent "K" record. A
 * counter moves the loop through these stages, and the layout and column arrays set in the first
 * lines are used for every later line.
 */
using ELVAZO.ILM.Common.Services.Log;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Reader for Source File CSV
    /// </summary>
    internal class CsvSourceFileReader : ISourceFileReader
    {
        /// <summary>
        /// Created once per class; GetCurrentMethod().DeclaringType gives CsvSourceFileReader as
        /// the logger's type.
        /// </summary>
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Parsen einer CSV-Datei und Konvertierung in ELVAZO contents anhand der ElvazoPlus-Definition
        /// </summary>
        /// <param name="sourceFileName">Dateiname der Import-Datei</param>
        /// <param name="configuration">DIASPLUS.TXT Konfiguration</param>
        /// <returns>Array der Import-Daten für ELVAZO-iS</returns>
        public Dictionary<string, SourceContent> ParseFile(string sourceFileName, ElvazoPlusLayoutConfiguration configuration)
        {
            Dictionary<string, SourceContent> contentResult = new Dictionary<string, SourceContent>();

            // Erstellen von Variablen für die differenzierte Verarbeitung
            SourceContent sectionFile = null;
            // These start as null and are filled by the first two or three lines. Every data line
            // after that depends on them.
            ElvazoPlusLayoutSection headerSectionLayout = null;
            string[] headerSectionColumns = null;
            ElvazoPlusLayoutSection positionSectionLayout = null;
            string[] positionSectionColumns = null;

            // Datensatz für K-Sätze
            SourceRecord sourceRecord = null;

            // Control variable for state of special CSV-file data
            int lineNumber = 0;

            try
            {
                // CSV von der Festplatte laden
                using (StreamReader csvImport = new StreamReader(sourceFileName))
                {
                    // einlesen aller Sätze in der CSV
                    string line;
                    while ((line = csvImport.ReadLine()) != null)
                    {
                        // Zeile parsen
                        string[] values = line.Split(';');

                        // suchen von Sätzen
                        if (values.Length > 0)
                        {
                            if (lineNumber == 0)
                            {
                                // first line contains definition of layout sections for header line
                                headerSectionLayout = configuration.LoadSection(values[0], ElvazoPlusLayoutRecordType.Header);
                                if (headerSectionLayout == null)
                                {
                                    logger.DebugFormat("Sektion '{0}' in der CSV-Datei '{1}' ist keine gültige Satzart.", values[0], sourceFileName);
                                    // An unknown section ends reading with an empty result, which
                                    // ConvertFile then reports as a file with no data.
                                    break;
                                }

                                // new export file for section from layout
                                sectionFile = new SourceContent(headerSectionLayout.Name);
                                // The file holds a single section, so this is the only entry the
                                // dictionary can get.
                                contentResult.Add(headerSectionLayout.Name, sectionFile);
                                lineNumber++;
                            }
                            // second line contains field sequence for all subsequent lines
                            else if (lineNumber == 1)
                            {
                                // Stored as written; the names are later matched against the
                                // layout's field names in WriteFile.
                                headerSectionColumns = values;
                                lineNumber++;
                            }
                            // line 3 may also contain header line with position definition
                            else if (lineNumber == 2 && headerSectionLayout.RecordType == ElvazoPlusLayoutRecordType.Header)
                            {
                                // The position layout is looked up under the header section's
                                // name, not under values[0] of this line.
                                positionSectionLayout = configuration.LoadSection(headerSectionLayout.Name, ElvazoPlusLayoutRecordType.Position);
                                if (positionSectionLayout == null)
                                {
                                    logger.DebugFormat("Sektion '{0}' in der CSV-Datei '{1}' ist keine gültige Satzart.", values[0], sourceFileName);
                                    // Stopping here keeps the section entry but leaves it with no
                                    // records.
                                    break;
                                }

                                positionSectionColumns = values;
                                lineNumber++;
                            }

                            // import rows
                            else if (headerSectionLayout.RecordType == ElvazoPlusLayoutRecordType.Header && values[0] == "K" || headerSectionLayout.RecordType == ElvazoPlusLayoutRecordType.General)
                            {
                                // write content values according to layout
                                sourceRecord = new SourceRecord(headerSectionLayout.Name);
                                sourceRecord.Type = headerSectionLayout.RecordType;

                                // copy CSV values to content
                                for (int i = 0; i < values.Length; i++)
                                {
                                    if (headerSectionColumns != null && i < headerSectionColumns.Length)
                                    {
                                        sourceRecord.AddField(headerSectionColumns[i], values[i]);
                                    }
                                }
                                // schreiben des neuen K-Satzes
                                if (sectionFile != null)
                                {
                                    sectionFile.AddRecord(sourceRecord);
                                }
                            }
                            else if (headerSectionLayout.RecordType == ElvazoPlusLayoutRecordType.Header && values[0] == "P")
                            {
                                // position line
                                var positionRecord = new SourceRecord(positionSectionLayout.Name);
                                positionRecord.Type = positionSectionLayout.RecordType;

                                for (int i = 0; i < values.Length; i++)
                                {
                                    if (positionSectionColumns != null && i < positionSectionColumns.Length)
                                    {
                                        positionRecord.AddField(positionSectionColumns[i], values[i]);
                                    }
                                }

                                // schreiben des neuen P-Satzes
                                if (sourceRecord != null)
                                {
                                    // Added straight to the list, so a position goes to whichever
                                    // header record was read last.
                                    sourceRecord.SubRecords.Add(positionRecord);
                                }
                            }
                            else
                            {
                                // write all other lines to debug
                                logger.DebugFormat("Zeile '{0}' in der CSV-Datei '{1}' ist ungültig.", line, sourceFileName);
                            }
                        }
                    }
                }
            }
            catch (Exception loadException)
            {
                // Read errors and any exception raised while mapping lines are wrapped with the
                // file name, keeping the original as the inner exception.
                throw new NotSupportedException(string.Format(CultureInfo.CurrentUICulture, "Die Import-Datei '{0}' kann nicht geladen werden.", sourceFileName), loadException);
            }

            return contentResult;
        }
    }
}

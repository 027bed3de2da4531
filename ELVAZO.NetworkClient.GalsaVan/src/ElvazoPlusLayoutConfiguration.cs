using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;

// Tool zum Importieren eines Vorgangs aus einer Datei

namespace ELVAZO.NetworkClient.GalsaVan
{

    /// <summary>
    /// Klasse für die Zuordnung von Feldern aus einer Datei zur Satzstruktur von ELVAZO-C
    /// </summary>
    internal class ElvazoPlusLayoutConfiguration
    {
        private List<ElvazoPlusLayoutSection> sections = new List<ElvazoPlusLayoutSection>();

        /// <summary>
        /// Konfiguration aus einem string[] parsen
        /// </summary>
        /// <param name="elvazoPlusLayoutDefinition">Konfiguration im gleichen Format wie die Datei <b>DIASPLUS.TXT</b>, Zeilen im string[]Array müssen mit <b>Environment.NewLine</b> getrennt sein.</param>
        /// <returns>Ergebnis des Einlesevorgangs als boolean</returns>
        public bool ParseConfiguration(string[] elvazoPlusLayoutDefinition)
        {
            // A Dfilerec or field line seen before the first [section] line is ignored, because
            // section stays null until then.
            ElvazoPlusLayoutSection section = null;
            // Lines are handled in order; each field line belongs to the most recently opened
            // section.
            foreach (string line in elvazoPlusLayoutDefinition)
            {
                // start von comment
                if (string.IsNullOrEmpty(line) || line[0] == '*')
                    continue;

                #region neue Sektion

                // neue section
                if (line.StartsWith("[", StringComparison.OrdinalIgnoreCase))
                {
                    // new section to add
                    section = new ElvazoPlusLayoutSection();

                    // extract section name
                    section.Name = line.Substring(1, line.IndexOf(']') - 1);

                    // add to sections list
                    sections.Add(section);
                }
                else if (line.StartsWith("Dfilerec", StringComparison.OrdinalIgnoreCase) && section != null)
                {
                    // record length
                    int recordLength = Convert.ToInt32(line.Substring(30, 4).Trim(), CultureInfo.InvariantCulture);

                    // record type
                    // Zusatz-Typ "Dfilerec_" speziell für K-Sätze und -Positionssätze 
                    if (line.StartsWith("Dfilerec_", StringComparison.OrdinalIgnoreCase) && section != null)
                    {
                        // A second "Dfilerec_" line in a section that is already a header starts a
                        // new section with the same name, so the header and its position layout
                        // become two entries, each with the record length of its own line.
                        if (section.RecordType == ElvazoPlusLayoutRecordType.Header)
                        {
                            ElvazoPlusLayoutSection positionSection = new ElvazoPlusLayoutSection();
                            positionSection.Name = section.Name;

                            section = positionSection;
                            sections.Add(section);
                        }

                        // Column 10 of the Dfilerec_ line selects the kind: "K" for header, "P"
                        // for position; any other letter keeps the current type.
                        if (line.Substring(9, 1).Equals("K"))
                        {
                            section.RecordType = ElvazoPlusLayoutRecordType.Header;
                        }
                        else if (line.Substring(9, 1).Equals("P"))
                        {
                            section.RecordType = ElvazoPlusLayoutRecordType.Position;
                        }
                    }
                    section.RecordLength = recordLength;
                }
                #endregion

                #region neues Feld
                // Felddefinition
                else if (line.StartsWith("D ", StringComparison.OrdinalIgnoreCase) && section != null)
                {
                    // Field lines are fixed-column: name in columns 3-12, start in 24-27, end in
                    // 31-34, type code in column 37. A line shorter than 37 characters throws.
                    ElvazoPlusLayoutField field = new ElvazoPlusLayoutField();

                    // get fieldname
                    field.Name = line.Substring(2, 10).Trim();

                    // get field position raw
                    field.Start = Convert.ToInt32(line.Substring(23, 4).Trim(), CultureInfo.InvariantCulture);

                    // get end position
                    field.End = Convert.ToInt32(line.Substring(30, 4).Trim(), CultureInfo.InvariantCulture);

                    // 'D' means date, a digit means numeric with that many decimals (e.g. '2'
                    // gives two decimals), anything else is alpha.
                    char type = line[36];
                    int decimals = 0;

                    if (type == 'D')
                    {
                        field.Type = ElvazoPlusLayoutFieldType.Date;
                    }
                    else if (int.TryParse(type.ToString(), out decimals))
                    {
                        field.Type = ElvazoPlusLayoutFieldType.Numeric;
                        field.Decimals = decimals;
                    }
                    else
                    {
                        field.Type = ElvazoPlusLayoutFieldType.Alpha;
                    }
                    section.Fields.Add(field);
                }
                #endregion
            }
            // Success only means at least one section header was found; sections without fields
            // still count.
            return (sections.Count > 0);
        }

        /// <summary>
        /// Erzeugen des richtigen Loaders abhängig von der Dateierweiterung
        /// </summary>
        /// <param name="fileType">Datei-Erweiterung der Import-Datei</param>
        /// <returns>Loader für den Import-Dateityp</returns>
        public static ISourceFileReader CreateSourceFileLoader(string fileType)
        {
            // The key is expected upper-case and without the dot, as ConvertFile produces; unknown
            // types give null instead of throwing.
            switch (fileType)
            {
                case "ACCDB":
                    return new AccdbSourceFileReader();
                case "CSV":
                    return new CsvSourceFileReader();
                case "XLSX":
                    return new XlsSourceFileReader();
                case "XML":
                    return new XmlSourceFileReader();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Laden einer Sektion aus der Konfiguration
        /// </summary>
        /// <param name="sectionName">Sektionsname</param>
        /// <param name="recordType">RecordType</param>
        public ElvazoPlusLayoutSection LoadSection(string sectionName, ElvazoPlusLayoutRecordType recordType)
        {
            foreach (var configSection in sections)
            {
                // The first section with a matching name and either the requested type or General
                // wins, so list order decides between duplicates.
                if (configSection.Name.Equals(sectionName, StringComparison.OrdinalIgnoreCase))
                {
                    if (configSection.RecordType == recordType ||
                        configSection.RecordType == ElvazoPlusLayoutRecordType.General)
                    {
                        return configSection;
                    }
                }
            }
            return null;
        }


    }
}

using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Reader für einen Quell-Dateityp
    /// </summary>
    internal interface ISourceFileReader
    {
        /// <summary>
        /// Lesen der Quell-Datei und konvertieren anhand der ElvazoPlus-Definition
        /// </summary>
        /// <param name="sourceFileName">Dateiname der Import-Datei</param>
        /// <param name="configuration">DIASPLUS.TXT Konfiguration</param>
        /// <returns>Import-Daten je Satzart, Schlüssel ist der Name der Satzart</returns>
        Dictionary<string, SourceContent> ParseFile(string sourceFileName, ElvazoPlusLayoutConfiguration configuration);
    }

    /// <summary>
    /// Content of a source file for one record type
    /// </summary>
    internal class SourceContent
    {
        private string name = string.Empty;
        private List<SourceRecord> records = new List<SourceRecord>();

        /// <summary>
        /// Initialize the instance
        /// </summary>
        /// <param name="name">Name des Satzes</param>
        public SourceContent(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Name of the source record
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// All names records and sub-records for the instance
        /// </summary>
        public List<SourceRecord> Records
        {
            get
            {
                return this.records;
            }
        }

        /// <summary>
        /// Add a record to the instanzces record list
        /// </summary>
        public void AddRecord(SourceRecord record)
        {
            this.records.Add(record);
        }
    }

    /// <summary>
    /// Feld eines Quell-Satzes
    /// </summary>
    internal class SourceField
    {
        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// Initialisieren der Instanz
        /// </summary>
        /// <param name="name">Name des Feldes</param>
        /// <param name="value">Wert des Feldes</param>
        public SourceField(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Satz Definition für Quelldaten
    /// </summary>
    internal class SourceRecord
    {
        private List<SourceField> sourceFields = new List<SourceField>();
        private List<SourceRecord> subRecords = new List<SourceRecord>();


        /// <summary>
        /// Name of the source record
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Type of the source record
        /// </summary>
        public ElvazoPlusLayoutRecordType Type
        {
            get;
            set;
        }

        public SourceRecord(string name)
        {
            // Record names are stored upper-case, so grouping and dictionary keys built from them
            // do not depend on source case.
            Name = name.ToUpperInvariant();
        }

        /// <summary>
        /// Fields of the content from the source data
        /// </summary>
        public List<SourceField> SourceFields
        {
            get
            {
                return this.sourceFields;
            }
        }

        /// <summary>
        /// sub records with sources fields for the instance
        /// </summary>
        public List<SourceRecord> SubRecords
        {
            get
            {
                return this.subRecords;
            }
        }

        /// <summary>
        /// Add a field to the instances source records
        /// </summary>
        /// <param name="name">Data field-name of the plus data source and where we should find the source value</param>
        /// <param name="value">actual data content of the source field</param>
        public void AddField(string name, string value)
        {
            this.sourceFields.Add(new SourceField(name, value));
        }

        /// <summary>
        /// Sub-records keep insertion order, which is the order their position lines are written.
        /// </summary>
        public void AddSubrecord(SourceRecord subRecord)
        {
            subRecords.Add(subRecord);
        }

        /// <summary>
        /// Add fields to a section
        /// </summary>
        /// <param name="section">Section with the field definitions</param>
        /// <param name="record">Data record to fill</param>
        /// <returns>Section-ID</returns>
        public static string AddFieldsToRecord(OleDbDataReader dataReader, ElvazoPlusLayoutSection section, SourceRecord record)
        {
            // Stays empty if the reader has no "Id" column, which stops the position lookup by the
            // caller.
            string sectionId = string.Empty;

            for (int i = 0; i < dataReader.FieldCount; i++)
            {
                string fieldName = dataReader.GetName(i);

                // Only columns named in the layout are copied, and NULL values are left out, so
                // the field keeps its blank default.
                if (section.ContainsField(fieldName))
                {
                    if (!dataReader.IsDBNull(i))
                    {
                        record.AddField(fieldName, dataReader[i].ToString());
                    }
                }
                // section id according to position in data
                if (fieldName.Equals("Id", StringComparison.OrdinalIgnoreCase))
                {
                    sectionId = dataReader[i].ToString();
                }
            }
            return sectionId;
        }
    }
}

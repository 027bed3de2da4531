using System;
using System.Collections.Generic;
using System.Globalization;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Satzart in der Konfiguration
    /// </summary>
    internal class ElvazoPlusLayoutSection
    {
        /// <summary>
        /// Name des Satzes (max länge 10 Zeichen)
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Type des Satzes
        /// </summary>
        public ElvazoPlusLayoutRecordType RecordType
        {
            get;
            set;
        }

        /// <summary>
        /// Länge des Satzes
        /// </summary>
        public int RecordLength
        {
            get;
            set;
        }

        /// <summary>
        /// Felder im Satzes
        /// </summary>
        public List<ElvazoPlusLayoutField> Fields
        {
            get;
            set;
        }

        /// <summary>
        /// initialisieren
        /// </summary>
        public ElvazoPlusLayoutSection()
        {
            // New sections start as General until a Dfilerec_ line sets Header or Position.
            Fields = new List<ElvazoPlusLayoutField>();
            RecordType = ElvazoPlusLayoutRecordType.General;
        }

        /// <summary>
        /// Check field in section
        /// </summary>
        /// <param name="fieldName">Name of field to check</param>
        /// <returns>Result of search</returns>
        public bool ContainsField(string fieldName)
        {
            foreach (var item in Fields)
            {
                if (item.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Find a field in section
        /// </summary>
        /// <param name="fieldName">name of field to find</param>
        /// <returns>found field object or null</returns>
        public ElvazoPlusLayoutField Field(string fieldName)
        {
            foreach (var field in Fields)
            {
                if (field.Name.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                    return field;
            }
            return null;
        }


        /// <summary>
        /// Basic content that is required for the record type
        /// </summary>
        /// <returns>Basic record with initialized values</returns>
        public string BaseContent()
        {
            switch (RecordType)
            {
                case ElvazoPlusLayoutRecordType.Header:
                    // Header and position records carry their kind letter in column 1;
                    // RecordLength must be at least 1 here, or the string constructor throws on
                    // the negative count.
                    return "K" + new string(' ', RecordLength - 1);

                case ElvazoPlusLayoutRecordType.Position:
                    return "P" + new string(' ', RecordLength - 1);

                default:
                    return new string(' ', RecordLength);
            }
        }

        /// <summary>
        /// Anzeige für die ComboBox
        /// </summary>
        /// <returns>string für ComboBox</returns>
        public override string ToString()
        {
            // General sections show only the name; others append the type, e.g. "AUFTRAG_Header,
            // 12 Felder".
            return string.Format(CultureInfo.CurrentUICulture, "{0}{1}, {2} Felder", Name, RecordType == ElvazoPlusLayoutRecordType.General ? "" : "_" + RecordType, Fields.Count);

        }
    }
}

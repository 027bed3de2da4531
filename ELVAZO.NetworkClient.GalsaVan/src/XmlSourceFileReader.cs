using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace ELVAZO.NetworkClient.GalsaVan
{
    /// <summary>
    /// Reader für XML-Quelldatei: jedes Element unter dem Wurzelelement ist ein Satz der gleichnamigen Satzart,
    /// seine Unterelemente mit Text sind die Felder, Unterelemente NAME_P eines Kopfsatzes sind Positionssätze.
    /// </summary>
    internal class XmlSourceFileReader : ISourceFileReader
    {
        /// <summary>
        /// Lesen der Quell-Datei und konvertieren anhand der ElvazoPlus-Definition
        /// </summary>
        /// <param name="sourceFileName">Dateiname der Import-Datei</param>
        /// <param name="configuration">DIASPLUS.TXT Konfiguration</param>
        /// <returns>Array der Import-Daten für ELVAZO-iS</returns>
        public Dictionary<string, SourceContent> ParseFile(string sourceFileName, ElvazoPlusLayoutConfiguration configuration)
        {
            Dictionary<string, SourceContent> contentResult = new Dictionary<string, SourceContent>();

            try
            {
                foreach (XElement recordElement in XDocument.Load(sourceFileName).Root.Elements())
                {
                    string sectionName = recordElement.Name.LocalName;

                    // _K im Elementnamen entfernen
                    if (sectionName.EndsWith("_K", StringComparison.OrdinalIgnoreCase))
                    {
                        sectionName = sectionName.Substring(0, sectionName.Length - 2);
                    }

                    // unbekannte Satzarten werden übersprungen
                    ElvazoPlusLayoutSection headerSection = configuration.LoadSection(sectionName, ElvazoPlusLayoutRecordType.Header);
                    if (headerSection == null)
                        continue;

                    ElvazoPlusLayoutSection posSection = null;
                    if (headerSection.RecordType == ElvazoPlusLayoutRecordType.Header)
                    {
                        posSection = AccdbSourceFileReader.LoadPositionSection(configuration, headerSection);
                    }

                    SourceRecord sourceRecord = new SourceRecord(headerSection.Name);
                    sourceRecord.Type = headerSection.RecordType;

                    if (!contentResult.ContainsKey(sourceRecord.Name))
                    {
                        contentResult.Add(sourceRecord.Name, new SourceContent(sourceRecord.Name));
                    }

                    contentResult[sourceRecord.Name].AddRecord(sourceRecord);

                    foreach (XElement fieldElement in recordElement.Elements())
                    {
                        if (posSection != null && fieldElement.Name.LocalName.Equals(posSection.Name + "_P", StringComparison.OrdinalIgnoreCase))
                        {
                            // add positions section
                            SourceRecord subRecord = new SourceRecord(posSection.Name);
                            subRecord.Type = posSection.RecordType;
                            AddFieldsToRecord(fieldElement, subRecord);
                            sourceRecord.AddSubrecord(subRecord);
                        }
                    }

                    AddFieldsToRecord(recordElement, sourceRecord);
                }
            }
            catch (Exception loadException)
            {
                throw new NotSupportedException(string.Format(CultureInfo.CurrentUICulture, "Die Import-Datei '{0}' kann nicht gelesen werden.", sourceFileName), loadException);
            }

            return contentResult;
        }

        /// <summary>
        /// Unterelemente mit Text als Felder in den Satz übernehmen
        /// </summary>
        /// <param name="recordElement">Element des Satzes</param>
        /// <param name="record">Zu füllender Satz</param>
        private static void AddFieldsToRecord(XElement recordElement, SourceRecord record)
        {
            foreach (XElement fieldElement in recordElement.Elements())
            {
                if (!fieldElement.HasElements)
                {
                    record.AddField(fieldElement.Name.LocalName, fieldElement.Value);
                }
            }
        }
    }
}

/*
 * xUnit tests that run ElvazoPlusFileConverter.ConvertFile on the DIASPLUS.TXT layout and the
 * sample sources from the Data folder. Each test instance writes into its own temporary directory,
 * which Dispose deletes. The written import files are read with Encoding.Default and compared line
 * by line with expected content, and every run uses the fixed creation time and the system name
 * TEST. Further tests check how the layout parser splits header and position sections, how each
 * field type is formatted, and which messages invalid input produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ELVAZO.NetworkClient.GalsaVan;
using Xunit;

namespace ELVAZO.NetworkClient.Tests
{
    public class ElvazoPlusFileConverterTests : IDisposable
    {
        /// <summary>
        /// A fixed time makes the header line predictable: 2024-01-15 15:30:00 appears as
        /// 20240115153000 at its end.
        /// </summary>
        private static readonly DateTime CreationDate = new DateTime(2024, 1, 15, 15, 30, 0);

        /// <summary>
        /// Each file starts with a header line made of the section name padded to ten characters,
        /// the system name TEST and the creation time. In AUFTRAG, each K line is followed by its
        /// own P lines. With BETRAG's two implicit decimals, 0000123450 reads 1234.50 and
        /// -000001235 reads -12.35.
        /// </summary>
        private static readonly Dictionary<string, string[]> ExpectedImportFiles = new Dictionary<string, string[]>
        {
            ["AUFTRAG"] = new[]
            {
                "AUFTRAG   ELVAZO-iS DatenimporTEST                20240115153000",
                "K4711    202401150000123450",
                "PA-100     00003",
                "PB-200     00012",
                "K4712    20240116-000001235",
                "PC-300     00001",
            },
            ["KUNDE"] = new[]
            {
                "KUNDE     ELVAZO-iS DatenimporTEST                20240115153000",
                "001001Mustermann GmbH",
                "001002Beispiel Handelsgese",
            },
        };

        /// <summary>
        /// A GUID in the name gives each instance a fresh directory, so files from one test never
        /// turn up in another.
        /// </summary>
        private readonly string targetDir = Path.Combine(Path.GetTempPath(), "galsavan-" + Guid.NewGuid().ToString("N"));

        public ElvazoPlusFileConverterTests()
        {
            Directory.CreateDirectory(targetDir);
        }

        public void Dispose()
        {
            // The directory is deleted recursively, which removes both the import files and any
            // sources written by WriteSource.
            Directory.Delete(targetDir, true);
        }

        private static string DataFile(string name)
        {
            // The sample files must be copied into a Data folder beside the test assembly.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        private static string[] Layout
        {
            get
            {
                return File.ReadAllLines(DataFile("DIASPLUS.TXT"));
            }
        }

        private string[] Convert(string[] layout, string sourceFile)
        {
            return ElvazoPlusFileConverter.ConvertFile(layout, sourceFile, targetDir, "TEST", CreationDate);
        }

        private string WriteSource(string name, params string[] lines)
        {
            string path = Path.Combine(targetDir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// With params, the xml, xlsx and accdb cases can expect two sections. The converter must
        /// return the section names in exactly this order.
        /// </summary>
        [Theory]
        [InlineData("auftrag.csv", "AUFTRAG")]
        [InlineData("kunde.csv", "KUNDE")]
        [InlineData("import.xml", "AUFTRAG", "KUNDE")]
        [InlineData("import.xlsx", "AUFTRAG", "KUNDE")]
        [InlineData("import.accdb", "AUFTRAG", "KUNDE")]
        public void ConvertFile_WritesOneImportFilePerSection(string sourceFile, params string[] sections)
        {
            string[] importFiles = Convert(Layout, DataFile(sourceFile));

            Assert.Equal(sections, importFiles);
            foreach (string section in sections)
            {
                Assert.Equal(ExpectedImportFiles[section], File.ReadAllLines(Path.Combine(targetDir, section), Encoding.Default));
            }
        }

        [Fact]
        public void ParseConfiguration_SplitsHeaderAndPositionAndReadsFieldTypes()
        {
            ElvazoPlusLayoutConfiguration configuration = new ElvazoPlusLayoutConfiguration();

            // A blank line is put before the layout, and the parse must still succeed. Looking up
            // "auftrag" in lower case checks that section names are matched without regard to
            // case.
            Assert.True(configuration.ParseConfiguration(new[] { "" }.Concat(Layout).ToArray()));

            ElvazoPlusLayoutSection header = configuration.LoadSection("AUFTRAG", ElvazoPlusLayoutRecordType.Header);
            ElvazoPlusLayoutSection position = configuration.LoadSection("auftrag", ElvazoPlusLayoutRecordType.Position);
            Assert.Equal(ElvazoPlusLayoutRecordType.Header, header.RecordType);
            Assert.Equal(ElvazoPlusLayoutRecordType.Position, position.RecordType);
            Assert.Equal(40, header.RecordLength);
            Assert.Equal(30, position.RecordLength);
            Assert.Equal(new[] { "NUMMER", "DATUM", "BETRAG" }, header.Fields.Select(x => x.Name));
            Assert.Equal(new[] { "ARTIKEL", "MENGE" }, position.Fields.Select(x => x.Name));
            Assert.Equal(ElvazoPlusLayoutFieldType.Alpha, header.Field("NUMMER").Type);
            Assert.Equal(ElvazoPlusLayoutFieldType.Date, header.Field("DATUM").Type);
            Assert.Equal(ElvazoPlusLayoutFieldType.Numeric, header.Field("BETRAG").Type);
            Assert.Equal(2, header.Field("BETRAG").Decimals);
            Assert.Equal(10, header.Field("BETRAG").Length);
            Assert.Equal(ElvazoPlusLayoutRecordType.General, configuration.LoadSection("KUNDE", ElvazoPlusLayoutRecordType.Header).RecordType);
        }

        [Fact]
        public void ConvertFile_FormatsFieldsByType()
        {
            // DATUM takes positions 1 to 8 as a date, BETRAG takes 9 to 14 (length 6) as a number
            // with 1 decimal, and TEXT takes 15 to 18 as text. In the first row, "unbekannt"
            // becomes eight blanks, -0.05 rounds away from zero to -0.1 and gives -00001, and
            // ABCDEFG is cut to ABCD.
            string[] layout =
            {
                "[FELDER]",
                "Dfilerec                        30",
                "D DATUM                   1      8  D",
                "D BETRAG                  9     14  1",
                "D TEXT                   15     18  A",
            };
            string source = WriteSource("felder.csv", "FELDER", "DATUM;BETRAG;TEXT", "unbekannt;-0.05;ABCDEFG", "20241231;;AB");

            Convert(layout, source);

            Assert.Equal(new[] { "FELDER    ELVAZO-iS DatenimporTEST                20240115153000", "        -00001ABCD", "20241231      AB" },
                File.ReadAllLines(Path.Combine(targetDir, "FELDER"), Encoding.Default));

            // "zwölf" is not a number, and 123456 with one implied decimal needs the 7 digits of
            // 1234560 in a 6-character field. Both must fail with the same message, which names
            // the field, type, position and length.
            foreach (string betrag in new[] { "zwölf", "123456" })
            {
                source = WriteSource("felder.csv", "FELDER", "DATUM;BETRAG;TEXT", ";" + betrag + ";");
                NotSupportedException exception = Assert.Throws<NotSupportedException>(() => Convert(layout, source));
                Assert.Equal("Fehler beim Formatieren von Feld BETRAG - Numeric, Position 9, Länge 6. Wert: '" + betrag + "'", exception.Message);
            }
        }

        [Fact]
        public void ConvertFile_RejectsWhatItCannotRead()
        {
            // Four cases must be rejected: an unknown extension, a layout without any section, a
            // section the layout does not define, and broken XML.
            Assert.Contains("Dateityp 'TXT' wird nicht unterstützt", Assert.Throws<NotSupportedException>(() => Convert(Layout, WriteSource("import.txt", "AUFTRAG"))).Message);
            Assert.Contains("'DIASPLUS.TXT' kann nicht gelesen werden", Assert.Throws<NotSupportedException>(() => Convert(new[] { "* leer" }, DataFile("kunde.csv"))).Message);
            Assert.Contains("enthält keine verarbeitbaren Daten", Assert.Throws<NotSupportedException>(() => Convert(Layout, WriteSource("rechnung.csv", "RECHNUNG", "NUMMER", "1"))).Message);
            Assert.Contains("kann nicht gelesen werden", Assert.Throws<NotSupportedException>(() => Convert(Layout, WriteSource("kaputt.xml", "<Import>"))).Message);

            // Layout nur mit dem Kopfsatz AUFTRAG, ohne Positionssatz
            NotSupportedException noPositions = Assert.Throws<NotSupportedException>(() => Convert(Layout.Take(6).ToArray(), DataFile("import.accdb")));
            Assert.Contains("kann nicht gelesen werden", noPositions.Message);
            // The outer message only says the file cannot be read; the actual reason is in the
            // inner exception.
            Assert.Contains("kein Positionssatz definiert", noPositions.InnerException.Message);
        }
    }
}

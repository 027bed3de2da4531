// Platzhalter (Stand-in) für den Microsoft ACE OLE DB Provider, den Mono nicht implementiert ("OleDb is not implemented").
// Nur die Typen und Member aus System.Data.OleDb, die AccdbSourceFileReader, XlsSourceFileReader und
// ElvazoPlusFileConverter.FindOleDBAceProvider aufrufen. Wird nur außerhalb von Windows in die GalsaVan-Bibliothek
// übersetzt; unter Windows gilt der echte Provider.
// - Eine Data Source auf .xlsx wird mit ExcelDataReader gelesen: jedes Tabellenblatt ist die Tabelle NAME$, Zeile 1 gibt
//   die Spaltennamen, leere Zellen sind DBNull.
// - Jede andere Data Source ist eine Access-Datenbank als DataSet-XML-Datei (DataSet.ReadXml).
// - Befehle: SELECT * FROM [Tabelle], optional WHERE Spalte=@Parameter (als Text verglichen).
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace System.Data.OleDb
{
    internal enum OleDbType
    {
        VarChar = 200
    }

    internal static class OleDbEnumerator
    {
        public static OleDbDataReader GetRootEnumerator()
        {
            // The real enumerator lists the OLE DB providers installed on the machine, with
            // several more columns. This stub always reports only the ACE provider and only its
            // SOURCES_NAME.
            DataTable providers = new DataTable();
            providers.Columns.Add("SOURCES_NAME");
            providers.Rows.Add("Microsoft.ACE.OLEDB.12.0");
            return new OleDbDataReader(providers);
        }
    }

    internal sealed class OleDbConnection : IDisposable
    {
        private readonly string dataSource;
        private DataSet database;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            dataSource = (string)builder["Data Source"];
        }

        public void Open()
        {
            if (dataSource.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                database = ReadWorkbook(dataSource);
            }
            else
            {
                database = new DataSet();
                database.ReadXml(dataSource);
            }
        }

        public DataTable GetSchema(string collectionName)
        {
            // The collection name is ignored and only TABLE_NAME is filled. The real
            // GetSchema("Tables") also returns catalog, schema and type columns and can list
            // system tables.
            DataTable tables = new DataTable(collectionName);
            tables.Columns.Add("TABLE_NAME");
            foreach (DataTable table in database.Tables)
            {
                tables.Rows.Add(table.TableName);
            }
            return tables;
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(database);
        }

        public void Close()
        {
            database = null;
        }

        public void Dispose()
        {
            Close();
        }

        private static DataSet ReadWorkbook(string fileName)
        {
            DataSet workbook = new DataSet();

            using (FileStream stream = File.OpenRead(fileName))
            using (IExcelDataReader excel = ExcelReaderFactory.CreateOpenXmlReader(stream))
            {
                do
                {
                    DataTable sheet = workbook.Tables.Add(excel.Name + "$");

                    // Zeile 1 enthält die Spaltennamen
                    if (excel.Read())
                    {
                        for (int i = 0; i < excel.FieldCount; i++)
                        {
                            sheet.Columns.Add(Convert.ToString(excel.GetValue(i), CultureInfo.InvariantCulture), typeof(object));
                        }
                    }

                    while (excel.Read())
                    {
                        object[] values = new object[sheet.Columns.Count];
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = excel.GetValue(i) ?? DBNull.Value;
                        }
                        sheet.Rows.Add(values);
                    }
                }
                while (excel.NextResult());
            }

            return workbook;
        }
    }

    internal sealed class OleDbCommand : IDisposable
    {
        private static readonly Regex SelectCommand = new Regex(@"^SELECT \* FROM \[(?<table>[^\]]+)\](?: WHERE (?<column>\w+)=(?<parameter>@\w+))?$", RegexOptions.IgnoreCase);

        private readonly DataSet database;
        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        internal OleDbCommand(DataSet database)
        {
            this.database = database;
        }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters
        {
            get
            {
                return parameters;
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            Match select = SelectCommand.Match(CommandText);
            if (!select.Success)
            {
                throw new NotSupportedException(string.Format(CultureInfo.CurrentUICulture, "Der Befehl '{0}' wird nicht unterstützt.", CommandText));
            }

            DataTable table = database.Tables[select.Groups["table"].Value];
            if (table == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentUICulture, "Die Tabelle '{0}' ist nicht vorhanden.", select.Groups["table"].Value));
            }

            if (select.Groups["column"].Success)
            {
                // This stub finds the parameter by its name. The real OleDb provider binds
                // parameters by their position in the collection and ignores their names.
                string value = Convert.ToString(parameters[select.Groups["parameter"].Value].Value, CultureInfo.InvariantCulture);
                DataTable rows = table.Clone();
                foreach (DataRow row in table.Rows)
                {
                    if (Convert.ToString(row[select.Groups["column"].Value], CultureInfo.InvariantCulture) == value)
                    {
                        rows.ImportRow(row);
                    }
                }
                table = rows;
            }

            return new OleDbDataReader(table);
        }

        public void Dispose()
        {
        }
    }

    internal sealed class OleDbParameterCollection
    {
        private readonly Dictionary<string, OleDbParameter> parameters = new Dictionary<string, OleDbParameter>(StringComparer.OrdinalIgnoreCase);

        public OleDbParameter this[string parameterName]
        {
            get
            {
                return parameters[parameterName];
            }
        }

        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            OleDbParameter parameter = new OleDbParameter();
            // The type is ignored, and a second Add with the same name replaces the earlier
            // parameter, where the real collection appends another one.
            parameters[parameterName] = parameter;
            return parameter;
        }
    }

    internal sealed class OleDbParameter
    {
        public object Value { get; set; }
    }

    internal sealed class OleDbDataReader : IDisposable
    {
        private readonly DataTableReader reader;

        internal OleDbDataReader(DataTable table)
        {
            reader = table.CreateDataReader();
        }

        public int FieldCount
        {
            get
            {
                return reader.FieldCount;
            }
        }

        public bool IsClosed
        {
            get
            {
                return reader.IsClosed;
            }
        }

        public object this[int ordinal]
        {
            get
            {
                return reader[ordinal];
            }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public string GetName(int ordinal)
        {
            return reader.GetName(ordinal);
        }

        public bool IsDBNull(int ordinal)
        {
            return reader.IsDBNull(ordinal);
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}

// Stand-in for the rental system's database behind the COM business libraries: one in-memory
// DataSet that every COM stand-in in stubs/ shares, seeded at start from BackOfficeData.xml.
// Saves go into it and later calls read them back while the service runs.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using ADODB;

namespace BackOffice
{
    public static class BackOfficeStore
    {
        public const short CallOk = 0;
        public const short CallError = 1;
        public static readonly object Sync = new object();
        private static readonly DataSet _data = Load();

        // Reservations the OTA engine stand-in keeps, by unique id.
        public static readonly Dictionary<string, mivoRia.OTATransport> Reservations = new Dictionary<string, mivoRia.OTATransport>();

        private static DataSet Load()
        {
            string folder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            DataSet data = new DataSet();
            data.ReadXml(Path.Combine(folder, "BackOfficeData.xml"), XmlReadMode.ReadSchema);
            return data;
        }

        public static DataTable Table(string name) => _data.Tables[name];

        /// <summary>A recordset over copies of the rows of a store table that fit the filter.</summary>
        public static Recordset Select(string tableName, string filter, string sort = "")
        {
            DataTable table = _data.Tables[tableName];
            DataTable copy = table.Clone();
            foreach (DataRow row in table.Select(filter, sort))
                copy.ImportRow(row);
            return new RecordsetClass(copy);
        }

        /// <summary>An empty recordset; columns are given as "Name:type", type one of i s d m f b t or s + size.</summary>
        public static Recordset Structure(string columns)
        {
            DataTable table = new DataTable();
            foreach (string column in columns.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = column.Split(':');
                Type type;
                switch (parts[1][0])
                {
                    case 'i': type = typeof(int); break;
                    case 'd': type = typeof(DateTime); break;
                    case 'm': type = typeof(decimal); break;
                    case 'f': type = typeof(double); break;
                    case 'b': type = typeof(bool); break;
                    case 't': type = typeof(byte[]); break;
                    default: type = typeof(string); break;
                }
                DataColumn dataColumn = table.Columns.Add(parts[0], type);
                if (type == typeof(string) && parts[1].Length > 1)
                    dataColumn.MaxLength = int.Parse(parts[1].Substring(1));
            }
            return new RecordsetClass(table);
        }

        /// <summary>The rows of a recordset, whatever filter it had.</summary>
        public static IEnumerable<DataRow> Rows(Recordset recordset)
        {
            return recordset == null ? Enumerable.Empty<DataRow>() : ((RecordsetClass)recordset).Table.Rows.Cast<DataRow>();
        }

        /// <summary>A value as a quoted string literal for a filter.</summary>
        public static string Quoted(object value)
        {
            return "'" + Convert.ToString(value).Replace("'", "''") + "'";
        }

        public static int NextId(string tableName, string column)
        {
            DataTable table = _data.Tables[tableName];
            return table.Rows.Count == 0 ? 1 : table.Rows.Cast<DataRow>().Max(r => Convert.ToInt32(r[column])) + 1;
        }

        public static byte[] NewTimestamp()
        {
            return BitConverter.GetBytes(DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// Applies one transport row to a store table by its TranType: "I" inserts with a new id,
        /// "U" updates the row with that id, "D" deletes it, "" leaves it as it is. Columns are matched by name; the ones
        /// in <paramref name="renamed"/> are "transportName=storeName". Returns the stored row, or
        /// null when the row to update or delete is not in the store.
        /// </summary>
        public static DataRow Apply(string tableName, string keyColumn, DataRow source, string userName, params string[] renamed)
        {
            DataTable table = _data.Tables[tableName];
            string tranType = source.Table.Columns.Contains("TranType") ? Convert.ToString(source["TranType"]) : "U";
            Dictionary<string, string> names = renamed.Select(r => r.Split('=')).ToDictionary(r => r[0], r => r[1], StringComparer.OrdinalIgnoreCase);
            DataRow target;

            if (tranType == "I")
            {
                target = table.NewRow();
                target[keyColumn] = NextId(tableName, keyColumn);
                table.Rows.Add(target);
            }
            else
            {
                int id = Convert.ToInt32(source[keyColumn]);
                DataRow[] matches = table.Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r[keyColumn]) == id).ToArray();
                target = matches.FirstOrDefault();
                if (target == null || tranType == "")
                    return target;
                if (tranType == "D")
                {
                    foreach (DataRow match in matches)
                        table.Rows.Remove(match);
                    return target;
                }
            }

            foreach (DataColumn column in source.Table.Columns)
            {
                string name = names.TryGetValue(column.ColumnName, out string storeName) ? storeName : column.ColumnName;
                if (string.Equals(name, keyColumn, StringComparison.OrdinalIgnoreCase) || !table.Columns.Contains(name) || source.IsNull(column))
                    continue;
                if (table.Columns[name].DataType == typeof(byte[]) || (source[column] is string text && text.Length == 0 && table.Columns[name].DataType != typeof(string)))
                    continue;
                target[name] = source[column];
            }
            if (table.Columns.Contains("Timestamp"))
                target["Timestamp"] = NewTimestamp();
            foreach (string column in new[] { "UpdatedBy", "LastUpdatedBy" })
                if (table.Columns.Contains(column) && userName != null)
                    target[column] = userName;
            if (table.Columns.Contains("DateLastUpdated"))
                target["DateLastUpdated"] = DateTime.Now;
            return target;
        }
    }
}

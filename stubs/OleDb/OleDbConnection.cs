// Stand-in for System.Data.OleDb.OleDbConnection (the Access/Jet engine is not to be had on Linux;
// Mono throws): opens the connection string's Data Source as a SQLite database through
// Mono.Data.Sqlite and answers GetOleDbSchemaTable (Tables, Columns, Primary_Keys,
// Constraint_Column_Usage) from SQLite's own schema, with OLE DB's column names and type codes.
using System;
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        // OLE DB DATA_TYPE codes and DBCOLUMNFLAGS bits.
        private const int DBTYPE_I4 = 3, DBTYPE_R4 = 4, DBTYPE_R8 = 5, DBTYPE_CY = 6, DBTYPE_DATE = 7, DBTYPE_BOOL = 11, DBTYPE_WSTR = 130;
        private const long MAYDEFER = 0x2, WRITEUNKNOWN = 0x8, ISFIXEDLENGTH = 0x10, ISNULLABLE = 0x20, MAYBENULL = 0x40, ISLONG = 0x80;

        private string m_ConnectionString = "";
        internal SqliteConnection SqlConnection;

        public string ConnectionString
        {
            get { return m_ConnectionString; }
            // Any string is kept here and only its Data Source is read later; the real
            // OleDbConnection parses the string when it is set and throws ArgumentException when
            // it is malformed or names no Provider.
            set { m_ConnectionString = value == null ? "" : value; }
        }

        /// <summary>
        /// Opens the file named by Data Source; like Jet, a missing file is an error.
        /// </summary>
        public void Open()
        {
            string DataSource = null;
            foreach (string Part in m_ConnectionString.Split(';'))
            {
                int Position = Part.IndexOf('=');
                if (Position > 0 && string.Compare(Part.Substring(0, Position).Trim(), "Data Source", true) == 0)
                    DataSource = Part.Substring(Position + 1).Trim().Trim('"');
            }

            if (DataSource == null || DataSource == "")
                throw new InvalidOperationException("The connection string names no Data Source.");

            SqliteConnectionStringBuilder Builder = new SqliteConnectionStringBuilder();
            Builder.DataSource = DataSource;
            Builder.FailIfMissing = true;
            // An open connection is replaced here without an error, where the real Open throws
            // InvalidOperationException on a connection that is already open.
            SqlConnection = new SqliteConnection(Builder.ToString());
            SqlConnection.Open();
        }

        public void Close()
        {
            if (SqlConnection != null)
            {
                SqlConnection.Dispose();
                SqlConnection = null;
            }
        }

        /// <summary>
        /// Each schema table starts with TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, so restriction i
        /// filters column i, as in OLE DB.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid Schema, object[] Restrictions)
        {
            if (SqlConnection == null)
                throw new InvalidOperationException("The connection is not open.");

            // Only these few columns are given, while the OLE DB rowsets carry more, for example
            // ORDINAL_POSITION among Columns, PK_NAME among Primary_Keys and CONSTRAINT_NAME among
            // Constraint_Column_Usage.
            DataTable Result = new DataTable();
            Result.Columns.Add("TABLE_CATALOG");
            Result.Columns.Add("TABLE_SCHEMA");
            Result.Columns.Add("TABLE_NAME");
            Result.Columns.Add(Schema == OleDbSchemaGuid.Tables ? "TABLE_TYPE" : "COLUMN_NAME");

            if (Schema == OleDbSchemaGuid.Columns)
            {
                Result.Columns.Add("COLUMN_DEFAULT");
                Result.Columns.Add("COLUMN_FLAGS", typeof(long));
                Result.Columns.Add("IS_NULLABLE", typeof(bool));
                Result.Columns.Add("DATA_TYPE", typeof(int));
                Result.Columns.Add("CHARACTER_MAXIMUM_LENGTH", typeof(long));
            }
            else if (Schema != OleDbSchemaGuid.Tables && Schema != OleDbSchemaGuid.Primary_Keys && Schema != OleDbSchemaGuid.Constraint_Column_Usage)
                throw new ArgumentException("Schema rowset not supported.");

            foreach (DataRow Table in Query("SELECT name, type, sql FROM sqlite_master WHERE type IN ('table', 'view') ORDER BY name").Rows)
            {
                string TableName = Table["name"].ToString();

                if (Schema == OleDbSchemaGuid.Tables)
                {
                    string TableType = Table["type"].ToString() == "view" ? "VIEW" : (TableName.StartsWith("sqlite_") ? "SYSTEM TABLE" : "TABLE");
                    AddRow(Result, Restrictions, null, null, TableName, TableType);
                    continue;
                }

                Boolean HasAutoIncrement = Regex.IsMatch(Table["sql"].ToString(), @"\bAUTOINCREMENT\b", RegexOptions.IgnoreCase);

                foreach (DataRow Column in Query(string.Format("PRAGMA table_info(\"{0}\")", TableName)).Rows)
                {
                    string ColumnName = Column["name"].ToString();
                    Boolean IsKey = Convert.ToInt32(Column["pk"]) > 0;

                    if (Schema == OleDbSchemaGuid.Columns)
                        AddColumnRow(Result, Restrictions, TableName, Column, IsKey, HasAutoIncrement);
                    else if (IsKey)
                        AddRow(Result, Restrictions, null, null, TableName, ColumnName);
                }

                // Unique constraints, and the unique indexes that stand for them on added columns, name
                // their columns too (the key columns are listed above).
                if (Schema == OleDbSchemaGuid.Constraint_Column_Usage)
                {
                    foreach (DataRow Index in Query(string.Format("PRAGMA index_list(\"{0}\")", TableName)).Rows)
                    {
                        if (Index["origin"].ToString() == "pk" || Convert.ToInt32(Index["unique"]) == 0)
                            continue;

                        foreach (DataRow IndexColumn in Query(string.Format("PRAGMA index_info(\"{0}\")", Index["name"])).Rows)
                            AddRow(Result, Restrictions, null, null, TableName, IndexColumn["name"].ToString());
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Maps a SQLite declared type back to the Jet type it was written as.
        /// </summary>
        private void AddColumnRow(DataTable Result, object[] Restrictions, string TableName, DataRow Column, Boolean IsKey, Boolean HasAutoIncrement)
        {
            string Type = Column["type"].ToString().ToUpper().Trim();
            Boolean Nullable = Convert.ToInt32(Column["notnull"]) == 0 && !IsKey;
            Match Size = Regex.Match(Type, @"\(\s*(\d+)");
            object Length = DBNull.Value;
            int DataType = DBTYPE_WSTR;
            long Flags = MAYDEFER | WRITEUNKNOWN | ISFIXEDLENGTH;

            if (Type == "COUNTER" || (Type == "INTEGER" && IsKey && HasAutoIncrement))
            {
                DataType = DBTYPE_I4;
                Nullable = false;
                Flags |= MAYBENULL;
            }
            else if (Type.StartsWith("INT") || (Type.StartsWith("LONG") && !Type.StartsWith("LONGTEXT")))
                DataType = DBTYPE_I4;
            else if (Type.StartsWith("SINGLE"))
                DataType = DBTYPE_R4;
            else if (Type.StartsWith("CURRENCY") || Type.StartsWith("MONEY"))
                DataType = DBTYPE_CY;
            else if (Type.StartsWith("DOUBLE") || Type.StartsWith("FLOAT") || Type.StartsWith("REAL"))
                DataType = DBTYPE_R8;
            else if (Type.StartsWith("DATE") || Type.StartsWith("TIME"))
                DataType = DBTYPE_DATE;
            else if (Type.StartsWith("BIT") || Type.StartsWith("BOOL") || Type.StartsWith("YESNO"))
                DataType = DBTYPE_BOOL;
            else if (Type.StartsWith("LONGTEXT") || Type.StartsWith("MEMO") || (Type.StartsWith("TEXT") && !Size.Success))
            {
                Flags = MAYDEFER | WRITEUNKNOWN | ISLONG;
                Length = 0L;
            }
            else
            {
                Flags = MAYDEFER | WRITEUNKNOWN;
                Length = Size.Success ? Convert.ToInt64(Size.Groups[1].Value) : 255L;
            }

            if (Nullable)
                Flags |= ISNULLABLE | MAYBENULL;

            AddRow(Result, Restrictions, null, null, TableName, Column["name"].ToString(), Column["dflt_value"], Flags, Nullable, DataType, Length);
        }

        private static void AddRow(DataTable Result, object[] Restrictions, params object[] Values)
        {
            for (int i = 0; Restrictions != null && i < Restrictions.Length && i < Values.Length; i++)
            {
                if (Restrictions[i] != null && string.Compare(Restrictions[i].ToString(), Convert.ToString(Values[i]), true) != 0)
                    return;
            }

            Result.Rows.Add(Values);
        }

        private DataTable Query(string SQL)
        {
            DataTable Result = new DataTable();
            using (SqliteCommand Command = SqlConnection.CreateCommand())
            {
                Command.CommandText = SQL;
                using (SqliteDataReader Reader = Command.ExecuteReader())
                    Result.Load(Reader);
            }
            return Result;
        }
    }
}

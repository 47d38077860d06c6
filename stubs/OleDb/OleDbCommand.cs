// Stand-in for System.Data.OleDb.OleDbCommand and OleDbDataReader (the Access/Jet engine is not to
// be had on Linux; Mono throws): runs the Jet SQL on the connection's SQLite database through
// Mono.Data.Sqlite, mapping what SQLite words otherwise (AUTOINCREMENT, UNIQUE in ADD COLUMN).
using System;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbCommand
    {
        private static Regex AutoIncrementType = new Regex(@"(?<!PRIMARY\s+KEY\s+)\bAUTOINCREMENT\b", RegexOptions.IgnoreCase);

        private OleDbConnection m_Connection;
        private string m_CommandText = "";

        public OleDbConnection Connection
        {
            get { return m_Connection; }
            set { m_Connection = value; }
        }

        public string CommandText
        {
            get { return m_CommandText; }
            set { m_CommandText = value; }
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand Command = CreateCommand())
                return Command.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(CreateCommand().ExecuteReader());
        }

        private SqliteCommand CreateCommand()
        {
            if (m_Connection == null || m_Connection.SqlConnection == null)
                throw new InvalidOperationException("The connection is not open.");

            SqliteCommand Command = m_Connection.SqlConnection.CreateCommand();
            Command.CommandText = MapSQL(m_CommandText);
            return Command;
        }

        /// <summary>
        /// A Jet AUTOINCREMENT column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT in a CREATE
        /// TABLE that has no key of its own; elsewhere (ALTER TABLE ADD COLUMN cannot add a key in
        /// SQLite) it becomes Jet's synonym COUNTER, which the schema reads back as autoincrement.
        /// SQLite's ADD COLUMN takes no UNIQUE (added as the unique index ux_table_column, dropped
        /// again with the column) and no NOT NULL without a DEFAULT (the column is added nullable).
        /// </summary>
        private static string MapSQL(string SQL)
        {
            if (Regex.IsMatch(SQL, @"^\s*CREATE\s+TABLE\b", RegexOptions.IgnoreCase) && !Regex.IsMatch(SQL, @"PRIMARY\s+KEY", RegexOptions.IgnoreCase))
                return AutoIncrementType.Replace(SQL, "INTEGER PRIMARY KEY AUTOINCREMENT", 1);

            SQL = AutoIncrementType.Replace(SQL, "COUNTER");

            Match Alter = Regex.Match(SQL, @"^\s*ALTER\s+TABLE\s+(\w+)\s+(ADD|DROP)\s+COLUMN\s+(\w+)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!Alter.Success)
                return SQL;

            string Table = Alter.Groups[1].Value, Column = Alter.Groups[3].Value, Definition = Alter.Groups[4].Value;
            string Index = string.Format("ux_{0}_{1}", Table, Column);

            if (string.Compare(Alter.Groups[2].Value, "DROP", true) == 0)
                return string.Format("DROP INDEX IF EXISTS {0}; {1}", Index, SQL);

            if (!Regex.IsMatch(Definition, @"\bDEFAULT\b", RegexOptions.IgnoreCase))
                Definition = Regex.Replace(Definition, @"\s+NOT\s+NULL\b", "", RegexOptions.IgnoreCase);

            SQL = string.Format("ALTER TABLE {0} ADD COLUMN {1}{2}", Table, Column, Regex.Replace(Definition, @"\s+UNIQUE\b", "", RegexOptions.IgnoreCase));
            if (Regex.IsMatch(Definition, @"\bUNIQUE\b", RegexOptions.IgnoreCase))
                SQL += string.Format("; CREATE UNIQUE INDEX {0} ON {1} ({2})", Index, Table, Column);

            return SQL;
        }
    }

    public class OleDbDataReader
    {
        private SqliteDataReader m_Reader;

        internal OleDbDataReader(SqliteDataReader Reader)
        {
            m_Reader = Reader;
        }

        public bool Read()
        {
            return m_Reader.Read();
        }

        public int GetInt32(int Ordinal)
        {
            return Convert.ToInt32(m_Reader.GetValue(Ordinal));
        }
    }
}

/*
 * Defines the shared steps for editing a database schema through SQL kept in a versioned script
 * file. A subclass supplies the schema readers, the statement runner and the SQL generator.
 * StartReadData loads tables, then columns, then the stored version. SaveSQL turns pending
 * in-memory edits into statements, runs them, appends them as V-prefixed lines and raises the
 * stored version, while LoadSQL replays every file version above the stored one. GetSQLVersion
 * refreshes the shared Version field before each save or load.
 */
using System;
using System.Collections;

namespace ManageDatabase
{
    public abstract class ASQLDatabase : AFileManagement
    {
        public int Version = 0;
        public string DataConnectionString;
        public ArrayList DataTypeList;
        public ArrayList TableList;
        /// <summary>
        /// Maps each table name to a Hashtable of column name to that column's property Hashtable.
        /// </summary>
        public Hashtable Table_ColumnLists;
        /// <summary>
        /// Pending edits per table name, consumed by GenerateSQL when SQL is saved.
        /// </summary>
        public Hashtable Temp_ManageData;
        protected ArrayList BaseColumnData;

        protected abstract void GetTableList();
        protected abstract void GetColumns();
        protected abstract void GetSQLVersion();
        protected abstract void UpdateSQLVersion(int NewVersion);
        protected abstract Boolean QueryTable(string Query);
        protected abstract ArrayList GenerateSQL();
        public abstract Hashtable GetDataInfo(Hashtable ColumnData);
        public abstract Hashtable CheckDataType(int Type);
        public abstract Boolean AddNewTable(string TableName);
        public abstract Boolean DeleteTable(string TableName);
        public abstract Boolean AddNewColumn(string TableName, Hashtable NewData);
        public abstract Boolean DeleteColumn(string TableName, string ColumnName);

        public ASQLDatabase(string DataConnectionString)
        {
            this.DataConnectionString = DataConnectionString;
        }

        public void StartReadData()
        {
            // GetColumns walks TableList, so the table list must be read first.
            GetTableList();
            GetColumns();
            GetSQLVersion();
        }

        public void SaveSQL(string FilePath)
        {
            GetSQLVersion();
            ArrayList SQLList = GenerateSQL();
            if (null != SQLList && SQLList.Count > 0)
            {
                // Every statement of one save shares the next version; with a stored version of 4
                // and two statements, both lines are written with the prefix V5:.
                Version++;
                Boolean Successful = true;
                ArrayList Temp_List = new ArrayList();

                foreach (string SQLContent in SQLList)
                {
                    string Temp = string.Format("V{0}:{1}", Version, SQLContent);
                    Temp_List.Add(Temp);

                    if (!QueryTable(SQLContent))
                    {
                        Successful = false;
                        // The first failing statement stops the run and restores the version, and
                        // nothing is written to the file.
                        Version--;
                        break;
                    }
                }

                // The version is stored only once its statements are in the file, so a replay can
                // reproduce it; a file that cannot be written rolls the version back as above.
                if (Successful)
                {
                    if (WriteFile(FilePath, Temp_List, true))
                        UpdateSQLVersion(Version);
                    else
                        Version--;
                }
            }
        }

        public void LoadSQL(string FilePath)
        {
            GetSQLVersion();
            ArrayList Versions = ReadFile(FilePath);
            if (null != Versions)
            {
                int SQLVersion = Version + 1;
                Hashtable SQLGroups = GroupSQLVersion(Versions);
                if (null != SQLGroups)
                {
                    // The upper bound is the highest version in the file (not the group count, which
                    // a V0 group or a file of later versions alone throws off); the stored version
                    // is never lowered.
                    int LastVersion = Version;
                    foreach (int GroupVersion in SQLGroups.Keys)
                        if (GroupVersion > LastVersion)
                            LastVersion = GroupVersion;

                    // Only versions above the stored one run. With stored version 2 and file
                    // versions 1 to 4, groups 3 and 4 run and 4 is stored. A failing statement is
                    // reported and the rest still run.
                    for (int i = SQLVersion; i <= LastVersion; i++)
                    {
                        // A version absent from the file gives a null group and is skipped.
                        ArrayList SQLList = (ArrayList)SQLGroups[i];
                        if (null != SQLList)
                        {
                            foreach (string SQLContent in SQLList)
                            {
                                if (!QueryTable(SQLContent))
                                    Console.WriteLine("Update Table fail.");
                            }
                        }
                    }
                    UpdateSQLVersion(LastVersion);
                }
            }
        }

        private Hashtable GroupSQLVersion(ArrayList DataList)
        {
            Hashtable Data = new Hashtable();
            foreach (string SQLRow in DataList)
            {
                // The row is split on every colon, but only the first piece is used, as the
                // version tag; the SQL is cut from the row after that first colon, so colons
                // inside the statement survive.
                string[] words = SQLRow.Split(new char[] { ':' });
                if (words.Length >= 2)
                {
                    int Version = 0;
                    try
                    {
                        // A tag that does not parse leaves version 0, so such rows land in the V0
                        // group, which is replayed only when the stored version is below 0.
                        Version = Convert.ToInt32(words[0].Replace("V", ""));
                    }
                    catch
                    {

                    }

                    //Group of data
                    if (Data[Version] == null)
                        Data.Add(Version, new ArrayList());

                    ArrayList ExecSQL = (ArrayList)Data[Version];

                    //SQL data
                    int DataPosition = words[0].Length + 1;  //V0:"Insert into tb_SQLVersion (Version) Values ('0')" -> V0: is remove
                    string SQL = SQLRow.Substring(DataPosition, SQLRow.Length - DataPosition);

                    ExecSQL.Add(SQL);
                }
            }

            return Data;
        }

        /// <summary>
        /// Get database
        /// </summary>
        public static ASQLDatabase GetDatabase(string Database, string ConnectionString)
        {
            // Only the exact lowercase name "access" yields a database; any other name, or null,
            // gives null.
            if (null == Database)
                return null;
            else if (Database == "access")
            {
                return new ManageData_Access(ConnectionString);
            }

            return null;
        }
    }
}

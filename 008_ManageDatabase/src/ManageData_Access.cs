/*
 * Implements the schema editor for an Access database over OLE DB. Schema rowsets fill TableList
 * and Table_ColumnLists. Each column is stored as a Hashtable of schema fields plus PRIMARY_KEY
 * and UNIQUE flags, with its DATA_TYPE converted to an AsDataType index. The Add and Delete
 * methods edit those in-memory tables and record each change in Temp_ManageData, cancelling an add
 * when the same item is deleted before saving. GenerateSQL then turns the recorded changes into
 * CREATE, DROP and ALTER statements, and QueryTable runs each one on a connection opened and
 * closed per call.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;

namespace ManageDatabase
{
    public class ManageData_Access : ASQLDatabase
    {
        /// <summary>
        /// The values are the indexes that column data stores in DATA_TYPE and that callers pass as
        /// a data type; they match the positions of the names in DataTypeList.
        /// </summary>
        enum AsDataType
        {
            TEXT = 0,
            MEMO = 1,
            INT = 2,
            DOUBLE = 3,
            DATETIME = 4,            
            BOOLEAN = 5,
            AUTOINCREMENT = 6,
        }

        /// <summary>
        /// One connection is shared by every query method; each opens it and closes it in finally,
        /// so calls must not overlap.
        /// </summary>
        protected OleDbConnection Connection;

        public ManageData_Access(string DataConnectionstring)
            : base(DataConnectionstring)
        {
            Connection = new OleDbConnection();
            Connection.ConnectionString = this.DataConnectionString;

            // Names are added in AsDataType order, so an index into this list is also an
            // AsDataType value.
            DataTypeList = new ArrayList();
            DataTypeList.Add("TEXT");
            DataTypeList.Add("MEMO");
            DataTypeList.Add("INT");
            DataTypeList.Add("DOUBLE");
            DataTypeList.Add("DATETIME");
            DataTypeList.Add("BOOLEAN");
            DataTypeList.Add("AUTOINCREMENT");

            BaseColumnData = new ArrayList();

            // Pending changes map a table name to an action key ("Add New Table", "DELETE TABLE",
            // "Add New Column", "DELETE COLUMN"), which maps to a Hashtable of each affected name
            // mapped to itself.
            Temp_ManageData = new Hashtable();
        }

        #region <Query Data>
        protected override void GetTableList()
        {
            TableList = new ArrayList();

            try
            {
                Connection.Open();
                // The restriction array filters on the fourth OLE DB restriction, table type, so
                // only rows of type TABLE are listed. On failure the list stays empty rather than
                // null, which still lets GetColumns run.
                DataTable Datas = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                foreach (DataRow TableRow in Datas.Rows)
                    TableList.Add(TableRow["TABLE_NAME"].ToString());
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.Message);
            }
            finally
            {
                Connection.Close();
            }
        }

        protected override void GetColumns()
        {
            if (null == TableList)
                return;

            // Rebuilt on every call, so column data is read fresh from the schema each time.
            Table_ColumnLists = new Hashtable();

            Boolean IsBaseColumn = true;
            foreach (string TableName in TableList)
            {
                try
                {
                    // The connection is opened and closed once per table, so each table is read
                    // inside its own try block.
                    Connection.Open();
                    DataTable Datas = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, TableName });

                    // The field names of the first table's column rowset become the template that
                    // every column Hashtable and CloneColumn use, with PRIMARY_KEY and UNIQUE
                    // appended as flags.
                    if (IsBaseColumn)
                    {
                        foreach (DataColumn aColumn in Datas.Columns)
                            BaseColumnData.Add(aColumn.ColumnName);

                        BaseColumnData.Add("PRIMARY_KEY");
                        BaseColumnData.Add("UNIQUE");

                        IsBaseColumn = false;
                    }

                    if (Table_ColumnLists[TableName] == null)
                        Table_ColumnLists.Add(TableName, new Hashtable());

                    Hashtable ColumnLists = (Hashtable)Table_ColumnLists[TableName];

                    // Each schema row becomes one Hashtable holding every template field as a
                    // string, with both flags false; a column name seen again in the same table is
                    // kept only once.
                    foreach (DataRow aRow in Datas.Rows)
                    {
                        Hashtable Data = new Hashtable();
                        string Columns_Name = "";

                        foreach (string aColumn in BaseColumnData)
                        {
                            if (aColumn == "COLUMN_NAME")
                                Columns_Name = aRow[aColumn].ToString();

                            if (Data[aColumn] == null)
                            {
                                if (aColumn == "PRIMARY_KEY" || aColumn == "UNIQUE")
                                    Data.Add(aColumn, false);
                                else
                                    Data.Add(aColumn, aRow[aColumn].ToString());
                            }
                        }

                        if (ColumnLists[Columns_Name] == null)
                        {
                            // DATA_TYPE is converted before storing, so loaded columns hold an
                            // AsDataType index rather than an OLE DB code.
                            ConvertDataType(Data);
                            ColumnLists.Add(Columns_Name, Data);
                        }
                    }

                    // Columns in the primary-key rowset get PRIMARY_KEY set; names not among the
                    // loaded columns are ignored.
                    Datas = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Primary_Keys, new object[] { null, null, TableName });

                    foreach (DataRow aRow in Datas.Rows)
                    {
                        string Column_Name = aRow["COLUMN_NAME"].ToString();

                        if (ColumnLists[Column_Name] != null)
                        {
                            Hashtable Column = (Hashtable)ColumnLists[Column_Name];
                            Column["PRIMARY_KEY"] = true;
                        }
                    }

                    // Any column named in the constraint-usage rowset is flagged UNIQUE, whatever
                    // kind of constraint it belongs to.
                    Datas = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Constraint_Column_Usage, new object[] { null, null, TableName });

                    foreach (DataRow aRow in Datas.Rows)
                    {
                        string Column_Name = aRow["COLUMN_NAME"].ToString();

                        if (ColumnLists[Column_Name] != null)
                        {
                            Hashtable Column = (Hashtable)ColumnLists[Column_Name];
                            Column["UNIQUE"] = true;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // A failing table is logged and skipped, keeping whatever was gathered for it,
                    // and the loop goes on with the next table.
                    Console.WriteLine(Ex.Message);
                }
                finally
                {
                    Connection.Close();
                }
            }
        }

        protected override void GetSQLVersion()
        {
            try
            {
                Connection.Open();
                OleDbCommand Command = new OleDbCommand();
                Command.Connection = Connection;
                Command.CommandText = "SELECT Version FROM tb_SQLVersion";
                OleDbDataReader ResultReader = Command.ExecuteReader();
                // Only the first row is read; if the table or its row is missing, Version keeps
                // its previous value.
                while (ResultReader.Read())
                {
                    Version = ResultReader.GetInt32(0);
                    break;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Connection.Close();
            }
        }
        #endregion

        #region <DataBase SQL>
        protected override void UpdateSQLVersion(int NewVersion)
        {
            // The statement updates every row of tb_SQLVersion and its result is not checked; with
            // no row present nothing changes.
            string sql = "UPDATE tb_SQLVersion SET Version = " + NewVersion;
            QueryTable(sql);
        }

        protected override Boolean QueryTable(string Query)
        {
            Boolean Result = false;

            try
            {
                Connection.Open();

                OleDbCommand Command = new OleDbCommand();
                Command.Connection = Connection;
                Command.CommandText = Query;

                // ExecuteNonQuery returns the affected row count; any non-negative count is taken
                // as success, and any exception as failure.
                if (Command.ExecuteNonQuery() >= 0)
                    Result = true;
            }
            catch (Exception)
            {
                Result = false;
            }
            finally
            {
                Connection.Close();
            }

            return Result;
        }
        #endregion

        #region <DataBase Data>
        /// <summary>
        /// Convert Access data to ManageDatabase data
        /// </summary>
        private void ConvertDataType(Hashtable ColumnData)
        {
            try
            {
                // OLE DB type codes are converted into AsDataType indexes. Single and currency have
                // no index of their own and read as DOUBLE. Codes not listed keep their raw code.
                int DataType = Convert.ToInt32(ColumnData["DATA_TYPE"].ToString());

                switch (DataType)
                {
                    // 130 is the OLE DB wide-string code. A COLUMN_FLAGS value of 234 selects MEMO
                    // and any other value selects TEXT. Loaded columns store every field as a
                    // string, so the length check passes for them.
                    case 130:
                        if (ColumnData["CHARACTER_MAXIMUM_LENGTH"] != null)
                        {
                            if (ColumnData["COLUMN_FLAGS"].ToString() == "234")
                                ColumnData["DATA_TYPE"] = (int)AsDataType.MEMO; //MEMO
                            else
                                ColumnData["DATA_TYPE"] = (int)AsDataType.TEXT; //TEXT
                        }
                        break;

                    case 7: //DATETIME
                        ColumnData["DATA_TYPE"] = (int)AsDataType.DATETIME;
                        break;

                    case 5: //DOUBLE
                        ColumnData["DATA_TYPE"] = (int)AsDataType.DOUBLE;
                        break;

                    case 3: //INT
                        // A COLUMN_FLAGS value of 90 marks the INT column as AUTOINCREMENT.
                        if (ColumnData["COLUMN_FLAGS"].ToString() == "90")
                            ColumnData["DATA_TYPE"] = (int)AsDataType.AUTOINCREMENT; //AUTOINCREMENT
                        else
                            ColumnData["DATA_TYPE"] = (int)AsDataType.INT; //INT
                        break;

                    case 11: //BOOL
                        ColumnData["DATA_TYPE"] = (int)AsDataType.BOOLEAN;
                        break;

                    case 4: //SINGLE
                    case 6: //CURRENCY
                        ColumnData["DATA_TYPE"] = (int)AsDataType.DOUBLE;
                        break;
                    // Unlisted codes keep the raw code string, which later readers take as an
                    // AsDataType index; a code above 6 matches no type in MappingType.
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get data information
        /// </summary>
        public override Hashtable GetDataInfo(Hashtable ColumnData)
        {
            Hashtable Result = new Hashtable();

            // Builds the form values for one column. Null and Unique use 0 for yes and 1 for no,
            // and DataSize is filled only for TEXT. A nullable, non-unique TEXT column of length
            // 50 gives DataSize "50", Null 0 and Unique 1. Double quotes are stripped from the
            // default, the same quotes MappingType adds around TEXT and MEMO defaults.
            if (ColumnData != null)
            {
                //ColumnName
                Result.Add("ColumnName", ColumnData["COLUMN_NAME"].ToString());

                //DataType
                int DataType = Convert.ToInt32(ColumnData["DATA_TYPE"].ToString());

                Result.Add("DataTypeIndex", DataType);

                //DataSize ( TEXT Only )
                if (DataType == (int)AsDataType.TEXT)
                    Result.Add("DataSize", ColumnData["CHARACTER_MAXIMUM_LENGTH"].ToString());
                else
                    Result.Add("DataSize", "");

                //DefaultValue
                Result.Add("DefaultValue", ColumnData["COLUMN_DEFAULT"].ToString().Replace("\"", ""));

                //Null
                if (ColumnData["IS_NULLABLE"] != null && Convert.ToBoolean(ColumnData["IS_NULLABLE"].ToString()))
                    Result.Add("Null", 0);
                else
                    Result.Add("Null", 1);

                //Unique
                Boolean IsUnique = false;
                // UNIQUE holds a Boolean flag, unlike the string schema fields, so it is cast
                // rather than parsed.
                if (ColumnData["UNIQUE"] != null)
                    IsUnique = (Boolean)ColumnData["UNIQUE"];

                if (IsUnique)
                    Result.Add("Unique", 0); //unique
                else
                    Result.Add("Unique", 1);
            }

            return Result;
        }

        public override Hashtable CheckDataType(int Type)
        {
            // Returns which form inputs a data type allows and their starting values, using the
            // same encoding for null and unique as GetDataInfo (0 for yes, 1 for no). Only TEXT
            // enables the size input.
            Hashtable Result = new Hashtable();

            // AUTOINCREMENT allows no size, default or null editing, and starts as not nullable
            // and not unique.
            if (Type == (int)AsDataType.AUTOINCREMENT)
            {
                Result.Add("size_enable", false);
                Result.Add("default_enable", false);
                Result.Add("null_enable", false);
                Result.Add("unique_enable", true);
                Result.Add("size", "");
                Result.Add("default", "");
                Result.Add("null", 1);
                Result.Add("unique", 1);
            }
            else
            {
                //Type
                if (Type == (int)AsDataType.TEXT)
                    Result.Add("size_enable", true);
                else
                    Result.Add("size_enable", false);

                Result.Add("default_enable", true);
                Result.Add("null_enable", true);
                Result.Add("unique_enable", true);
                Result.Add("size", "");
                Result.Add("default", "");
                Result.Add("null", 0);
                Result.Add("unique", 1);
            }

            return Result;
        }
        #endregion

        #region <DataBase Action>
        public override Boolean AddNewTable(string TableName)
        {
            // Works only after the schema is loaded. It refuses a name that already exists or
            // still has pending changes, such as a table deleted but not yet saved. The table
            // exists in memory only until SaveSQL creates it.
            if (Table_ColumnLists != null && TableList != null && TableName != null && Table_ColumnLists[TableName] == null && Temp_ManageData[TableName] == null)
            {
                TableList.Add(TableName);
                Table_ColumnLists.Add(TableName, new Hashtable());
                Hashtable TableData = new Hashtable();
                Hashtable ManageDataList = new Hashtable();
                ManageDataList.Add(TableName, TableName);
                TableData.Add("Add New Table", ManageDataList);
                Temp_ManageData.Add(TableName, TableData);
                
                return true;
            }
            return false;
        }

        public override Boolean DeleteTable(string TableName)
        {
            if (Table_ColumnLists != null && TableList != null && TableName != null)
            {
                try
                {
                    // An unknown table returns false; a known one is removed from memory at once,
                    // and the drop is deferred to SaveSQL.
                    if (Table_ColumnLists[TableName] != null)
                    {
                        Table_ColumnLists.Remove(TableName);
                        TableList.Remove(TableName);

                        if (Temp_ManageData[TableName] == null)
                            Temp_ManageData.Add(TableName, new Hashtable());

                        Hashtable ManageData = (Hashtable)Temp_ManageData[TableName];

                        Boolean IsNewData = false;

                        // A table added in this session is only un-added: its pending entry is
                        // cleared and no DROP is recorded.
                        if (ManageData["Add New Table"] != null)
                        {
                            Hashtable NewTable = (Hashtable)ManageData["Add New Table"];
                            if (NewTable[TableName] != null)
                            {
                                NewTable.Remove(TableName);

                                if (NewTable.Count <= 0)
                                    ManageData.Remove("Add New Table");

                                if (ManageData.Count <= 0)
                                    Temp_ManageData.Remove(TableName);

                                IsNewData = true;
                            }
                        }

                        // For a table that existed before, a DELETE TABLE entry is recorded;
                        // GenerateSQL then emits a single DROP TABLE and ignores any column
                        // changes pending for it.
                        if (!IsNewData)
                        {
                            Hashtable NewTable = new Hashtable();
                            NewTable.Add(TableName, TableName);
                            ManageData.Add("DELETE TABLE", NewTable);
                        }

                        return true;
                    }
                }
                catch
                {

                }
            }

            return false;
        }

        /// <summary>
        /// Add new column
        /// </summary>
        public override Boolean AddNewColumn(string TableName, Hashtable NewData)
        {
            // NewData uses the GetDataInfo encoding: Unique and Null are 0 for yes and 1 for no,
            // and DataType is an AsDataType index held as an int. A missing table or a non-int
            // DataType throws, is caught, and returns false.
            if (NewData != null)
            {
                try
                {
                    Hashtable Columns = (Hashtable)Table_ColumnLists[TableName];
                    string ColumnName = NewData["ColumnName"] == null ? "" : NewData["ColumnName"].ToString();

                    if (Columns[ColumnName] == null && ColumnName != "")
                    {
                        //Post data
                        Hashtable NewColumnData = CloneColumn();
                        NewColumnData["COLUMN_NAME"] = ColumnName;
                        NewColumnData["PRIMARY_KEY"] = false;
                        // Unique 0 becomes UNIQUE true; 1 or a missing value becomes false.
                        NewColumnData["UNIQUE"] = (int)(NewData["Unique"] == null ? 0 : ((int)NewData["Unique"] == 1 ? 0 : 1)) == 1 ? true : false;
                        NewColumnData["DATA_TYPE"] = (NewData["DataType"] == null ? "0" : NewData["DataType"].ToString());
                        NewColumnData["CHARACTER_MAXIMUM_LENGTH"] = (NewData["DataSize"] == null ? "" : NewData["DataSize"].ToString());
                        NewColumnData["COLUMN_DEFAULT"] = (NewData["DefaultValue"] == null ? "" : NewData["DefaultValue"].ToString());
                        // Null 0 or a missing value becomes "true" (nullable), and any other value
                        // becomes "false", the string form that MappingType parses.
                        NewColumnData["IS_NULLABLE"] = (NewData["Null"] == null ? "true" : ((int)NewData["Null"] == 0 ? "true" : "false"));

                        //Check post (TEXT must have Datasize data)
                        if ((int)NewData["DataType"] == (int)AsDataType.TEXT && NewColumnData["CHARACTER_MAXIMUM_LENGTH"].ToString() == "")
                            return false;

                        // A table may hold only one AUTOINCREMENT column, checked against the
                        // in-memory columns with pending ones included. Rejections happen before
                        // the column is stored, so they leave no trace.
                        if ((int)NewData["DataType"] == (int)AsDataType.AUTOINCREMENT)
                        {
                            foreach (Hashtable Column in Columns.Values)
                            {
                                if (Convert.ToInt32(Column["DATA_TYPE"].ToString()) == (int)AsDataType.AUTOINCREMENT)
                                    return false;
                            }
                        }

                        //Save data
                        Columns.Add((string)ColumnName, NewColumnData);

                        // The change is recorded under the table's pending entry, which
                        // GenerateSQL reads when saving.
                        if (Temp_ManageData[TableName] == null)
                            Temp_ManageData.Add(TableName, new Hashtable());

                        Hashtable ManageData = (Hashtable)Temp_ManageData[TableName];

                        if (ManageData["Add New Column"] == null)
                            ManageData.Add("Add New Column", new Hashtable());

                        Hashtable AddNewColumn = (Hashtable)ManageData["Add New Column"];

                        if (AddNewColumn[ColumnName] == null)
                            AddNewColumn.Add(ColumnName, ColumnName);

                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Remove a column of table
        /// </summary>
        public override Boolean DeleteColumn(string TableName, string ColumnName)
        {
            if (TableName != null && ColumnName != null)
            {
                Hashtable Columns = (Hashtable)Table_ColumnLists[TableName];

                // The column leaves memory at once; a name not present returns false.
                if (Columns[ColumnName] != null)
                    Columns.Remove(ColumnName);
                else
                    return false;

                if (Temp_ManageData[TableName] == null)
                    Temp_ManageData.Add(TableName, new Hashtable());

                Hashtable ManageData = (Hashtable)Temp_ManageData[TableName];
                Boolean IsNewData = false;

                // Deleting a column added in this session just cancels the pending add and drops
                // empty entries, so no SQL is produced for it; otherwise a DELETE COLUMN entry is
                // recorded.
                if (ManageData["Add New Column"] != null)
                {
                    Hashtable AddNewColumn = (Hashtable)ManageData["Add New Column"];

                    if (AddNewColumn[ColumnName] != null)
                    {
                        AddNewColumn.Remove(ColumnName);

                        if (AddNewColumn.Count <= 0)
                            ManageData.Remove("Add New Column");

                        if (ManageData.Count <= 0)
                            Temp_ManageData.Remove(TableName);

                        IsNewData = true;
                    }
                }

                if (!IsNewData)
                {
                    if (ManageData["DELETE COLUMN"] == null)
                        ManageData.Add("DELETE COLUMN", new Hashtable());

                    Hashtable DeleteColumn = (Hashtable)ManageData["DELETE COLUMN"];

                    if (DeleteColumn[ColumnName] == null)
                        DeleteColumn.Add(ColumnName, ColumnName);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Get base column (Copy)
        /// </summary>
        private Hashtable CloneColumn()
        {
            // Builds an empty column from the BaseColumnData template: both flags false and every
            // other field an empty string. Before any schema is read, the template is empty and so
            // is the result.
            Hashtable Column = new Hashtable();

            if (BaseColumnData != null)
            {
                foreach (string ColumnName in BaseColumnData)
                {
                    if (ColumnName == "PRIMARY_KEY" || ColumnName == "UNIQUE")
                        Column.Add(ColumnName, false);
                    else
                        Column.Add(ColumnName, "");
                }
            }

            return Column;
        }
        #endregion

        #region <SQLOperator>
        protected override ArrayList GenerateSQL()
        {
            // Translates pending changes into SQL table by table. A new table gives one CREATE
            // TABLE, a deleted existing table one DROP TABLE, and column changes give ALTER
            // statements. Hashtable enumeration order is not defined, so the order of tables, and
            // of columns inside a CREATE, need not follow the order of the edits.
            ArrayList SQLList = new ArrayList();

            //Check manage data
            if (Temp_ManageData != null)
            {
                //Table SQL
                IDictionaryEnumerator ManageDataEnumerator = Temp_ManageData.GetEnumerator();

                while (ManageDataEnumerator.MoveNext())
                {
                    //Add, Delete, Update table or column
                    Hashtable Column = new Hashtable();
                    Hashtable Column_Delete = new Hashtable();
                    Hashtable Constraint = new Hashtable();
                    int SQLType = -1;           //-1:No need to write, 0:Create table, 1:Delete table, 2:Alter table
                    string TableName = ManageDataEnumerator.Key.ToString();
                    Hashtable ManageData = (Hashtable)ManageDataEnumerator.Value;

                    if (ManageData != null)
                    {
                        //Check action: Add, Delete, Update
                        if (ManageData["Add New Table"] != null)
                            SQLType = 0;

                        // A table both added and deleted in the pending data produces no SQL at
                        // all.
                        if (ManageData["DELETE TABLE"] != null)
                        {
                            if (SQLType == 0)
                            {
                                continue;
                            }

                            SQLType = 1;
                        }

                        // Column changes turn the action into ALTER only when no table action was
                        // found. For a new table the added columns go into the CREATE, and for a
                        // dropped table they are ignored.
                        if (ManageData["DELETE COLUMN"] != null)
                        {
                            if (SQLType == -1)
                                SQLType = 2;

                            Hashtable Column_Delete_Temp = (Hashtable)ManageData["DELETE COLUMN"];
                            if (Column_Delete_Temp != null)
                            {
                                foreach(string aColumn in Column_Delete_Temp.Values)
                                    Column_Delete.Add(aColumn, aColumn);
                            }
                        }

                        if (ManageData["Add New Column"] != null)
                        {
                            if (SQLType == -1)
                                SQLType = 2;

                            Hashtable Column_Temp = (Hashtable)ManageData["Add New Column"];
                            Hashtable Table_Column_Temp = (Hashtable)Table_ColumnLists[TableName];

                            if (Column_Temp != null && Table_Column_Temp != null)
                            { 
                                foreach (string ColumnName in Column_Temp.Values)
                                {
                                    // Each added column becomes "name type" from its in-memory
                                    // data; with Id as a non-null INT this is "Id INT NOT NULL".
                                    Hashtable Temp = (Hashtable)Table_Column_Temp[ColumnName];
                                    string ColumnSQL = string.Format("{0} {1}", ColumnName, MappingType(Temp));
                                    Column.Add(ColumnName, ColumnSQL);

                                    // Primary-key columns are gathered as "a, b, " under one
                                    // entry, and CreateTableSQL trims the trailing separator
                                    // later.
                                    if ((Boolean)Temp["PRIMARY_KEY"])
                                    {
                                        if (Constraint["PRIMARY KEY"] == null)
                                            Constraint.Add("PRIMARY KEY", "");

                                        string AlreayKey = Constraint["PRIMARY KEY"].ToString();
                                        AlreayKey += string.Format("{0}, ", ColumnName);

                                        Constraint["PRIMARY KEY"] = AlreayKey;
                                    }
                                }
                            }
                        }

                        //Generate SQL
                        string ExecSQL = "";
                        if (SQLType == 0)
                        {
                            ExecSQL = CreateTableSQL(TableName, Column, Constraint);
                        }
                        else if (SQLType == 1)
                        {
                            ExecSQL = string.Format("DROP TABLE {0}",TableName);
                        }
                        else if (SQLType == 2)
                        {                            
                            // Drops come first, so a column dropped and added again in one session
                            // is recreated.
                            //Alter drop column
                            AlterTableSQL(SQLList, TableName, Column_Delete, null, 1);

                            //Alter Add column
                            AlterTableSQL(SQLList, TableName, Column, Constraint, 0);
                        }

                        if(ExecSQL != "")
                            SQLList.Add(ExecSQL);
                    }
                }

                //Clear the cache
                Temp_ManageData = new Hashtable();
            }

            return SQLList;
        }

        /// <summary>
        /// Mapping ASDataType to Access type.
        /// </summary>
        private string MappingType(Hashtable ColumnData)
        {
            if (ColumnData != null)
            {
                // Builds the column type clause from an AsDataType index. TEXT and MEMO defaults
                // are wrapped in double quotes, and the others are inserted as written. For TEXT
                // of size 50, default abc, not nullable and unique, the result is VARCHAR (50)
                // DEFAULT "abc" NOT NULL UNIQUE.
                int DataType = Convert.ToInt32(ColumnData["DATA_TYPE"].ToString());
                string DataDefault = ColumnData["COLUMN_DEFAULT"].ToString();
                string ColumnSQL = "";

                switch (DataType)
                {
                    case (int)AsDataType.TEXT :
                        string Size = ColumnData["CHARACTER_MAXIMUM_LENGTH"].ToString();
                        ColumnSQL = string.Format("VARCHAR ({0})", Size);
                        
                        if(DataDefault != "")
                            ColumnSQL += string.Format(" DEFAULT \"{0}\"", DataDefault);
                        break;

                    case (int)AsDataType.MEMO :
                        ColumnSQL = "LONGTEXT";

                        if (DataDefault != "")
                            ColumnSQL += string.Format(" DEFAULT \"{0}\"", DataDefault);
                        break;

                    case (int)AsDataType.INT :
                        ColumnSQL = "INT";

                        if (DataDefault != "")
                            ColumnSQL += string.Format(" DEFAULT {0}", DataDefault);
                        break;

                    case (int)AsDataType.DOUBLE :
                        ColumnSQL = "DOUBLE";

                        if (DataDefault != "")
                            ColumnSQL += string.Format(" DEFAULT {0}", DataDefault);
                        break;

                    case (int)AsDataType.DATETIME :
                        ColumnSQL = "DATETIME";
                        
                        if (DataDefault != "")
                            ColumnSQL += string.Format(" DEFAULT {0}", DataDefault);
                        break;
                    
                    case (int)AsDataType.AUTOINCREMENT :
                        // AUTOINCREMENT takes no default, and the check below skips NOT NULL and
                        // UNIQUE for it.
                        ColumnSQL = "AUTOINCREMENT";
                        break;

                    case (int)AsDataType.BOOLEAN :
                        ColumnSQL = "BIT";

                        if (DataDefault != "")
                            ColumnSQL += string.Format(" DEFAULT {0}", DataDefault);
                        break;
                }

                if (DataType != (int)AsDataType.AUTOINCREMENT)
                {
                    // A missing IS_NULLABLE counts as nullable. IS_NULLABLE is a string such as
                    // "true" or "True" parsed by Convert.ToBoolean, while UNIQUE is a Boolean.
                    Boolean IsNull = ColumnData["IS_NULLABLE"] == null || Convert.ToBoolean(ColumnData["IS_NULLABLE"].ToString()) ;
                    Boolean IsUnique = ColumnData["UNIQUE"] != null && (Boolean)ColumnData["UNIQUE"];
                    
                    if (!IsNull)
                        ColumnSQL += " NOT NULL";

                    if (IsUnique)
                        ColumnSQL += " UNIQUE";
                }

                return ColumnSQL;
            }

            return "";
        }

        /// <summary>
        /// SQL use to create table and constraint
        /// </summary>
        /// <param name="TableName">Table Name</param>
        /// <param name="Column">Column SQL</param>
        /// <param name="Constraint">Constraint SQL</param>
        /// <returns>SQL</returns>
        private string CreateTableSQL(string TableName, Hashtable Column, Hashtable Constraint)
        {
            // A null name or column table gives an empty string, which GenerateSQL skips.
            if (TableName != null && Column != null)
            {
                string TableSQL = "CREATE TABLE {0} ({1})";
                string Context = "";
                Boolean IsFirst = true;

                // Column SQL strings are joined with ", "; with no columns the list is empty,
                // giving CREATE TABLE T ().
                foreach (string aColumn in Column.Values)
                {
                    if (IsFirst)
                    {
                        Context += aColumn;
                        IsFirst = false;
                    }
                    else
                        Context += string.Format(", {0}", aColumn);
                }

                if (Constraint != null && Constraint["PRIMARY KEY"] != null)
                {
                    string PrimaryKey = Constraint["PRIMARY KEY"].ToString();

                    // Trimming the last two characters drops the final ", ", so "Id, Code, "
                    // becomes PRIMARY KEY (Id, Code) in a constraint named pri.
                    if (PrimaryKey != "")
                    {
                        //Remove ", " word.
                        PrimaryKey = PrimaryKey.Substring(0, PrimaryKey.Length - 2);
                        Context += string.Format(", CONSTRAINT pri PRIMARY KEY ({0})", PrimaryKey);
                    }
                }

                return string.Format(TableSQL, TableName, Context);
            }
            return "";
        }

        /// <summary>
        /// SQL use to alter table
        /// </summary>
        private void AlterTableSQL(ArrayList SQLList, string TableName, Hashtable Column, Hashtable Constraint, int AlterType)
        {
            if (TableName != null)
            {
                if (TableName == "")
                    return;

                // AlterType 0 adds, with Column holding full column SQL; 1 drops, with Column
                // holding bare names, as in ALTER TABLE T DROP COLUMN c. Each column gets its own
                // statement, appended to SQLList.
                string TableSQL_Template = "ALTER TABLE {0} {1} COLUMN {2}";

                if (AlterType == 0 && Column != null)   //ADD
                {
                    foreach (string aColumn in Column.Values)
                        SQLList.Add(string.Format(TableSQL_Template, TableName, "ADD", aColumn));
                }
                else if (AlterType == 1 && Column != null) //DROP
                {
                    foreach (string aColumn in Column.Values)
                        SQLList.Add(string.Format(TableSQL_Template, TableName, "DROP", aColumn));
                }
            }
        }

        #endregion
    }
}

// Example of the ManageDatabase library: reads a database's schema, stages a new table with
// columns of several types, and saves the changes (run on this database) to an update file that
// UpdateDatabase.exe then applies to another copy.
using System;
using System.Collections;
using ManageDatabase;

namespace ManageDatabaseExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: ManageDatabaseExample.exe <database file> <update file>");
                return 1;
            }

            ASQLDatabase db = ASQLDatabase.GetDatabase("access", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + args[0]);
            db.StartReadData();
            Console.WriteLine("Database version {0}", db.Version);

            foreach (string TableName in db.TableList)
            {
                Console.WriteLine("Table {0}", TableName);
                foreach (Hashtable Column in ((Hashtable)db.Table_ColumnLists[TableName]).Values)
                {
                    Hashtable Info = db.GetDataInfo(Column);
                    int DataType = (int)Info["DataTypeIndex"];
                    Console.WriteLine("  {0}: {1} size '{2}' default '{3}' null {4} unique {5}", Info["ColumnName"],
                        DataType < db.DataTypeList.Count ? db.DataTypeList[DataType] : DataType, Info["DataSize"], Info["DefaultValue"], Info["Null"], Info["Unique"]);
                }
            }

            string NewTable = "tb_Example";
            if (!db.AddNewTable(NewTable))
            {
                Console.WriteLine("Table {0} already exists.", NewTable);
                return 1;
            }

            // Type is an index into DataTypeList; Null and Unique use 0 for yes, 1 for no.
            AddColumn(db, NewTable, "ID", 6, "", "", 0, 0);
            AddColumn(db, NewTable, "Name", 0, "50", "none", 1, 1);
            AddColumn(db, NewTable, "Notes", 1, "", "", 0, 1);
            AddColumn(db, NewTable, "Amount", 3, "", "0", 0, 1);
            AddColumn(db, NewTable, "Created", 4, "", "", 0, 1);
            AddColumn(db, NewTable, "Active", 5, "", "0", 0, 1);
            AddColumn(db, NewTable, "Scratch", 2, "", "", 0, 1);
            // Dropping a column that is only staged cancels its addition.
            Console.WriteLine("Drop column {0}.Scratch: {1}", NewTable, db.DeleteColumn(NewTable, "Scratch"));

            db.SaveSQL(args[1]);
            Console.WriteLine("Database version {0}; {1}:", db.Version, args[1]);
            foreach (string Line in db.ReadFile(args[1]))
                Console.WriteLine("  " + Line);
            return 0;
        }

        /// <summary>
        /// Stages one column, taking each input only where CheckDataType enables it.
        /// </summary>
        static void AddColumn(ASQLDatabase db, string TableName, string ColumnName, int DataType, string Size, string Default, int Null, int Unique)
        {
            Hashtable Inputs = db.CheckDataType(DataType);
            Hashtable NewData = new Hashtable();
            NewData.Add("ColumnName", ColumnName);
            NewData.Add("DataType", DataType);
            NewData.Add("DataSize", (Boolean)Inputs["size_enable"] ? Size : Inputs["size"]);
            NewData.Add("DefaultValue", (Boolean)Inputs["default_enable"] ? Default : Inputs["default"]);
            NewData.Add("Null", (Boolean)Inputs["null_enable"] ? Null : Inputs["null"]);
            NewData.Add("Unique", (Boolean)Inputs["unique_enable"] ? Unique : Inputs["unique"]);
            Console.WriteLine("Add column {0}.{1} ({2}): {3}", TableName, ColumnName, db.DataTypeList[DataType], db.AddNewColumn(TableName, NewData));
        }
    }
}

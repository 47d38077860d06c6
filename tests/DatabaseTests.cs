/*
 * Exercises the database layer's staged schema editing, its versioned update file and the
 * command-line updater against a throwaway copy of the shipped database. The constructor copies
 * the database into a fresh temp folder for each test and Dispose removes it, so tests share no
 * state. Open reopens that copy and reads its schema, and each test reopens after SaveSQL or
 * LoadSQL to see what was really stored rather than the staged state of the old object. Column
 * builds the hashtables the staging calls take, and Columns turns a table's column map into a
 * sorted comma list for comparison.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using ManageDatabase;
using Xunit;

// ManageDatabase (through the OleDb stand-in over SQLite) and UpdateDatabase.exe; each test works on
// its own copy of the shipped af2.mdb (tb_SQLVersion at 0) in a temp folder.
public class DatabaseTests : IDisposable
{
	/// <summary>
	/// The GUID in the folder name keeps repeated or parallel runs from sharing a database or
	/// update file.
	/// </summary>
	string m_Dir = Path.Combine(Path.GetTempPath(), "dbtest" + Guid.NewGuid().ToString("N"));
	string Db { get { return Path.Combine(m_Dir, "af2.mdb"); } }
	string UpdateFile { get { return Path.Combine(m_Dir, "update.data"); } }

	public DatabaseTests()
	{
		Directory.CreateDirectory(m_Dir);
		// The shipped database, not bin's copy, which a run of the tools may have changed.
		File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../009_UpdateDatabase/af2.mdb"), Db);
	}

	public void Dispose()
	{
		// The delete is recursive, so the tools and the config subfolder copied by the updater
		// test go with it.
		Directory.Delete(m_Dir, true);
	}

	ASQLDatabase Open()
	{
		ASQLDatabase db = ASQLDatabase.GetDatabase("access", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Db);
		// Version, TableList and Table_ColumnLists are read only after StartReadData, and every
		// test reaches them through this helper.
		db.StartReadData();
		return db;
	}

	/// <summary>
	/// Every key is always set, even when empty; the defaults give no size and no default value,
	/// Null 0 and Unique 1.
	/// </summary>
	static Hashtable Column(string Name, int Type, string Size = "", string Default = "", int Null = 0, int Unique = 1)
	{
		Hashtable c = new Hashtable();
		c["ColumnName"] = Name; c["DataType"] = Type; c["DataSize"] = Size; c["DefaultValue"] = Default; c["Null"] = Null; c["Unique"] = Unique;
		return c;
	}

	static string Columns(ASQLDatabase db, string Table)
	{
		// Hashtable key order is unspecified, so the names are sorted before joining: columns Name
		// and Count give "Count,Name".
		ArrayList Names = new ArrayList(((Hashtable)db.Table_ColumnLists[Table]).Keys);
		Names.Sort();
		return string.Join(",", (string[])Names.ToArray(typeof(string)));
	}

	[Fact]
	public void SaveSQL_WritesVersionLinesAndChangesDatabase()
	{
		ASQLDatabase db = Open();
		Assert.True(db.AddNewTable("tb_A"));
		Assert.True(db.AddNewColumn("tb_A", Column("Name", 0, "20")));
		Assert.True(db.AddNewColumn("tb_A", Column("Count", 2)));
		// The first save stores version 1; the table and both columns come out as one V1:CREATE
		// TABLE line.
		db.SaveSQL(UpdateFile);

		db = Open();
		Assert.Equal(1, db.Version);
		Assert.Equal("Count,Name", Columns(db, "tb_A"));
		Assert.True(db.AddNewColumn("tb_A", Column("Extra", 3, "", "", 0, 0)));
		Assert.True(db.AddNewColumn("tb_A", Column("Seq", 6)));
		Assert.True(db.DeleteColumn("tb_A", "Count"));
		// Second batch: two adds and one drop, saved as version 2.
		db.SaveSQL(UpdateFile);

		ArrayList Lines = db.ReadFile(UpdateFile);
		// One V1 CREATE line plus three V2 lines (two adds, one drop) make 4.
		Assert.Equal(4, Lines.Count);
		Assert.StartsWith("V1:CREATE TABLE tb_A (", (string)Lines[0]);
		Assert.Contains("V2:ALTER TABLE tb_A DROP COLUMN Count", Lines.ToArray());
		db = Open();
		Assert.Equal(2, db.Version);
		Assert.Equal("Extra,Name,Seq", Columns(db, "tb_A"));

		// A failing statement leaves the version and the file as they were.
		Assert.True(db.AddNewTable("tb_B"));
		// The size "x y" is expected to make the generated statement fail.
		Assert.True(db.AddNewColumn("tb_B", Column("Bad", 0, "x y")));
		db.SaveSQL(UpdateFile);
		// Still 4 lines and still version 2: the whole batch was dropped, tb_B's CREATE included.
		Assert.Equal(4, db.ReadFile(UpdateFile).Count);
		Assert.Equal(2, Open().Version);
	}

	[Fact]
	public void UpdateDatabase_AppliesNewerVersionsAndDeletesFile()
	{
		// The updater runs from the temp folder, so the files it needs are copied beside it; a
		// file absent from the test output is skipped here rather than failing.
		foreach (string f in new string[] { "UpdateDatabase.exe", "ManageDatabase.dll", "Mono.Data.Sqlite.dll", "config/database.xml" })
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(m_Dir, f)));
			if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)))
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(m_Dir, f));
		}
		// Version 1 is applied in-process first, so the updater starts from a stored 1.
		File.WriteAllText(UpdateFile, "V1:CREATE TABLE tb_One (A INT)\n");
		Open().LoadSQL(UpdateFile);
		Assert.Equal(1, Open().Version);

		// The file repeats V1 with another table and holds a blank line; the asserts expect
		// tb_Zero never to appear, because version 1 is already stored, and V2 and V3 to be
		// applied.
		File.WriteAllText(UpdateFile, "V1:CREATE TABLE tb_Zero (A INT)\nV2:CREATE TABLE tb_Two (A INT)\n\nV3:ALTER TABLE tb_Two ADD COLUMN B INT\n");
		Process p = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}/UpdateDatabase.exe\" \"{1}\" af2.mdb", m_Dir, UpdateFile)) { UseShellExecute = false });
		p.WaitForExit();
		// Exit code 0 is the success check; WaitForExit blocks until the updater has finished.
		Assert.Equal(0, p.ExitCode);

		// A successful run is expected to delete the update file.
		Assert.False(File.Exists(UpdateFile));
		ASQLDatabase db = Open();
		Assert.Equal(3, db.Version);
		Assert.Equal("tb_One,tb_SQLVersion,tb_Two", string.Join(",", (string[])db.TableList.ToArray(typeof(string))));
		Assert.Equal("A,B", Columns(db, "tb_Two"));
	}

	[Fact]
	public void LoadSQL_ReplaysToTheHighestVersion_SingleAndCurrencyReadAsDouble()
	{
		// The file starts at the stored version 0; LoadSQL must end at 1, the highest version in
		// the file.
		File.WriteAllText(UpdateFile, "V0:UPDATE tb_SQLVersion SET Version = 0\nV1:CREATE TABLE tb_N (S SINGLE, C CURRENCY)\n");
		Open().LoadSQL(UpdateFile);
		ASQLDatabase db = Open();
		Assert.Equal(1, db.Version);
		Hashtable Cols = (Hashtable)db.Table_ColumnLists["tb_N"];
		// SINGLE and CURRENCY both read back as data type index 3, the same index a column staged
		// with type 3 gets.
		Assert.Equal(3, db.GetDataInfo((Hashtable)Cols["S"])["DataTypeIndex"]);
		Assert.Equal(3, db.GetDataInfo((Hashtable)Cols["C"])["DataTypeIndex"]);
		// Type 6 is accepted because tb_N has none yet; this column is never saved.
		Assert.True(db.AddNewColumn("tb_N", Column("A", 6)));

		// A file holding only later versions is replayed too, and never lowers the stored one.
		File.WriteAllText(UpdateFile, "V2:CREATE TABLE tb_Two (A INT)\n");
		Open().LoadSQL(UpdateFile);
		Assert.Equal(2, Open().Version);
		Assert.Contains("tb_Two", Open().TableList.ToArray());
	}

	[Fact]
	public void SaveSQL_RecreatesADroppedColumn_AndStoresNoVersionItCannotLog()
	{
		ASQLDatabase db = Open();
		// The target folder does not exist, so the file cannot be written; the version must stay
		// 0, meaning no version is stored without its log.
		Assert.True(db.AddNewColumn("tb_SQLVersion", Column("Note", 0, "10")));
		db.SaveSQL(Path.Combine(m_Dir, "missing", "update.data"));
		Assert.Equal(0, Open().Version);

		db = Open();
		Assert.True(db.DeleteColumn("tb_SQLVersion", "Note"));
		// Dropping and re-adding the same name in one batch must leave the new definition, type 2,
		// at version 1.
		Assert.True(db.AddNewColumn("tb_SQLVersion", Column("Note", 2)));
		db.SaveSQL(UpdateFile);
		db = Open();
		Assert.Equal(1, db.Version);
		Assert.Equal(2, db.GetDataInfo((Hashtable)((Hashtable)db.Table_ColumnLists["tb_SQLVersion"])["Note"])["DataTypeIndex"]);
	}

	[Fact]
	public void Staging_CancelsAndRefuses()
	{
		ASQLDatabase db = Open();
		// Refused: the table already exists.
		Assert.False(db.AddNewTable("tb_SQLVersion"));
		Assert.True(db.AddNewTable("tb_Gone"));
		Assert.False(db.AddNewTable("tb_Gone"));
		// Type 0 with an empty size is refused, while type 0 with size "20" is accepted elsewhere.
		Assert.False(db.AddNewColumn("tb_Gone", Column("T", 0)));
		Assert.True(db.AddNewColumn("tb_Gone", Column("A1", 6)));
		// A second type-6 column in one table is refused.
		Assert.False(db.AddNewColumn("tb_Gone", Column("A2", 6)));
		// Deleting the staged table and the staged column cancels them, so the batch is empty:
		// SaveSQL writes no file and the version stays 0.
		Assert.True(db.DeleteTable("tb_Gone"));
		Assert.True(db.AddNewColumn("tb_SQLVersion", Column("Tmp", 2)));
		Assert.True(db.DeleteColumn("tb_SQLVersion", "Tmp"));
		db.SaveSQL(UpdateFile);

		Assert.False(File.Exists(UpdateFile));
		db = Open();
		Assert.Equal(0, db.Version);
		Assert.Equal("Version", Columns(db, "tb_SQLVersion"));
	}

	[Fact]
	public void GetDataInfo_And_CheckDataType()
	{
		ASQLDatabase db = Open();
		db.AddNewTable("tb_T");
		db.AddNewColumn("tb_T", Column("T", 0, "20", "abc", 1, 0));
		db.AddNewColumn("tb_T", Column("M", 1));
		db.AddNewColumn("tb_T", Column("I", 2, "", "5"));
		db.AddNewColumn("tb_T", Column("D", 3));
		db.AddNewColumn("tb_T", Column("W", 4));
		db.AddNewColumn("tb_T", Column("B", 5));
		db.AddNewColumn("tb_T", Column("A", 6));
		db.SaveSQL(UpdateFile);

		db = Open();
		ArrayList Infos = new ArrayList();
		foreach (Hashtable c in ((Hashtable)db.Table_ColumnLists["tb_T"]).Values)
		{
			Hashtable i = db.GetDataInfo(c);
			Infos.Add(string.Format("{0}:{1}|{2}|{3}|{4}|{5}", i["ColumnName"], i["DataTypeIndex"], i["DataSize"], i["DefaultValue"], i["Null"], i["Unique"]));
		}
		Infos.Sort();
		// Each entry reads name:type|size|default|Null|Unique; the type-6 column A reports Null 1
		// and Unique 0 although it was staged with the defaults 0 and 1.
		Assert.Equal("A:6|||1|0 B:5|||0|1 D:3|||0|1 I:2||5|0|1 M:1|||0|1 T:0|20|abc|1|0 W:4|||0|1", string.Join(" ", (string[])Infos.ToArray(typeof(string))));

		// The Hashtables returned by CheckDataType say which fields an editor may set for a type;
		// type 6 allows none of them and forces null to 1.
		Hashtable Text = db.CheckDataType(0), Int = db.CheckDataType(2), Auto = db.CheckDataType(6);
		Assert.True((bool)Text["size_enable"] && (bool)Text["null_enable"]);
		Assert.False((bool)Int["size_enable"]);
		Assert.True((bool)Int["default_enable"]);
		Assert.False((bool)Auto["size_enable"] || (bool)Auto["default_enable"] || (bool)Auto["null_enable"]);
		Assert.Equal(1, Auto["null"]);
		Assert.Equal(0, Int["null"]);
	}
}

/*
 * Applies an update package to a local Access database. Main passes the first two arguments as
 * package path and database name, or defaults to update.data and af2.mdb in the application
 * folder. Update runs the package as SQL against an existing database, using the OLEDB connection
 * string from config/database.xml, or else copies a replacement database from the mdb.tmp folder;
 * then it deletes that folder and the package.
 */
using System;
using System.Xml;
using System.IO;
using ManageDatabase;

namespace UpdateDatabase
{
    class UpdateAMS
    {
        [STAThread]
        static void Main(string[] args)
        {
            UpdateAMS UpdateA = new UpdateAMS();
            // The else pairs with the inner if, so zero or one argument selects the defaults.
            if (args!=null)
                if (args.Length>1)
                    UpdateA.Update(args[0], args[1]);
                else
                    UpdateA.Update(AppDomain.CurrentDomain.BaseDirectory + "/update.data", "af2.mdb");
        }

        private void Update(string FilePath, string DatabaseName)
        {
            if (FilePath!=null && DatabaseName!=null)
                try
                {
                    if (!File.Exists(FilePath))
                        return;

                    string TempDirectory = AppDomain.CurrentDomain.BaseDirectory + "/mdb.tmp";
                    string DBPath = AppDomain.CurrentDomain.BaseDirectory + "/config/database.xml";
                    if (!File.Exists(DBPath))
                        return;

                    
                    string typeDB = "access";

                    string DataFile = AppDomain.CurrentDomain.BaseDirectory + "/" + DatabaseName;

                    if (File.Exists(DataFile))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(DBPath);
                        string connectionString = doc.SelectSingleNode("/database/amdb/connection[@type=\"OLEDB\"]").InnerText;
                        // The stored connection string may hold an [APPDIR] placeholder, replaced
                        // here by the application folder.
                        connectionString = connectionString.Replace("[APPDIR]", AppDomain.CurrentDomain.BaseDirectory);
                        ASQLDatabase db = ASQLDatabase.GetDatabase(typeDB, connectionString);
                        db.LoadSQL(FilePath);
                    }
                    else
                    {
                        string tempDir = TempDirectory + "/" + DatabaseName;
                        if (File.Exists(tempDir))
                            File.Copy(tempDir, DataFile, true);
                    }

                    if (Directory.Exists(TempDirectory))
                        Directory.Delete(TempDirectory, true);

                    // Removing the package makes later runs return early at the first existence
                    // check.
                    File.Delete(FilePath);


                }
                catch
                {
                }
        }

    }
}

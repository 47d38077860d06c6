/*
 * Reads and writes line-based text files for the SQL classes that derive from it. WriteFile
 * appends to or overwrites a file with a list of strings and ends each call with a blank line.
 * ReadFile returns only the non-blank lines, so those separators never come back.
 */
using System;
using System.Collections;
using System.IO;

/// <summary>
/// Base class of reading and writing files.
/// </summary>
namespace ManageDatabase
{
    public class AFileManagement
    {
        public Boolean WriteFile(string FilePath, ArrayList Datas, Boolean Append)
        {
            Boolean Succeed = true;
            FileStream FS = null;

            try
            {
                if (Append)
                {
                    FS = File.Open(FilePath, System.IO.FileMode.Append);
                }
                else
                {
                    FS = File.Create(FilePath);
                }

                System.IO.StreamWriter SW = new System.IO.StreamWriter(FS);

                // Each item is cast to string; a non-string item throws, and the catch turns that
                // into a false result.
                foreach (string aData in Datas)
                {
                    SW.WriteLine(aData);
                }

                SW.WriteLine("");

                SW.Close();
            }
            catch (Exception)
            {
                Succeed = false;
            }
            finally
            {
                if (FS != null)
                    FS.Close();
            }

            return Succeed;
        }

        public ArrayList ReadFile(string FilePath)
        {
            ArrayList Data = new ArrayList();
            StreamReader FSR = null;

            try
            {
                FSR = File.OpenText(FilePath);
                for (string line = FSR.ReadLine(); line != null; line = FSR.ReadLine())
                {
                    // Blank lines, including the separators WriteFile adds, are skipped; a read
                    // error returns the lines gathered so far, never null.
                    if (line != "")
                        Data.Add(line);
                }
            }
            catch
            {

            }
            finally
            {
                if (FSR != null)
                    FSR.Close();
            }

            return Data;
        }
    }
}

using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.IO;

namespace LanriDor.AppMon.Report.Exporter
{
	/// <summary>
	/// Base class for exporting report data to CSV files.
	/// </summary>
	public abstract class CSVManagement
	{
		//IO
		protected string FileData;
		/// <summary>
		/// Folder the CSV files are written into; CreateCSV creates it when it is missing.
		/// </summary>
		protected string DestFile;
		protected Hashtable FileDetail;


		protected string RowPattern;
		protected string InfoColumn;
		protected string DataColumn;
		protected ArrayList ReportData;
		protected ArrayList ReportInfo;

		/// <summary>
		/// Formats one line with RowPattern. A cell holding a comma, a quote or a line break is
		/// quoted, with its quotes doubled, so it stays in its own column.
		/// </summary>
		protected string FormatRow(params string[] Cells)
		{
			string[] Quoted = new string[Cells.Length];
			for(int i=0;i<Cells.Length;i++)
			{
				Quoted[i] = Cells[i];
				if(Cells[i] != null && Cells[i].IndexOfAny(new char[]{',','"','\r','\n'}) >= 0)
				{
					Quoted[i] = "\"" + Cells[i].Replace("\"","\"\"") + "\"";
				}
			}
			return string.Format(RowPattern,Quoted);
		}

		/// <summary>
		/// Header and Body must fill InfoColumn, ReportInfo, DataColumn and ReportData before
		/// WriteCSV reads them, once per table.
		/// </summary>
		protected abstract void Header(DataTable Table);
		protected abstract void Body(DataTable Table);

		/// <summary>
		/// Replaces any existing file. The layout is the info heading, the info rows, one blank
		/// line, then the data heading and the data rows. A write failure returns false instead of
		/// throwing.
		/// </summary>
		private bool WriteCSV(string FileName)
		{
			bool OperateStatus = false;
			// The file name gets a fixed ".CSV" extension, e.g. "Summary" becomes
			// "<DestFile>\Summary.CSV".
			string FilePath=string.Format(@"{0}\{1}.CSV",DestFile,FileName);
			try
			{
				if(File.Exists(FilePath))
				{
					File.Delete(FilePath);
				}
			}
			catch(Exception exc)
			{
				throw exc;
			}
			StreamWriter csv = null;
			try
			{
				csv = new StreamWriter(FilePath,false,System.Text.Encoding.UTF8);
				//write header
				csv.WriteLine(InfoColumn);
				foreach(string info in ReportInfo)
				{
					csv.WriteLine(info);
				}
				csv.WriteLine("");
				//write body
				csv.WriteLine(DataColumn);
				foreach(string data in ReportData)
				{
					csv.WriteLine(data);
				}
				OperateStatus = true;
			}
			catch
			{
				OperateStatus = false;
			}
			finally
			{
				if(null != csv)
					csv.Close();
			}
			return OperateStatus;
		}

		/// <summary>
		/// Writes one file per table in the saved report. A table that cannot be built or written is
		/// named in the exception raised after the others are written. If the report cannot be
		/// read, nothing is written and the result is false.
		/// </summary>
		public bool CreateCSV()
		{
			string Message = "";
			bool OperateStatus = false;
			if(!Directory.Exists(DestFile))
				Directory.CreateDirectory(DestFile);

			try
			{
				XmlDataDocument xmldoc = new XmlDataDocument();
				xmldoc.DataSet.ReadXml(FileData,XmlReadMode.ReadSchema);
				if (xmldoc.DataSet.Tables.Count>0)
				{
					for(int i=0;i<xmldoc.DataSet.Tables.Count; i++)
					{
						DataTable Table = xmldoc.DataSet.Tables[i];
						string FileName = Table.TableName;
						// Makes the table name usable as a file name. For example, "Summary: [PC1]
						// Disk" with computer "PC1" becomes "Summary__PC1_Disk", then
						// "Summary___Disk". Trim removes only whitespace, not underscores.
						FileName = FileName.Replace(":","_").Replace(" ","_").Replace("[","").Replace("]","");
						if(FileDetail != null)
						{
							if(FileDetail["computer"] != null)
							{
								string ComName = FileDetail["computer"].ToString();
								FileName = FileName.Replace(ComName,"");
								FileName = FileName.Trim();
							}
						}
						try
						{
							// Header runs before Body because Body formats its rows with the
							// RowPattern that Header sets.
							Header(Table);
							Body(Table);
							OperateStatus = WriteCSV(FileName);
						}
						catch
						{
							OperateStatus = false;
						}
						if(!OperateStatus)
						{
							// Failures are collected so the remaining tables are still exported,
							// then raised together after the loop.
							Message += string.Format("+ Can not Export File ( {0} ).\r\n",FileName);
						}					
					}
				}
			}
			catch { }

			if(Message != "")
			{
				throw new Exception(Message);
			}
			
			return OperateStatus;
		}
	}
}

/*
 * Keeps generated reports as an HTML history in a folder tree under a base directory read from
 * Reports/config/Report_Directory.xml, and lists, deletes and opens them. Each save writes the
 * report XML to a temp file and builds an XSL from a template through XMLUtil. It then transforms
 * the temp file into HTML beside that XSL and records the report's metadata in detail.xml in the
 * same folder. When listing, any folder holding detail.xml counts as a report folder. Deleting a
 * folder's last report removes detail.xml and prunes empty folders up to the base directory.
 * Opening a report copies its HTML to a fixed show file and starts that file through the shell.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;

namespace LanriDor.AppMon.AmAdminConsole
{
	public class ClientReportHistory
	{
		/// <summary>
		/// Each path is the program folder plus the text of a config entry; if the config file or
		/// any entry is missing, the constructor throws.
		/// </summary>
		public string base_Directory,temp_File;
		string show_File,template1_xsl,template2_xsl,compare_Path;
		public ClientReportHistory()
		{
			XmlDocument config = new XmlDocument();
			config.Load(AppDomain.CurrentDomain.BaseDirectory + @"/Reports/config/Report_Directory.xml");
			base_Directory = AppDomain.CurrentDomain.BaseDirectory + config.SelectSingleNode(@"/directories/directory[@name=""base""]").InnerText;
			temp_File = AppDomain.CurrentDomain.BaseDirectory + config.SelectSingleNode(@"/directories/directory[@name=""temp""]").InnerText;
			show_File = AppDomain.CurrentDomain.BaseDirectory + config.SelectSingleNode(@"/directories/directory[@name=""show""]").InnerText;
			template1_xsl = AppDomain.CurrentDomain.BaseDirectory + config.SelectSingleNode(@"/directories/directory[@name=""template1_xsl""]").InnerText;
			template2_xsl = AppDomain.CurrentDomain.BaseDirectory + config.SelectSingleNode(@"/directories/directory[@name=""template2_xsl""]").InnerText;
			compare_Path = AppDomain.CurrentDomain.BaseDirectory + config.SelectSingleNode(@"/directories/directory[@name=""compare""]").InnerText;
		}
		
		/// <summary>
		/// Any write error returns false instead of throwing; a null encoding makes the writer emit
		/// UTF-8.
		/// </summary>
		private bool SaveXml(string path,XmlDocument doc)
		{
			try
			{
				XmlTextWriter writer = new XmlTextWriter(path,null);
				doc.Save(writer);
				writer.Close();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Removes the program folder from the path, splits the rest on '/' only and rebuilds it
		/// segment by segment, creating any missing directory; with program folder P, P +
		/// "Reports/s1/d1" creates P + "/Reports", then P + "/Reports/s1", then P +
		/// "/Reports/s1/d1", which it returns.
		/// </summary>
		private string CreateFolder(string path)
		{
			path = path.Replace(AppDomain.CurrentDomain.BaseDirectory,"");
			string[] list = path.Split('/');

			path = AppDomain.CurrentDomain.BaseDirectory ;
			
			//create folder for save report
			foreach(string folder in list)
			{
				path += '/' + folder;
				DirectoryInfo test = new DirectoryInfo(path);
				if(!test.Exists)
				{
					test.Create();
				}
			}
			return path;
		}
		
		public void SaveHistory(string xmlText)
		{
			// save report to temp folder
			XmlDocument xml = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the report text
			// is parsed.
			xml.XmlResolver = null;
			xml.LoadXml(xmlText);
			// The report is rendered from this file, so a failed write must not go unnoticed.
			if(!SaveXml(temp_File,xml)) throw new IOException("Cannot write " + temp_File);
		}

		/// <summary>
		/// The detail table must hold server, date, computer, categories, status and report, or
		/// ToString on a missing key throws; the folder is
		/// base/server/date/computer/categories/status.
		/// </summary>
		public void SaveHistory(string xmlText,Hashtable detail)
		{
			// save report to temp folder
			SaveHistory(xmlText);
			
			string format = @"{0}/{1}/{2}/{3}/{4}/{5}";
			string folder = string.Format(format,base_Directory,detail["server"].ToString(),
				detail["date"].ToString(),detail["computer"].ToString(),detail["categories"].ToString(),detail["status"].ToString());
			folder = CreateFolder(folder);

			// The report name is the stem of both files, so saving the same name in the same
			// folder overwrites them.
			string xslPath = folder + "\\" + detail["report"].ToString() + ".xsl" ;
			string htmlPath = folder + "\\" + detail["report"].ToString() + ".html" ;
			
			//save html for history and save xsl for show
			string resource = template2_xsl;
			// The computer value "ALL_Computer" selects the summary stylesheet; any other value
			// gets the per-computer detail stylesheet, both built from template2_xsl.
			if(detail["computer"].ToString() == "ALL_Computer")
			{
				XMLUtil.XSLSummary(detail,temp_File,resource,xslPath);
			}
			else
			{
				XMLUtil.XSLDetail(detail,temp_File,resource,xslPath);
			}
			// This must follow the XSL write, since the HTML comes from applying that new
			// stylesheet to temp_File.
			XMLUtil.XMLToHtmlFile(xslPath,temp_File,htmlPath);

			//save detail to xml
			SaveDetail(detail,folder);
		}
		
		/// <summary>
		/// Adds or replaces this report's entry in detail.xml. The values are escaped; the
		/// description is already markup. A failure to read or write the file is passed on.
		/// </summary>
		private void SaveDetail(Hashtable detail,string path)
		{	
			if(detail!=null)
			{
				string file = detail["report"].ToString();
				string userSummary = @"<details>{0}</details>";
				string formatDetail = @"<detail name=""{0}"">{1}</detail>";
				string formatDesc = @"<description name=""{0}"">{1}</description>";
				string insertDetail = "";

				// The date, computer and detail:type values are required; status, order and
				// summary are written as "-" when absent.
				insertDetail += string.Format(formatDesc,"date",System.Security.SecurityElement.Escape(detail["date"].ToString()));
				insertDetail += string.Format(formatDesc,"computer",System.Security.SecurityElement.Escape(detail["computer"].ToString()));
				insertDetail += string.Format(formatDesc,"type",System.Security.SecurityElement.Escape(detail["detail:type"].ToString()));
				if(detail["detail:status"]!=null)
				{
					insertDetail += string.Format(formatDesc,"status",System.Security.SecurityElement.Escape(detail["detail:status"].ToString()));
				}
				else
				{
					insertDetail += string.Format(formatDesc,"status","-");
				}
				if(detail["detail:order"]!=null)
				{
					insertDetail += string.Format(formatDesc,"order",System.Security.SecurityElement.Escape(detail["detail:order"].ToString()));
				}
				else
				{
					insertDetail += string.Format(formatDesc,"order","-");
				}
				if(detail["detail:summary"]!=null)
				{
					insertDetail += string.Format(formatDesc,"summary",System.Security.SecurityElement.Escape(detail["detail:summary"].ToString()));
				}
				else
				{
					insertDetail += string.Format(formatDesc,"summary","-");
				}
				// Because this value goes in unescaped, text that is not well-formed makes LoadXml
				// below throw and leaves detail.xml unchanged.
				insertDetail += string.Format(formatDesc,"description",detail["detail:description"].ToString());
				path += "/detail.xml";
				
				try
				{
					if(File.Exists(path))
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(path);
						XmlNodeList nodes = doc.SelectNodes("/details/detail");
						// Entries are keyed by name; two entries with the same name make Add
						// throw. Hashtable.Values does not keep file order, so a rewrite may
						// reorder entries.
						Hashtable details = new Hashtable();
						foreach(XmlNode node in nodes)
						{
							DetailFile fileDetail = new DetailFile();
							fileDetail.name = node.Attributes["name"].InnerText;
							fileDetail.detail = node.OuterXml;
							details.Add(fileDetail.name,fileDetail);
						}
						doc.RemoveAll();
						bool insert  = true;
						string detailSummary="";
						// With existing entries A and B, saving B replaces B's entry where it
						// falls and clears insert, while saving C keeps A and B and appends C at
						// the end.
						foreach(DetailFile fileDetail in details.Values)
						{
							string fileName = fileDetail.name;
							string detailString = fileDetail.detail;
							if(fileDetail.name == file)
							{
								fileName = file;
								detailString = string.Format(formatDetail,fileName,insertDetail);
								insert = false;
							}
							detailSummary += detailString;

						}
						if(insert)
						{
							detailSummary += string.Format(formatDetail,file,insertDetail);
						}
						
						detailSummary = string.Format(userSummary,detailSummary);

						doc = new XmlDocument();
						doc.LoadXml(detailSummary);
						doc.Save(path);
					}
					else
					{
						string newDetail = string.Format(formatDetail,file,insertDetail);
						newDetail = string.Format(userSummary,newDetail);
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(newDetail);
						doc.Save(path);
					}
				}
				catch{ throw; }
			}
		}

		/// <summary>
		/// The source is history_directory\file.html, and the copy overwrites show_File; a missing
		/// file or a failure to start the viewer is silently ignored.
		/// </summary>
		public void ShowHistory(string history_directory,string file)
		{
			//copy file report to shortcut folder
			string SourcePath = history_directory + @"\" + file + ".html" ;
			
			//extra show.html view report
			
			try
			{
				File.Copy(SourcePath,show_File,true);
				System.Diagnostics.Process show = new System.Diagnostics.Process();
				show.StartInfo = new System.Diagnostics.ProcessStartInfo(show_File);
				show.Start();
			}
			catch{}
		}
		
		public void ShowHistory(Hashtable detail)
		{
			string format = @"{0}/{1}/{2}/{3}/{4}/{5}";
			string path = string.Format(format,base_Directory,detail["server"].ToString(),
				detail["date"].ToString(),detail["computer"].ToString(),detail["categories"].ToString(),detail["status"].ToString());
			// This creates the folder tree even when nothing was saved there, in which case the
			// copy fails and nothing is shown.
			path = CreateFolder(path);

			ShowHistory(path,detail["report"].ToString());
		}

		/// <summary>
		/// Recursion stops at the first folder holding detail.xml, so its subfolders are never
		/// searched; each HTML file there becomes an entry carrying its detail element's markup, or
		/// "" when detail.xml has no matching entry.
		/// </summary>
		private void CheckFileInFolder(string path,Hashtable list,string SubSringDirectory)
		{
			//process current folder
			DirectoryInfo directory = new DirectoryInfo(path) ;
			if(directory.Exists)
			{
				//if exist detail.xml is report folder
				if(directory.GetFiles("detail.xml").Length>0)
				{
					string detailPath = directory.FullName + "/detail.xml";
					XmlDocument detailXml = new XmlDocument();
					detailXml.Load(detailPath);
					
					//list all file
					foreach (FileInfo file in directory.GetFiles("*.html"))
					{
						// Every ".html" in the name is removed, not just the suffix: "a.html.html"
						// becomes "a".
						string FileName = file.Name.Replace(".html","");
						DetailFile info = new DetailFile();
						info.name = FileName;
						info.showName = "";
						info.path = directory.FullName;
						try
						{
							info.detail = detailXml.SelectSingleNode(string.Format(@"/details/detail[@name=""{0}""]",FileName)).OuterXml ;
						}
						catch
						{
							info.detail = "";
						}
						string hashKey = info.path + "/" + info.name;
						// The key is the hash code of "folder/name", not the string itself.
						list[hashKey.GetHashCode()] = info ;
					}
				}
				else //not report folder
				{
					foreach(DirectoryInfo dir in directory.GetDirectories())
					{
						CheckFileInFolder(dir.FullName,list,SubSringDirectory);
					}
				}
			}
			else
			{
				return ;
			}
		}

		public Hashtable GetListHistory(string server)
		{
			Hashtable list = new Hashtable();
			string path = string.Format(@"{0}/{1}",base_Directory,server);
			// A server with no folder yields an empty table.
			CheckFileInFolder(path,list,base_Directory);
			return list;
		}

		/// <summary>
		/// After both files are deleted, more than one remaining file means other reports share the
		/// folder, so only this entry leaves detail.xml. Otherwise detail.xml is removed and the
		/// folder pruned. With a.html, a.xsl, b.html, b.xsl and detail.xml, deleting a leaves three
		/// files, so DeleteDetail runs. With only a.html, a.xsl and detail.xml, one file is left,
		/// so the folder goes. The method returns "" on success or a message on any error.
		/// </summary>
		public string DeleteHistory(string path,string file)
		{
			try
			{
				File.Delete(string.Format(@"{0}/{1}.html",path,file));
				File.Delete(string.Format(@"{0}/{1}.xsl",path,file));
				
				DirectoryInfo dir = new DirectoryInfo(path) ;
										
				if(dir.GetFiles().Length > 1)
				{
					DeleteDetail(path,file);
				}
				else
				{
					File.Delete(string.Format(@"{0}/detail.xml",path));
					DeleteFolder(dir);
				}
				return "";
			}
			catch
			{
				return "Cannot delete item.";
			}
		}

		/// <summary>
		/// Deletes this folder if it is empty and not the base directory, then repeats for its
		/// parent, stopping at the first non-empty folder or the base.
		/// </summary>
		private void DeleteFolder(DirectoryInfo directory)
		{
			//cannot delete folder report
			if(directory.FullName != new DirectoryInfo(base_Directory).FullName && directory.GetDirectories().Length==0 && directory.GetFiles().Length == 0)
			{
				Directory.Delete(directory.FullName);
				DirectoryInfo parentDirectory = new DirectoryInfo(directory.Parent.FullName);
				DeleteFolder(parentDirectory);
			}
		}

		/// <summary>
		/// Rewrites detail.xml without the entry named mapFile; errors are swallowed, so a failed
		/// rewrite leaves the entry in place.
		/// </summary>
		private void DeleteDetail(string path,string mapFile)
		{
			path += "/detail.xml";
			try
			{
				if(File.Exists(path))
				{
					string userSummary = @"<details>{0}</details>";
					XmlDocument doc = new XmlDocument();
					doc.Load(path);
					XmlNodeList nodes = doc.SelectNodes("/details/detail");
					Hashtable details = new Hashtable();
					foreach(XmlNode node in nodes)
					{
						DetailFile fileDetail = new DetailFile();
						fileDetail.name = node.Attributes["name"].InnerText;
						fileDetail.detail = node.OuterXml;
						details.Add(fileDetail.name,fileDetail);
					}
					doc.RemoveAll();
					string detailSummary="";
					foreach(DetailFile fileDetail in details.Values)
					{
						string detailString = fileDetail.detail;
						if(fileDetail.name != mapFile)
						{
							detailSummary += detailString;
						}
					}

					detailSummary = string.Format(userSummary,detailSummary);

					doc = new XmlDocument();
					doc.LoadXml(detailSummary);
					doc.Save(path);
				}
			}
			catch{}

		}

		/// <summary>
		/// Returns false for any input.
		/// </summary>
		public bool CheckExistReport(Hashtable detail)
		{
			return false;
		}

		/// <summary>
		/// Follows the same steps as SaveHistory, except that the folder is
		/// base/server/date/computer/folder and the stylesheet comes from XSLCompare without the
		/// detail table. Malformed xmlText throws because it is parsed before the try block, while
		/// later failures return "Cannot save report".
		/// </summary>
		public string SaveCompare(string xmlText,Hashtable detail)
		{
			// save report to temp folder
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.LoadXml(xmlText);
			try
			{
				if(!SaveXml(temp_File,xml)) throw new IOException("Cannot write " + temp_File);
			
				string format = @"{0}/{1}/{2}/{3}/{4}";
				string folder = string.Format(format,base_Directory,detail["server"].ToString(),
					detail["date"].ToString(),detail["computer"].ToString(),detail["folder"].ToString());
				folder = CreateFolder(folder);

				string xslPath = folder + @"\" + detail["report"].ToString() + ".xsl" ;
				string htmlPath = folder + @"\" + detail["report"].ToString() + ".html" ;
			
				//save html for history and save xsl for show
				string resource = template2_xsl;
				XMLUtil.XSLCompare(temp_File,resource,xslPath);
				XMLUtil.XMLToHtmlFile(xslPath,temp_File,htmlPath);

				//save detail to xml
				SaveDetail(detail,folder);
				return "";

			}
			catch
			{
				return "Cannot save report";
			}
		}

		/// <summary>
		/// Uses the same folder layout as SaveCompare and SaveLastUpdate, so it opens reports saved
		/// by either one.
		/// </summary>
		public void ShowCompare(Hashtable detail)
		{
			string format = @"{0}/{1}/{2}/{3}/{4}";
			string path = string.Format(format,base_Directory,detail["server"].ToString(),
				detail["date"].ToString(),detail["computer"].ToString(),detail["folder"].ToString());
			path = CreateFolder(path);

			ShowHistory(path,detail["report"].ToString());
		}
		
		/// <summary>
		/// Matches SaveCompare, except that the stylesheet comes from XSLLastUpdate, which also
		/// receives the detail table.
		/// </summary>
		public string SaveLastUpdate(string xmlText,Hashtable detail)
		{
			// save report to temp folder
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			xml.LoadXml(xmlText);
			try
			{
				if(!SaveXml(temp_File,xml)) throw new IOException("Cannot write " + temp_File);
			
				string format = @"{0}/{1}/{2}/{3}/{4}";
				string folder = string.Format(format,base_Directory,detail["server"].ToString(),
					detail["date"].ToString(),detail["computer"].ToString(),detail["folder"].ToString());
				folder = CreateFolder(folder);

				string xslPath = folder + @"\" + detail["report"].ToString() + ".xsl" ;
				string htmlPath = folder + @"\" + detail["report"].ToString() + ".html" ;
			
				//save html for history and save xsl for show
				string resource = template2_xsl;
				XMLUtil.XSLLastUpdate(detail,temp_File,resource,xslPath);
				XMLUtil.XMLToHtmlFile(xslPath,temp_File,htmlPath);

				//save detail to xml
				SaveDetail(detail,folder);
				return "";

			}
			catch
			{
				return "Cannot save report";
			}
		}


	}
}

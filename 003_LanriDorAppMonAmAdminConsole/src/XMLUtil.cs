/*
 * Static helpers that turn report data into HTML, or into XSL stylesheets for a later transform.
 * XSLSummary, XSLDetail, XSLCompare and XSLLastUpdate share one pattern: look up fragment template
 * paths in Reports/config/Report_Directory.xml under the application base directory, read the main
 * template from XSLTemplate, fill its {0}, {1} and {2} with the data set name, an info block and
 * generated rows, and overwrite XSLOutput as UTF-8. GetInfo builds the info block and
 * GenUpperColumn the grouped header cells. Every template is a string.Format pattern, so any
 * literal brace in one must be doubled.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.IO;
using System.Text;
using System.Xml.Xsl;
using System.Xml.XPath;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
    /// <summary>
    /// XMLUtil에 대한 요약 설명입니다.
    /// utility(테스트용)
    ///   , 실제 적용시 위치가 변경될 수 있다.
    ///   , static method로 구현하여 두 객체에서 공유
    /// </summary>
    public class XMLUtil
    {
        #region DataSetToHtml
        /// <summary>
        /// Emits one header row of column names, then one row per DataRow with cells read by column
        /// position; for 2 columns and 1 row the result is a table with two TR elements of two TD
        /// each.
        /// </summary>
        public static string DataSetToHtml(DataTable dt)
        {
            int rowCount = dt.Rows.Count;
            int columnCount = dt.Columns.Count;
            string tableStyle = "<TABLE Border = 1>\n{0}</TABLE>\n";
            string columnStyle = "\t\t<TD>{0}</TD>\n";
            string rowStyle = "\t<TR>{0}</TR>\n";
            string columns = string.Empty;
            string rows = string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (DataColumn column in dt.Columns)
            {
                columns += string.Format(columnStyle, column.ColumnName);
            }
            sb.AppendFormat(rowStyle, columns);
            columns = string.Empty;
            foreach (DataRow row in dt.Rows)
            {
                for (int i = 0; i < columnCount; i++)
                {
                    // An empty cell gets &nbsp; so the browser still draws its border.
                    columns += string.Format(columnStyle, (row[i].ToString()==string.Empty)?"&nbsp;":row[i].ToString());
                }
                sb.AppendFormat(rowStyle, columns);
                columns = string.Empty;
            }
            return string.Format(tableStyle, sb.ToString());
        }
        #endregion

        #region XMLToHtmlFile
        /// <summary>
        /// xml파일을 xsl을 이용하여 원하는 html파일로 변환하여 내보내준다.
        /// </summary>
        /// <param name="xslfile"> xsl파일의 경로 </param>
        /// <param name="xmlfile"> xml파일의 경로 </param>
        /// <param name="htmlfile"> html을 만드는 파일경로 </param>
        public static void XMLToHtmlFile(string xslfile, string xmlfile, string htmlfile)
        {
            // Any load or transform failure is written to the console and passed on to the
            // caller.
            try
            {
                // The XSL is loaded and compiled before the XML is read, so a bad stylesheet fails
                // before the input is opened.
                XslTransform xslTrans = new XslTransform();
                xslTrans.Load(xslfile);    // xslt 파일의 경로

                XPathDocument doc = new XPathDocument(xmlfile);   //xml 파일의 경로

                // XmlTextWriter creates htmlfile, or overwrites it, with UTF-8 encoding.
                XmlWriter writer = new XmlTextWriter(htmlfile, System.Text.Encoding.UTF8);
                // The writer is closed even when Transform throws, so the output file is released.
                try
                {
                    xslTrans.Transform(doc, null, writer, null);
                }
                finally
                {
                    writer.Close();
                }
            }
            catch (XsltCompileException xslta)
            {
                Console.WriteLine("XMLTOHTML XSL : " + xslta.Message);
                throw;
            }
            catch (Exception e)
            {
                Console.WriteLine("XMLTOHTML : " + e.Message);
                throw;
            }
        }
        #endregion

        #region XSLSummary
        /// <summary>
        /// Builds an XSL summary stylesheet from the schema of XMLData, one header block plus row
        /// template per table, with the last table treated as the group-value table once there are
        /// two or more.
        /// </summary>
        public static void XSLSummary(System.Collections.Hashtable detail, string XMLData, string XSLTemplate, string XSLOutput)
        {
            XmlDocument dc = new XmlDocument();
            StreamReader reader;
            dc.Load(System.AppDomain.CurrentDomain.BaseDirectory + "/Reports/config/Report_Directory.xml");

            // If the config has no entry of that name, SelectSingleNode returns null and reading
            // InnerText throws.
            string t_html = System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"template1_html\"]").InnerText;
            
            XmlDataDocument xmldoc = new XmlDataDocument();
            reader = new StreamReader(XSLTemplate);
            string mainString = reader.ReadToEnd(); reader.Close();
            // Only the schema is read, so the tables have columns but no rows; just column and
            // table names go into the stylesheet.
            xmldoc.DataSet.ReadXmlSchema(XMLData);
            reader = new StreamReader(t_html);
            string html = reader.ReadToEnd();
            reader.Close();
            // A nowrap cell holding {0} followed by a non-breaking space; it is reused for header
            // text and, through firstRowFormat, for value cells.
            string columnFormat = "<td><xsl:attribute name='nowrap'></xsl:attribute>\r\n{0}&#xA0;\r\n</td>\r\n";
            string firstRowFormat = string.Format(columnFormat,
                                                    "<font><xsl:attribute name='size'>2</xsl:attribute><xsl:attribute name='face'>Tahoma</xsl:attribute><xsl:attribute name='color'>#666666</xsl:attribute><xsl:value-of select='{0}/text()'/>&#xA0;</font>");
            // {0} names the field whose value becomes the cell's rowspan and {1} the field shown
            // in it.
            string firstColumnFormat = "<td><xsl:attribute name=\"valign\">middle</xsl:attribute><xsl:attribute name=\"rowspan\"><xsl:value-of select='{0}/text()'/></xsl:attribute><xsl:attribute name='nowrap'></xsl:attribute>\r\n" +
                                       "<font><xsl:attribute name='size'>2</xsl:attribute><xsl:attribute name='face'>Tahoma</xsl:attribute><xsl:attribute name='color'>#666666</xsl:attribute><xsl:value-of select='{1}/text()'/>&#xA0;</font>&#xA0;\r\n</td>\r\n";
            // The MachineName cell is emitted only for records whose CountName is above 0, and it
            // spans CountName rows.
            string ifString = "<xsl:if test=\"CountName > 0\">{0}</xsl:if>";
            // Handed to GenUpperColumn as the attribute pattern, where {0} is the attribute name
            // (colspan or rowspan) and {1} its value.
            string lowFormat = "<xsl:attribute name='background'>top_left.jpg</xsl:attribute><xsl:attribute name='{0}'>{1}</xsl:attribute>";
            string subFirstRow = string.Empty;
            string subSecondRow = string.Empty;
            string totalRows = string.Empty;
            
            if (xmldoc.DataSet.Tables.Count >= 1)
            {
                int tableCount = xmldoc.DataSet.Tables.Count;
                // With two or more tables the last one is left out here and handled below; for 3
                // tables this loop visits indices 0 and 1.
                if (tableCount >= 2)
                    tableCount -= 1;
                for (int i = 0; i < tableCount; i++)
                {
                    subFirstRow = string.Empty;
                    // The header starts with GenUpperColumn's upper cells; the lower header cells
                    // added at 203 follow its opened second row.
                    subSecondRow = GenUpperColumn(xmldoc.DataSet.Tables[i], columnFormat, lowFormat);
                    DataTable dt = xmldoc.DataSet.Tables[i];
                    int columnCount = dt.Columns.Count;
                    foreach (DataColumn Column in dt.Columns)
                    {
                        if (Column.ColumnName == "MachineName")
                        {
                            string tmpColumnFormat = string.Format(firstColumnFormat, "CountName", Column.ColumnName.Replace(" ", "_x0020_"));
                            subFirstRow += string.Format(ifString, tmpColumnFormat);
                        }
                        else if (Column.ColumnName != "CountName")
                        {
                            if (Column.ColumnName.IndexOf(":") != -1)
                            {
                                // Keeps the text after the second colon: for "CPU:Usage:Avg" the
                                // second colon is at index 9, so Remove(0, 10) leaves "Avg"; with
                                // a single colon the search gives -1, Remove(0, 0) changes nothing
                                // and the whole name is used.
                                subSecondRow += string.Format(columnFormat, 
                                    Column.ColumnName.Remove(0, Column.ColumnName.IndexOf(":", Column.ColumnName.IndexOf(":")+1)+1));
                            }
                            // 48 to 57 are the ASCII digits. An XML element name cannot start with
                            // a digit, so the leading digit is written as _x003N_; "1 Min" becomes
                            // "_x0031_" + "_x0020_Min".
                            if (Column.ColumnName[0] >= 48 && Column.ColumnName[0] <= 57)
                            {
                                string columnName = "_x003" + Column.ColumnName[0] + "_" + Column.ColumnName.Replace(" ", "_x0020_").Remove(0, 1);
                                subFirstRow += string.Format(firstRowFormat, columnName.Replace(":", "_x003A_"));
                            }
                            else
                            {
                                // Spaces and colons are escaped the way XmlConvert encodes element
                                // names, so the select path matches the element the DataSet
                                // writes.
                                subFirstRow += string.Format(firstRowFormat, Column.ColumnName.Replace(" ", "_x0020_").Replace(":", "_x003A_"));
                            }
                        }
                    }
                    // The t_html pattern takes {0} header cells, {1} table name and {2} value
                    // cells.
                    totalRows += string.Format(html, subSecondRow, xmldoc.DataSet.Tables[i].TableName, subFirstRow);
                }
            }
            // Every column of the last table becomes a plain header and value cell, with no
            // MachineName or CountName handling.
            if (xmldoc.DataSet.Tables.Count >= 2)
            {
                subFirstRow = string.Empty;
                subSecondRow = string.Empty;
                // group value only
                foreach(DataColumn indexColumn in xmldoc.DataSet.Tables[xmldoc.DataSet.Tables.Count-1].Columns)
                {
                    subSecondRow += string.Format(columnFormat, indexColumn.ColumnName);
                    if (indexColumn.ColumnName[0] >= 48 && indexColumn.ColumnName[0] <= 57)
                    {
                        string columnName = "_x003" + indexColumn.ColumnName[0] + "_" + indexColumn.ColumnName.Replace(" ", "_x0020_").Remove(0, 1);
                        subFirstRow += string.Format(firstRowFormat, columnName.Replace(":", "_x003A_"));
                    }
                    else
                    {
                        subFirstRow += string.Format(firstRowFormat, indexColumn.ColumnName.Replace(" ", "_x0020_").Replace(":", "_x003A_"));
                    }
                }
                // The group-value block is put in front, so it comes first in the output.
                totalRows = string.Format(html, subSecondRow, 
                    xmldoc.DataSet.Tables[xmldoc.DataSet.Tables.Count-1].TableName, subFirstRow) + totalRows;
            }
            // The main template takes {0} data set name, {1} info block and {2} the blocks built
            // above.
            mainString = string.Format(mainString, xmldoc.DataSet.DataSetName,
                GetInfo(detail), totalRows);

			
            StreamWriter writer = new StreamWriter(XSLOutput, false, System.Text.Encoding.UTF8);
            writer.Write(mainString);
            writer.Close();
        }

		/// <summary>
		/// Returns an empty string when detail is null; otherwise fills the all-info template with
		/// detail values and the filter rows parsed from detail:description.
		/// </summary>
		private static string GetInfo(Hashtable detail)
		{
			XmlDocument dc=new XmlDocument();
			dc.Load(System.AppDomain.CurrentDomain.BaseDirectory + "/Reports/config/Report_Directory.xml");

			string t_html_row=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"font_filter_template_html\"]").InnerText;
			string t_html_all=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"all_info_template_html\"]").InnerText;

			StreamReader reader; 
			reader = new StreamReader(t_html_row);
			string tableColumn1 = reader.ReadToEnd();
			reader.Close();

			reader= new StreamReader(t_html_all);
			string strInfom = reader.ReadToEnd();
			reader.Close();

			string row="";
			if(detail!=null)
			{
				XmlDocument gdoc=new XmlDocument();
				// With no resolver, the parser does not fetch external DTDs or entities named in
				// the description.
				gdoc.XmlResolver=null;
				// The description is inserted as markup, so it must be a well-formed fragment or
				// LoadXml throws.
				string strDescription=detail["detail:description"].ToString();
				
				strDescription=string.Format("<description name=\"description\">{0}</description>", strDescription);
				gdoc.LoadXml(strDescription);
			
				XmlNodeList nlstFilter=gdoc.SelectNodes("/description/desdata[@name=\"filter\"]/filterdata");
				int Rows=0;
			
				string strRow="<tr>{0}</tr>";

				string strTableRow="";
				foreach (XmlNode node in nlstFilter)
				{
					// Rows counts cells in the current table row; at 2 the row is flushed before
					// the next filter starts a new one.
					if(Rows==2)
					{
						row+=string.Format(strRow, strTableRow);
						Rows=0;
					}
					if(Rows==0)
						strTableRow="";
					string strOperation=ClientMonReportsView.GetXmlToOperator(node.Attributes["operation"].InnerText);

					// A filter with name CPU and value 80 yields "+ CPU <operator text> 80".
					string strTemp= "+ "+node.Attributes["name"].InnerText+" "+strOperation+" "+node.Attributes["value"].InnerText;
					strTemp= CAmEntityHelper.CorrectXmlString(strTemp);
					// The row-cell pattern takes {0} width and {1} text, so two filters share one
					// row at 50% each.
					strTableRow+=string.Format(tableColumn1, "50%",strTemp);
					Rows++;
				}
				// An odd last filter gets an empty partner cell; for 3 filters the first row is
				// flushed inside the loop and the second is padded and flushed here.
				if(strTableRow!="")
				{
					if(Rows==1)
					{
						strTableRow+=string.Format(tableColumn1, "50%","");
						Rows=2;
					}
					if(Rows==2)
					{
						row+=string.Format(strRow, strTableRow);
					}
				}
				// computer, date, detail:status and detail:type must be present: a missing key
				// gives null from the Hashtable and ToString throws. Only order and summary fall
				// back to "-".
				string InfoComputer=	detail["computer"].ToString();
				string InfoData=		detail["date"].ToString();
				string InfoStatus=		detail["detail:status"].ToString();
				string InfoOrder="-";
				if(detail["detail:order"]!=null)
					InfoOrder=detail["detail:order"].ToString();
				string InfoSummary="-";
				if(detail["detail:summary"]!=null)
					InfoSummary=detail["detail:summary"].ToString();
				string InfoType=		detail["detail:type"].ToString();

				string strTempTable=strInfom;
				// The all-info pattern takes seven values in this order, with the filter rows as
				// {6}.
				row=string.Format(strTempTable,InfoComputer,InfoData,InfoStatus,InfoType, InfoOrder, InfoSummary, row);
			}
			return row;
		}
		#endregion

 

        #region XSLDetail
        /// <summary>
        /// Builds an XSL detail stylesheet from the full data of XMLData, grouping tables by the
        /// text before the first colon of their names.
        /// </summary>
        public static void XSLDetail(Hashtable detail, string XMLData, string XSLTemplate, string XSLOutput)
        {
			string infoString=string.Empty;
			string subString=string.Empty;
			string TemplateXmlSystemInformation=string.Empty;
			Hashtable totalTable=new Hashtable();
			ArrayList arrLevel1=new ArrayList();
            XmlDocument dc=new XmlDocument();
			dc.Load(System.AppDomain.CurrentDomain.BaseDirectory + "/Reports/config/Report_Directory.xml");

			string template51_html=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"single_parent_category_template_html\"]").InnerText;
			string template52_html=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"single_category_template_html\"]").InnerText;
			string template53_html=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"single_category_id_template_html\"]").InnerText;
			string template54_html=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"single_category_val_template_html\"]").InnerText;
			string t_all_info_html=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"single_category_info_template_html\"]").InnerText;

			StreamReader reader;
			XmlDataDocument xmldoc = new XmlDataDocument();
			reader = new StreamReader(XSLTemplate);
			string mainTemplateString = reader.ReadToEnd(); reader.Close();
			xmldoc.DataSet.ReadXml(XMLData);
			reader = new StreamReader(template51_html);
			string subBigTemplateString = reader.ReadToEnd();
			reader.Close();
			reader = new StreamReader(template52_html);
			string subTableTemplateString = reader.ReadToEnd();
			reader.Close();
			reader = new StreamReader(template53_html);
			string infoTemplateString = reader.ReadToEnd();
			reader.Close();
			reader = new StreamReader(template54_html);
			string valTemplateString = reader.ReadToEnd();
			reader.Close();
			reader = new StreamReader(t_all_info_html);
			string t_all_info = reader.ReadToEnd();
			reader.Close();
			if(xmldoc.DataSet.Tables.Count>=1)
			{
				foreach(DataTable DT in xmldoc.DataSet.Tables)
				{
					infoString="";
					// HDID is 1 only when exactly one row has DID = 1; Select throws if a table
					// has no DID column.
					Int32 iRowHeader=DT.Select("DID = 1").Length;
					int HDID=0;
					if(iRowHeader==1)
					{
						HDID=1;
					}
					infoString+=string.Format(infoTemplateString, DT.Select("DID = 1").Length, "DID", HDID);
					// H, Row Header
					infoString+=string.Format(valTemplateString, "ColumnHeader");
					// B, Row Data
					infoString+=string.Format(valTemplateString, "Data");
					string[] arrData=DT.TableName.Split(':');

					if(DT.Rows.Count>0)
					{
						if(arrData.Length>0)
						{
							string strKey=arrData[0];
							// "Disk:Drive C" gives group key "Disk" and subheader "Drive C". A
							// name with no colon becomes its own key but never matches the "key:"
							// prefix at 417, so it is left out of the output.
							string subHeader=DT.TableName.Replace(strKey+":","");
							string subTableString=string.Format(subTableTemplateString, subHeader, DT.TableName.Replace(":", "_x003A_").Replace(" ", "_x0020_"), infoString);
							// Only the first section per table name is kept.
							if(totalTable[DT.TableName] == null)
							{
								totalTable.Add(DT.TableName, subTableString);
								// arrLevel1 keeps group keys in first-seen order, which sets the
								// order of the groups in the output.
								if(arrLevel1.IndexOf(strKey) < 0)
								arrLevel1.Add(strKey);
							}
						}
					}
				}
			}

			if(arrLevel1.Count>0 && totalTable.Count >0)
			{
				foreach(string item1 in arrLevel1)
				{
					string itemLevel2="";

					IDictionaryEnumerator enumerator = totalTable.GetEnumerator();
					while(enumerator.MoveNext())
					{
						string key = enumerator.Key.ToString();
						string val = enumerator.Value.ToString();
						// Hashtable order is not defined, so section order within a group may
						// vary.
						if(key.StartsWith(item1 + ":"))
						{
							itemLevel2 += val;
						}
					}
	
					if(itemLevel2!="")
					{
						// The parent pattern takes {0} group key and {1} its concatenated
						// sections; a group with no sections is skipped.
						subString += string.Format(subBigTemplateString, item1, itemLevel2);
					}
				}
			}

			// Only computer and date are used here; with a null detail the info block stays empty.
			if(detail!=null)
			{
				string InfoComputer=	detail["computer"].ToString();
				string InfoData=		detail["date"].ToString();
				TemplateXmlSystemInformation=string.Format(t_all_info,InfoComputer,InfoData);
			}

			mainTemplateString = string.Format(mainTemplateString, xmldoc.DataSet.DataSetName,
				TemplateXmlSystemInformation, subString);
			StreamWriter writer = new StreamWriter(XSLOutput, false, System.Text.Encoding.UTF8);
			writer.Write(mainTemplateString);
			writer.Close();
		}



        #endregion

		#region XSLCompare
		/// <summary>
		/// Builds an XSL comparison stylesheet; table names are expected as group:part:part, and
		/// its main template gets an empty info block.
		/// </summary>
		public static void XSLCompare(string XMLData, string XSLTemplate, string XSLOutput)
		{
			XmlDocument dc=new XmlDocument();
			dc.Load(System.AppDomain.CurrentDomain.BaseDirectory + "/Reports/config/Report_Directory.xml");

			string template4_html=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"template4_html\"]").InnerText;
			string template5_html=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"template5_html\"]").InnerText;

			XmlDataDocument xmldoc = new XmlDataDocument();
			xmldoc.DataSet.ReadXml(XMLData);

			StreamReader reader;
			reader=new StreamReader(XSLTemplate);
			string mainString=reader.ReadToEnd();
			reader.Close();

			reader= new StreamReader(template4_html);
			string subTemplateString=reader.ReadToEnd();
			reader.Close();


			reader= new StreamReader(template5_html);
			string template53_html=reader.ReadToEnd();
			reader.Close();

			string tableString=string.Empty;
			string subString=string.Empty;
			string dataString=string.Empty;
			string firstColumnFormat =	"<td><xsl:attribute name='nowrap'> </xsl:attribute>"+ 
										"<font><xsl:attribute name='size'>2</xsl:attribute>" + 
										"<xsl:attribute name='face'>Tahoma</xsl:attribute>" + 
										"<xsl:attribute name='color'>#666666</xsl:attribute>" + 
										"<xsl:value-of select='{0}/text()'/></font>&#xA0;</td>";
			string CountFormat =		"<xsl:if test=\"position() mod {0} = 1\"><td><xsl:attribute name='nowrap'> </xsl:attribute><xsl:attribute name='rowspan'>{2}</xsl:attribute>"+
										"<xsl:attribute name='width'>25</xsl:attribute>"+
										"<xsl:value-of select='{3}/text()'/>&#xA0;</td></xsl:if>";
			string lastColumnFormat =	"<td><xsl:attribute name='nowrap'> </xsl:attribute>" + 
										"<xsl:attribute name='width'>25</xsl:attribute>" +
										"<xsl:attribute name='background'>top_left.jpg</xsl:attribute>" + 
										"<xsl:value-of select='{0}/text()'/>&#xA0;</td>";
											
			Hashtable htSubString=new Hashtable();
			ArrayList htGroupKey=new ArrayList();
			if(xmldoc.DataSet.Tables.Count >= 1)
			{
				foreach(DataTable DT in xmldoc.DataSet.Tables)
				{
					string tmpstring = string.Empty;
					// With exactly one DID = 1 row a plain DID cell is used; otherwise, for N such
					// rows, the cell is emitted at positions 1, N+1, 2N+1 and spans N rows.
					// CountFormat never uses argument {1}, which string.Format allows.
					if(DT.Select("DID = 1").Length == 1)
					{
						tmpstring += string.Format(lastColumnFormat, "DID");
					}
					else
					{
						tmpstring += string.Format(CountFormat,DT.Select("DID = 1").Length,
							DT.Select("DID = 1").Length, DT.Select("DID = 1").Length, "DID");
					}
					tmpstring += string.Format(firstColumnFormat, "ColumnHeader");
					tmpstring += string.Format(firstColumnFormat, "BeforeData");
					tmpstring += string.Format(firstColumnFormat, "NowData");
					tableString = tmpstring;
					// Tables whose name has no colon, or that have no rows, are skipped.
					if(DT.TableName.IndexOf(":") != -1 && DT.Rows.Count>0)
					{
						string[] arrString=DT.TableName.Split(':');
						if(htSubString[arrString[0]] == null)
						{
							htGroupKey.Add(arrString[0]);
							htSubString.Add(arrString[0],"");
						}
						subString=htSubString[arrString[0]].ToString();
						// A name with a single colon has no arrString[2] and throws here. For 4
						// rows the pattern gets 7 for {1} and 6 for {3}; only this method also
						// escapes square brackets.
						subString+=string.Format(subTemplateString, arrString[1], DT.Rows.Count + 3, arrString[2], DT.Rows.Count + 2,
							DT.TableName.Replace(":", "_x003A_").Replace(" ", "_x0020_").Replace("[","_x005B_").Replace("]","_x005D_"), tableString);
						htSubString[arrString[0]] = subString;
					}
				}
			}
			// Groups are emitted in sorted key order, not in table order.
			htGroupKey.Sort();
			dataString="";
			foreach (string key in  htGroupKey)
			{
				dataString += string.Format(template53_html, key, htSubString[key].ToString());
			}
			mainString = string.Format(mainString, xmldoc.DataSet.DataSetName,"",dataString);
			StreamWriter writer = new StreamWriter(XSLOutput, false, System.Text.Encoding.UTF8);
			writer.Write(mainString);
			writer.Close();
		}
		#endregion

		/// <summary>
		/// Builds an XSL last-update stylesheet with one section per table, each row showing its
		/// position number, MachineName, State and LastUpdate.
		/// </summary>
		public static void XSLLastUpdate(System.Collections.Hashtable detail, string XMLData, string XSLTemplate, string XSLOutput)
		{
			XmlDocument dc=new XmlDocument();
			dc.Load(System.AppDomain.CurrentDomain.BaseDirectory + "/Reports/config/Report_Directory.xml");

			string template6_html=System.AppDomain.CurrentDomain.BaseDirectory + dc.SelectSingleNode("/directories/directory[@name=\"template6_html\"]").InnerText;

			XmlDataDocument xmldoc = new XmlDataDocument();
			xmldoc.DataSet.ReadXml(XMLData);

			StreamReader reader;
			reader = new StreamReader(XSLTemplate);
			string mainString = reader.ReadToEnd(); reader.Close();

			reader= new StreamReader(template6_html);
			string subTemplateString=reader.ReadToEnd();
			reader.Close();

			string tableString=string.Empty;
			string dataString=string.Empty;
			string firstColumnFormat = "<td><xsl:attribute name='nowrap'> </xsl:attribute>"+ 
									   "<font><xsl:attribute name='size'>2</xsl:attribute>"+
									   "<xsl:attribute name='face'>Tahoma</xsl:attribute>"+
									   "<xsl:attribute name='color'>#666666</xsl:attribute>"+
									   "<xsl:value-of select='{0}/text()'/></font>&#xA0;</td>";
			// Unlike the other cells this one is not a format pattern; it prints the XPath
			// position() of the current node, numbering the rows.
			string CountFormat =   "<td><xsl:attribute name='nowrap'> </xsl:attribute>"+ 
									   "<font><xsl:attribute name='size'>2</xsl:attribute>"+
									   "<xsl:attribute name='face'>Tahoma</xsl:attribute>"+
									   "<xsl:attribute name='color'>#666666</xsl:attribute>"+
									   "<xsl:value-of select='position()'/></font>&#xA0;</td>";

			if(xmldoc.DataSet.Tables.Count >= 0)
			{
                string tmpstring;
				foreach(DataTable DT in xmldoc.DataSet.Tables)
				{
					string subString=string.Empty;
					tmpstring = CountFormat;
					tmpstring += string.Format(firstColumnFormat, "MachineName");
					tmpstring += string.Format(firstColumnFormat, "State");
					tmpstring += string.Format(firstColumnFormat, "LastUpdate");
					subString = tmpstring;
                    // Each section is put in front of the earlier ones, so tables A then B come
                    // out as B then A.
                    tableString = string.Format(subTemplateString, DT.TableName ,DT.TableName.Replace(":", "_x003A_").Replace(" ", "_x0020_"), subString) + tableString;
				}
			}

			// Shares GetInfo with XSLSummary, so the same required detail keys apply.
			mainString = string.Format(mainString, xmldoc.DataSet.DataSetName,GetInfo(detail),tableString);
			StreamWriter writer = new StreamWriter(XSLOutput, false, System.Text.Encoding.UTF8);
			writer.Write(mainString);
			writer.Close();
		}



        /// <summary>
        /// Builds the upper header row for XSLSummary. Consecutive columns sharing the text before
        /// their first colon merge into one cell whose colspan is the run length and whose label is
        /// the middle part of the run's first column. Columns with no colon, except CountName, get
        /// a rowspan 2 cell. For MachineName, CPU:Usage:Avg, CPU:Usage:Max, Mem:Free:Min the cells
        /// are MachineName, Usage with colspan 2, and Free with colspan 1.
        /// </summary>
        private static string GenUpperColumn(DataTable dt, string sColumnStyle, string sAttribute)
        {
            string resultString = string.Empty;
            string subColumn = string.Empty;
            string firstColumnName = string.Empty;
            int colspan = 0;
            
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (dt.Columns[i].ColumnName.IndexOf(":") != -1)
                {
                    // :가 2개인 경우도 존재
                    if (firstColumnName != dt.Columns[i].ColumnName.Substring(0, dt.Columns[i].ColumnName.IndexOf(":")))
                    {
                        // 다음 데이터와 next column을 만듬
                        // 그 전에 전당 가진 column값을 output에 더함
                        if (colspan != 0)
                            resultString += string.Format(sColumnStyle, string.Format(sAttribute, "colspan", colspan)
                                + subColumn);
                        subColumn = dt.Columns[i].ColumnName;
                        firstColumnName = subColumn.Substring(0, subColumn.IndexOf(":"));
                        subColumn = subColumn.Remove(0, subColumn.IndexOf(":") + 1);
                        // A column name with a colon must contain a second one; otherwise IndexOf
                        // returns -1 and Substring throws.
                        subColumn = subColumn.Substring(0, subColumn.IndexOf(":"));
                        colspan = 1;
                    }
                    else
                    {
                        // 다음 데이터 개수 추가 체크
                        colspan += 1;
                    }
                }
                else
                {
                    // :에 의해 나눠지는 column이 없는 경우
                    if (dt.Columns[i].ColumnName != "CountName")
                        resultString += string.Format(sColumnStyle, string.Format(sAttribute, "rowspan", "2")
                            + dt.Columns[i].ColumnName);
                }
            }
            // 기존에 멀티헤더가 아닌 경우
            if (colspan == 0)
            {
                // DB에서 group by column만 뽑은경우
                // single header mode
                resultString = string.Empty;
                // Without grouped columns every column, CountName included, gets a plain cell and
                // no second row is opened.
                foreach (DataColumn column in dt.Columns)
                {
                    resultString += string.Format(sColumnStyle, column.ColumnName);
                }
				return resultString;
            }
            // The last run is never flushed inside the loop, so it is added here.
            resultString += string.Format(sColumnStyle, string.Format(sAttribute, "colspan", colspan) + subColumn);
			// Closes the upper row and opens the second, so the caller's lower header cells land
			// beneath the grouped cells.
			return resultString + "</tr><tr><xsl:attribute name='bgcolor'>#CED3E7</xsl:attribute>";
        }

    }
}

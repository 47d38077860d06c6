/*
 * Builds XML fragments that describe the local machine's hardware, operating system, installed
 * software, processes and network, selected by a request path such as
 * "/details/storage/partitions". InitResourceProc fills a static table that maps path prefixes to
 * builder methods. GetClientResource picks the builder for a path, passes the rest of the path on
 * as "subpath", and appends any error messages gathered on the calling thread. Most builders get
 * their rows from QueryWMI, which returns strings that are already XML-escaped, and emit <item
 * caption value> elements with <subitem> children. Other builders read files in the cache folder,
 * the registry, or System.Diagnostics.Process, and escape those values themselves.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Management;
using Microsoft.Win32;
using LanriDor.AppMon.AmModule;
namespace LanriDor.AppMon.AmModule {
/// <summary>
/// All members are static. InitResourceProc has to run before GetClientResource; until it does,
/// ResProc is empty and every request returns an empty string.
/// </summary>
internal class CAmClientResource {
	/// <summary>
	/// GetCResProc Delegate : /details/ 以下以後の特定のノードのリソース情報を提供する
	/// </summary>
	private delegate string GetCResProc(Hashtable param, bool refresh);
	/// <summary>
	/// Maps a thread id to the error messages collected while that thread served one request.
	/// Every access locks SyncRoot, because QueryWMI appends to it from whichever thread calls it.
	/// </summary>
	private static Hashtable ExceptionTable = new Hashtable();
	/// <summary>
	/// Maps each "/details/..." prefix to its builder delegate. InitResourceProc fills it and
	/// GetClientResource reads it. The direct lookup uses Hashtable's default case-sensitive key
	/// equality; only the prefix fallback ignores case.
	/// </summary>
	private static Hashtable ResProc = new Hashtable();

	/// <summary>
	/// InitResourceProc : リソース取得メソッドのリスト（Hashtable）を初期化
	/// </summary>
	public static void InitResourceProc() {
		// Clearing and refilling under SyncRoot stops two InitResourceProc calls from interleaving
		// their entries. Calling it again rebuilds the same set of keys.
		lock( ResProc.SyncRoot ) {
			ResProc.Clear();
			// A request path must start with one of these keys. Whatever follows the key (for
			// example "/cpu" in "/details/motherboard/cpu") becomes the builder's subpath and
			// picks which section it emits.
			ResProc["/details/summary"] = new GetCResProc(GetCResSummary);
			ResProc["/details/body"] = new GetCResProc(GetCResBody);
			ResProc["/details/display"] = new GetCResProc(GetCResDisplay);
			ResProc["/details/motherboard"] = new GetCResProc(GetCResMotherboard);
			ResProc["/details/multimedia"] = new GetCResProc(GetCResMultiMedia);
			ResProc["/details/network"] = new GetCResProc(GetCResNetwork);
			ResProc["/details/operating_system"] = new GetCResProc(GetCResOS);
			ResProc["/details/security"] = new GetCResProc(GetCResSecurity);
			ResProc["/details/software"] = new GetCResProc(GetCResSoftware);
			ResProc["/details/storage"] = new GetCResProc(GetCResStorage);
			ResProc["/details/human_interface"] = new GetCResProc(GetCResHumanInterface);
			ResProc["/details/ports"] = new GetCResProc(GetCResPorts);
			ResProc["/details/usb"] = new GetCResProc(GetCResUsb);
			ResProc["/details/printer"] = new GetCResProc(GetCResPrinter);
			ResProc["/details/os_hotfixes"] = new GetCResProc(GetCResOsHotFixes);
			ResProc["/details/system_drivers"] = new GetCResProc(GetCResSystemDrivers);
			ResProc["/details/services"] = new GetCResProc(GetCResServices);
			ResProc["/details/system_dll"] = new GetCResProc(GetCResDLLs);
			// The processes builder ignores subpath. The threads and modules builders below read a
			// "processid" entry from the parameters rather than a subpath.
			ResProc["/details/processes"] = new GetCResProc(GetCResProcesses);
			ResProc["/details/threads"] = new GetCResProc(GetCResThreads);
			ResProc["/details/modules"] = new GetCResProc(GetCResModules);
		}
	}
	/// <summary>
	/// Deletes every *.dat file in the cache folder under the application base directory, then
	/// starts cpusn.exe from that folder without waiting for it to finish. The files removed
	/// include cpusn.dat, which GetCResMotherboard reads. Until that file exists again, the
	/// motherboard builder emits an empty &lt;cpu&gt;&lt;/cpu&gt; block.
	/// </summary>
	public static void InitCache() {
		CAmClientResource cRes = new CAmClientResource();
		// Directory.GetFiles throws if the cache folder does not exist. Nothing here catches that,
		// so the exception leaves InitCache before any process is started.
		string[] f = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + @"\cache\", "*.dat");
		foreach( string s in f ) {
			File.Delete(s);
		}

		// Process.Start returns as soon as the process is launched, so InitCache can return before
		// that program has done anything.
		Process.Start(AppDomain.CurrentDomain.BaseDirectory + @"\cache\cpusn.exe");
	}

	/// <summary>
	/// Loads &lt;name&gt;.dat from the cache folder and returns it serialized again through
	/// XmlDocument. Returns null when the file is missing or is not well-formed XML.
	/// </summary>
	private static string ReadFromCache(string name) {
		XmlDocument doc = new XmlDocument();
		try {
			doc.Load(AppDomain.CurrentDomain.BaseDirectory + @"\cache\" + name + ".dat");
		}catch {
			return null;
		}
		return doc.OuterXml;
	}
	/// <summary>
	/// Parses xml before saving it, so only well-formed XML is written to &lt;name&gt;.dat. Returns
	/// false on any parse or save failure and true otherwise. ReadFromCache with the same name
	/// reads it back.
	/// </summary>
	private static bool WriteToCache(string name, string xml) {
		try {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			doc.Save(AppDomain.CurrentDomain.BaseDirectory + @"\cache\" + name + ".dat");
		}catch {
			return false;
		}
		return true;
	}

	/// <summary>
	/// GetClientResource : hashParamsで指定したパスのリソース情報を取得
	/// </summary>
	/// <param name="hashParams">パラメータリスト</param>
	/// <returns>リソース情報</returns>
	public static string GetClientResource(Hashtable hashParams, bool refresh) {
		// When the caller gives no "path", the method skips everything below and returns an empty
		// string.
		string path = (string)hashParams["path"];
		string result = "";

		if( path != null ) {
			string subpath = "";
			// An exact, case-sensitive match is tried first. The prefix scan below runs only when
			// it fails.
			GetCResProc proc = (GetCResProc)ResProc[path];
			if( proc == null ) {
				if( 0 < path.Length ) {
					foreach( string p in ResProc.Keys ) {
						// Compares only the first p.Length characters and ignores case. For
						// example, "/details/Storage/partitions" matches "/details/storage" and
						// the subpath becomes "/partitions". There is no check for a "/" boundary,
						// so "/details/usbx" matches "/details/usb" with subpath "x". That subpath
						// names no section, so GetCResUsb returns just "<usb></usb>".
						if( String.Compare(p, 0, path, 0, p.Length, true) == 0) {
							proc = (GetCResProc)ResProc[p];
							// The remainder keeps its leading "/". The builders compare it against
							// literals such as "/cpu", and an empty remainder means "emit every
							// section".
							subpath = path.Substring(p.Length, path.Length - p.Length);
							break;
						}
					}
				}
			}

			if( proc != null ) {
				// Errors QueryWMI records under the thread's id are tied to this request, as a
				// thread serves one request at a time (a thread's name can be set only once).
				string strThreadName = Thread.CurrentThread.ManagedThreadId.ToString();

				// Removes messages left under this thread id by an earlier request on the same
				// thread. Otherwise they would be reported with this request's result.
				lock( ExceptionTable.SyncRoot ) {
					ExceptionTable.Remove(strThreadName);
				}

				// Hashtable.Add throws if the caller's table already holds "subpath", for example
				// when the same table is passed in a second time. This call sits outside the try,
				// so that exception reaches the caller.
				hashParams.Add("subpath", subpath);
				try {
					// A builder that throws leaves result as "". Its message is then recorded
					// under the thread id, the same way QueryWMI records its failures, so both
					// kinds of error come back in one <exception> element.
					result = proc.Invoke(hashParams, refresh);
				} catch(Exception e) {
					lock( ExceptionTable.SyncRoot ) {
						string strExc = (string)ExceptionTable[strThreadName];
						if( strExc == null ) {
							strExc = "";
						}
						// Messages are joined with "\n\r". Two failures therefore give
						// "\n\rfirst\n\rsecond".
						ExceptionTable[strThreadName] = strExc + "\n\r" + e.Message;
					}
				}

				// Appends the gathered messages after the builder output. For example,
				// "<usb><controller></controller></usb>" with one recorded message m becomes
				// "<usb><controller></controller></usb><exception>\n\rm</exception>". The entry is
				// removed afterwards so it cannot carry over into the thread's next request.
				lock( ExceptionTable.SyncRoot ) {
					string strExc = (string)ExceptionTable[strThreadName];
					if( strExc != null ) {
						result = result + "<exception>" + strExc + "</exception>";
					}
					ExceptionTable.Remove(strThreadName);
				}
			}
		}
		// Returns "" when no path was given or no key matched it.
		return result;
	}

	/// <summary>
	/// Runs a WQL query on the local default namespace and returns one Hashtable per row. Each row
	/// maps a property name to a string that is already XML-escaped and never null. On any failure
	/// it returns an empty array and records the message under the current thread's id, so
	/// callers only need to check Length.
	/// </summary>
	public static Hashtable[] QueryWMI(string wql) {
		Hashtable[] hashResult;

		try {
			SelectQuery query = new SelectQuery(wql);
			ManagementScope scope = new ManagementScope();

			// Impersonate lets the WMI provider act under the caller's identity when it reads the
			// data.
			scope.Options.Impersonation = ImpersonationLevel.Impersonate;
			scope.Options.Authentication = AuthenticationLevel.Unchanged;
			
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

			ArrayList arr = new ArrayList();

			// Get() runs the query and the rows are enumerated lazily. An error part-way through
			// falls into the catch below and throws away the rows collected so far, so callers see
			// either all rows or none.
			foreach( ManagementObject obj in searcher.Get() ) {
				Hashtable hash = new Hashtable();
				// Keys in each row are the property names as WMI reports them. Builders look them
				// up with Hashtable's case-sensitive equality, as in tbl[i]["Name"].
				arr.Add(hash);

				foreach( PropertyData p in obj.Properties ) {
					Object val = p.Value;
					string key = p.Name;
					string strVal = null;

					if( val != null ) {

						if( !val.GetType().IsArray ) {
				
							// A scalar value is first looked up as "<lowercased
							// property>.<value>". For example, DriveType 3 looks up "drivetype.3".
							// When CWmiStringMap has no entry for that key, the raw ToString text
							// is used.
							strVal = CWmiStringMap.Lookup(key.ToLower() + "." + val.ToString());
							if( strVal == null ) {
								strVal = val.ToString();
							}
							
						}else {

							strVal = "";
							Array valArray = (Array)val;
						
							string strPrefix = key.ToLower();
							// For array values, a map entry under the bare lowercased property
							// name decides how elements are turned into text. Without such an
							// entry, elements are joined as they are, so [3, 10] becomes "3, 10".
							if( CWmiStringMap.Lookup(strPrefix) == null ) {
								// if the tag has no map value convert to comma separated string

								for( int i = 0; i < valArray.Length; i++ ) {
									// An element that is null would throw at ToString. That
									// exception reaches the outer catch, and the whole query then
									// returns no rows.
									strVal += valArray.GetValue(i).ToString();
									if( i < valArray.Length -1 ) {
										strVal += ", ";
									}
								}

							}else {
								// if the tag has map value convert to comma separated string

								strPrefix += ".";

								for( int i = 0; i < valArray.Length; i++ ) {
									string vv = valArray.GetValue(i).ToString();
									// Each element is translated on its own through
									// "<property>.<element>". Elements with no map entry keep
									// their raw text, and all are joined with ", ".
									string item = CWmiStringMap.Lookup(strPrefix + vv);
									if( item == null ) {
										strVal += vv;
									}else {
										strVal += item;
									}
									if( i < valArray.Length -1 ) {
										strVal += ", ";
									}
								}
							}
						}
					}

					// A null WMI value is stored as "". Every property the query returned
					// therefore has a non-null string in the row, and builders can call ToString
					// or compare with "" without checking for null.
					if( strVal == null ) {
						strVal = "";
					}

					// Every value is escaped here. Values taken from tbl rows must therefore not
					// be passed through CorrectXmlString again, or "&" would turn into
					// "&amp;amp;".
					hash[key] = CorrectXmlString(strVal);
				}
			}

			hashResult = new Hashtable[arr.Count];
			arr.CopyTo(hashResult, 0);

		}catch(Exception e) {
			// An empty array rather than null, so each builder's "for i < tbl.Length" loop simply
			// emits nothing.
			hashResult = new Hashtable[0];
			lock( ExceptionTable.SyncRoot ) {
				string strInternalErrorName = Thread.CurrentThread.ManagedThreadId.ToString();
				string strExc = (string)ExceptionTable[strInternalErrorName];
				if( strExc == null ) {
					strExc = "";
				}
				ExceptionTable[strInternalErrorName] = strExc + "\n\r" + e.Message;
			}
		}

		return hashResult;
	}
	/// <summary>
	/// Escapes text for the single-quoted attribute values the builders write, which is why the
	/// apostrophe is escaped too. "&amp;" is replaced first so the entities added by later
	/// replacements are not escaped again. For example, "a&lt;b &amp; 'c'" becomes "a&amp;lt;b
	/// &amp;amp; &amp;apos;c&amp;apos;". Null gives "".
	/// </summary>
	private static string CorrectXmlString(string strXml) {
		if( strXml == null ) return "";
		strXml = strXml.Replace(@"&", @"&amp;");
		strXml = strXml.Replace(@"'", @"&apos;");
		strXml = strXml.Replace("\"", @"&quot;");
		strXml = strXml.Replace(@"<", @"&lt;");
		strXml = strXml.Replace(@">", @"&gt;");

		return strXml;
	}

	/// <summary>
	/// Builds a &lt;summary&gt; with one group element per section. An empty subpath gives every
	/// group; "/computer", "/motherboard", "/display", "/multimedia", "/storage", "/input",
	/// "/network" or "/printer" gives only that group; any other subpath gives
	/// "&lt;summary&gt;&lt;/summary&gt;". One outer try covers all groups. An exception keeps what
	/// was appended so far, skips the remaining groups, and still closes with &lt;/summary&gt;.
	/// </summary>
	private static string GetCResSummary(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];
		int i;

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "<summary>";

		try {
			if( "/computer" == subpath || "" == subpath ) {
				strResource += @"<computer>";

				tbl = QueryWMI(
					@"select Caption, CSDVersion, Version
					  from Win32_OperatingSystem");
				if( 0 < tbl.Length ) {
					// QueryWMI stores a missing service pack as "", never null, so this comparison
					// decides whether the parenthesised CSDVersion is shown. With Caption "X" and
					// CSDVersion "Service Pack 1", the value is "X (Service Pack 1)".
					if("" == (string)tbl[0]["CSDVersion"]){
						strResource += string.Format(
							"<item caption='Operating System' value='{0}'/>"
							, tbl[0]["Caption"]);
					}else{
						strResource += string.Format(
							"<item caption='Operating System' value='{0} ({1})'/>"
							, tbl[0]["Caption"]
							, tbl[0]["CSDVersion"]);
					}

					strResource += string.Format(
						"<item caption='OS Version' value='{0}'/>"
						, tbl[0]["Version"]);
				}

				Hashtable[] tbl2;
				tbl2 = QueryWMI(
					@"select SystemType, Name, UserName, Domain
					  from Win32_ComputerSystem");
				if( 0 < tbl2.Length ) {
					strResource += string.Format(
						"<item caption='System Type' value='{0}'/>"
						, tbl2[0]["SystemType"]);
					strResource += string.Format(
						"<item caption='Computer Name' value='{0}'/>"
						, tbl2[0]["Name"]);

					strResource += string.Format(
						"<item caption='User Logon' value='{0}'/>"
						, tbl2[0]["UserName"]);

					strResource += string.Format(
						"<item caption='Domain' value='{0}'/>"
						, tbl2[0]["Domain"]);

				}

				strResource += @"</computer>";
			}


			if( "/motherboard" == subpath || "" == subpath ) {
				strResource += @"<motherboard>";
				tbl = QueryWMI(
					@"select name
					  from Win32_Processor");
				// Emits one CPU item per Win32_Processor row, so a machine that reports two
				// processors gets two items.
				for( i = 0; i < tbl.Length; i++ ) {
					strResource += string.Format(
						"<item caption='CPU' value='{0}'/>"
						, tbl[i]["Name"]);
				}

				Hashtable[] tbl2 = QueryWMI(
					@"select TotalPhysicalMemory, Manufacturer, Model
					  from Win32_ComputerSystem");
				if( 0 < tbl2.Length ) {
					strResource += string.Format(
						"<item caption='Board Name' value='{0} {1}'/>"
						, tbl2[0]["Manufacturer"]
						, tbl2[0]["Model"]);
					// TotalPhysicalMemory is in bytes. 8589934592 shows as "8192 MB", with nvalue
					// keeping the byte count. A parse failure here is not caught locally and ends
					// the summary through the outer catch.
					long lMemory = long.Parse((string)tbl2[0]["TotalPhysicalMemory"]);
					strResource += string.Format(
						"<item caption='Memory' value='{0} MB' nvalue='{1}'/>"
						, lMemory / (1024 * 1024)
						, lMemory);
				}

				strResource += @"</motherboard>";
			}

			if( "/display" == subpath || "" == subpath ) {
				strResource += @"<display>";
				tbl = QueryWMI(
					@"select Caption, AdapterRAM
					  from Win32_VideoController");
				for( i = 0; i < tbl.Length; i++ ) {
					try {
						// When AdapterRAM is empty ("" after QueryWMI), long.Parse fails and the
						// catch writes an item with only the caption. For example, 268435456 shows
						// as "(256 MB)".
						long lRam = long.Parse((string)tbl[i]["AdapterRAM"]);
						lRam = lRam / (1024 * 1024);
						strResource += string.Format(
							"<item caption='Video Adapter' value='{0} ({1} MB)'/>"
							, tbl[i]["Caption"]
							, lRam);
					} catch {
						strResource += string.Format(
							"<item caption='Video Adapter' value='{0}'/>"
							, tbl[i]["Caption"]);
					}
				}

				tbl = QueryWMI(
					@"select Caption
					  from CIM_Display");
				for( i = 0; i < tbl.Length; i++ ) {
					strResource += string.Format(
						"<item caption='Monitor' value='{0}'/>"
						, tbl[i]["Caption"]);
				}
				strResource += @"</display>";
			}

			if( "/multimedia" == subpath || "" == subpath ) {
				strResource += @"<multimedia>";
				tbl = QueryWMI(
					@"select Caption
					  from Win32_SoundDevice");
				for( i = 0; i < tbl.Length; i++ ) {
					strResource += string.Format(
						"<item caption='Audio' value='{0}'/>"
						, tbl[i]["Caption"]);
				}

				strResource += @"</multimedia>";
			}

			if( "/storage" == subpath || "" == subpath ) {
				strResource += @"<storage>";
				tbl = QueryWMI(
					@"select Caption, Size
					  from Win32_DiskDrive");
				for( i = 0; i < tbl.Length; i++ ) {
					try {
						// Same fallback for disks: a drive whose Size is empty gets an item with
						// only the caption.
						long lSize = long.Parse((string)tbl[i]["Size"]);
						lSize = lSize / (1024 * 1024);
						strResource += string.Format(
							"<item caption='Disk Drive' value='{0} ({1} MB)'/>"
							, tbl[i]["Caption"]
							, lSize);
					} catch {
						strResource += string.Format(
							"<item caption='Disk Drive' value='{0}'/>"
							, tbl[i]["Caption"]);
					}
				}
				tbl = QueryWMI(
					@"select Caption, Id
					  from Win32_CDROMDrive");
				for( i = 0; i < tbl.Length; i++ ) {
					strResource += string.Format(
						"<item caption='CDROM Drive' value='{0} ({1})'/>"
						, tbl[i]["Caption"]
						, tbl[i]["Id"]);
				}
				tbl = QueryWMI(
					@"select Caption
					  from Win32_FloppyDrive");
				for( i = 0; i < tbl.Length; i++ ) {
					strResource += string.Format(
						"<item caption='Floppy Drive' value='{0}'/>"
						, tbl[i]["Caption"]);
				}
				tbl = QueryWMI(
					@"select Caption, VolumeName, FileSystem, Size, FreeSpace
					  from Win32_LogicalDisk");
				for( i = 0; i < tbl.Length; i++ ) {
					try {
						// Both Size and FreeSpace must parse, otherwise the partition gets only
						// its caption. A drive with no media usually has both values empty.
						long lSize = long.Parse((string)tbl[i]["Size"]);
						long lFree = long.Parse((string)tbl[i]["FreeSpace"]);
						lSize = lSize / (1024 * 1024);
						lFree = lFree / (1024 * 1024);
						strResource += string.Format(
							"<item caption='Partition' value='{0} {1} ({2}), {3} MB ({4} MB Free)'/>"
							, tbl[i]["Caption"]
							, tbl[i]["VolumeName"]
							, tbl[i]["FileSystem"]
							, lSize
							, lFree);
					} catch {
						strResource += string.Format(
							"<item caption='Partition' value='{0}'/>"
							, tbl[i]["Caption"]);
					}

				}
				strResource += @"</storage>";
			}

			if( "/input" == subpath || "" == subpath ) {
				strResource += @"<input>";
				tbl = QueryWMI(
					@"select Caption
					  from Win32_PointingDevice");
				for( i = 0; i < tbl.Length; i++ ) {
					strResource += string.Format(
						"<item caption='Mouse' value='{0}'/>"
						, tbl[i]["Caption"]);
				}
				tbl = QueryWMI(
					@"select Caption, Description
					  from Win32_Keyboard");
				for( i = 0; i < tbl.Length; i++ ) {
					// The keyboard value joins both fields as "Caption or Description".
					strResource += string.Format(
						"<item caption='Keyboard' value='{0} or {1}'/>"
						, tbl[i]["Caption"]
						, tbl[i]["Description"]);
				}

				strResource += @"</input>";
			}

			if( "/network" == subpath || "" == subpath ) {
				strResource += @"<network>";
				tbl = QueryWMI(
					@"select * from Win32_NetworkAdapter");
				for( i = 0; i < tbl.Length; i++ ) {
					// Only adapters with a connection name are listed. The select * makes sure
					// NetConnectionID is present in each row, and QueryWMI guarantees it is not
					// null, so ToString does not throw.
					if( "" != tbl[i]["NetConnectionID"].ToString() )
					strResource += string.Format(
						"<item caption='Adapter' value='{0}'/>"
						, tbl[i]["Name"]);
				}

				string hostName = System.Net.Dns.GetHostName();
				// The first address the resolver returns for the host name. It does not come from
				// QueryWMI, so it is escaped here. A lookup failure throws and ends the summary
				// through the outer catch.
				System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostByName(hostName);
				strResource += string.Format("<item caption='Primary Address' value='{0}'/>", CorrectXmlString(ipEntry.AddressList.GetValue(0).ToString()));
				
				tbl = QueryWMI(
					@"select Caption
					  from Win32_POTSModem");
				for( i = 0; i < tbl.Length; i++ ) {
					strResource += string.Format(
						"<item caption='Modem' value='{0}'/>"
						, tbl[i]["Caption"]);
				}

				strResource += @"</network>";
			}

			if( "/printer" == subpath || "" == subpath ) {
				strResource += @"<printer>";
				tbl = QueryWMI(
					@"select Caption
					  from Win32_Printer");
				for( i = 0; i < tbl.Length; i++ ) {
					strResource += string.Format(
						"<item caption='Printer' value='{0}'/>"
						, tbl[i]["Caption"]);
				}

				strResource += @"</printer>";
			}
		} catch {
		}

		strResource += @"</summary>";

		return strResource;
	}


	/// <summary>
	/// Emits "/pointing" and "/keyboard" sections, or both when subpath is empty. Any other subpath
	/// gives "&lt;human_interface&gt;&lt;/human_interface&gt;". QueryWMI reports failures as empty
	/// arrays, so a failed query gives an empty section element and does not throw.
	/// </summary>
	private static string GetCResHumanInterface(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<human_interface>";

		if( "/pointing" == subpath || "" == subpath ) {
			tbl = QueryWMI(
				@"select Caption, DeviceInterface, PointingType
				  from Win32_PointingDevice");
			strResource += @"<pointing>";
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Mouse' value='{0}'>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Interface' value='{0}'/>"
					, tbl[i]["DeviceInterface"]);
				strResource += string.Format(
					"<subitem caption='Type' value='{0}'/>"
					, tbl[i]["PointingType"]);

				strResource += @"</item>";
			}

			strResource += @"</pointing>";
		}

		if( "/keyboard" == subpath || "" == subpath ) {
			tbl = QueryWMI(
				@"select Caption, Description, NumberOfFunctionKeys
				  from Win32_Keyboard");
			strResource += @"<keyboard>";
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Keyboard' value='{0}'>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Description' value='{0}'/>"
					, tbl[i]["Description"]);
				// The same number goes into both value and nvalue. The "nvalue" attribute carries
				// the number for readers that need a numeric value rather than display text.
				strResource += string.Format(
					"<subitem caption='Function Keys' value='{0}' nvalue='{0}'/>"
					, tbl[i]["NumberOfFunctionKeys"]);

				strResource += @"</item>";
			}

			strResource += @"</keyboard>";
		}
		
		strResource += @"</human_interface>";
		
		return strResource;
	}

	/// <summary>
	/// Emits "/parallel", "/serial", "/infrared" and "/ieee1394" sections, or all four when subpath
	/// is empty. Each row becomes an item keyed by port or caption, with device details as
	/// subitems.
	/// </summary>
	private static string GetCResPorts(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];
		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<ports>";

		if( "/parallel" == subpath || "" == subpath ) {
			tbl = QueryWMI(
				@"select DeviceID, Caption, ProtocolSupported, StatusInfo
				  from Win32_ParallelPort");
			strResource += @"<parallel>";
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Port' value='{0}'>"
					, tbl[i]["DeviceID"]);
				strResource += string.Format(
					"<subitem caption='Device' value='{0}'/>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Protocol' value='{0}'/>"
					, tbl[i]["ProtocolSupported"]);
				strResource += string.Format(
					"<subitem caption='Status' value='{0}'/>"
					, tbl[i]["StatusInfo"]);

				strResource += @"</item>";
			}

			strResource += @"</parallel>";
		}
		if( "/serial" == subpath || "" == subpath ) {
			tbl = QueryWMI(
				@"select DeviceID, Caption, MaxBaudRate, ProviderType, StatusInfo
				  from Win32_SerialPort");
			strResource += @"<serial>";
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Port' value='{0}'>"
					, tbl[i]["DeviceID"]);
				strResource += string.Format(
					"<subitem caption='Device' value='{0}'/>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Max Baudrate' value='{0}' nvalue='{0}'/>"
					, tbl[i]["MaxBaudRate"]);
				strResource += string.Format(
					"<subitem caption='Provider Type' value='{0}'/>"
					, tbl[i]["ProviderType"]);
				strResource += string.Format(
					"<subitem caption='Status' value='{0}'/>"
					, tbl[i]["StatusInfo"]);

				strResource += @"</item>";
			}

			strResource += @"</serial>";
		}
		if( "/infrared" == subpath || "" == subpath ) {
			strResource += @"<infrared>";
			tbl = QueryWMI(
				@"select Caption, Manufacturer, ProtocolSupported, StatusInfo
				  from Win32_InfraredDevice");
			for( int i = 0; i < tbl.Length; i++ ) {
				// Infrared and IEEE 1394 rows have no DeviceID in their select lists, so Caption
				// serves as both the item value and the Device subitem.
				strResource += string.Format(
					"<item caption='Port' value='{0}'>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Device' value='{0}'/>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Manufacturer' value='{0}'/>"
					, tbl[i]["Manufacturer"]);
				strResource += string.Format(
					"<subitem caption='Protocol' value='{0}'/>"
					, tbl[i]["ProtocolSupported"]);
				strResource += string.Format(
					"<subitem caption='Status' value='{0}'/>"
					, tbl[i]["StatusInfo"]);

				strResource += @"</item>";
			}

			strResource += @"</infrared>";
		}
		if( "/ieee1394" == subpath || "" == subpath ) {
			strResource += @"<ieee1394>";
			tbl = QueryWMI(
				@"select Caption, Manufacturer, ProtocolSupported, StatusInfo
				  from Win32_1394Controller");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Port' value='{0}'>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Device' value='{0}'/>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Manufacturer' value='{0}'/>"
					, tbl[i]["Manufacturer"]);
				strResource += string.Format(
					"<subitem caption='Protocol' value='{0}'/>"
					, tbl[i]["ProtocolSupported"]);
				strResource += string.Format(
					"<subitem caption='Status' value='{0}'/>"
					, tbl[i]["StatusInfo"]);

				strResource += @"</item>";
			}

			strResource += @"</ieee1394>";
		}
		
		strResource += @"</ports>";
		
		return strResource;
	}
	/// <summary>
	/// Only a "/controller" section exists. An empty subpath gives it, and any other subpath gives
	/// "&lt;usb&gt;&lt;/usb&gt;".
	/// </summary>
	private static string GetCResUsb(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<usb>";

		if( "/controller" == subpath || "" == subpath ) {
			tbl = QueryWMI(
				@"select Caption, Manufacturer, ProtocolSupported
				  from Win32_USBController");
			strResource += @"<controller>";
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Manufacturer' value='{0}'/>"
					, tbl[i]["Manufacturer"]);
				strResource += string.Format(
					"<subitem caption='Protocol' value='{0}'/>"
					, tbl[i]["ProtocolSupported"]);

				strResource += @"</item>";
			}

			strResource += @"</controller>";
		}
		
		strResource += @"</usb>";
		
		return strResource;
	}

	private static string GetCResBody(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<body>";

		// Emits "/chassis" and "/battery" sections, or both when subpath is empty.
		if( "/chassis" == subpath || "" == subpath ) {
			strResource += @"<chassis>";
			tbl = QueryWMI(
				@"select Manufacturer, SerialNumber, ChassisTypes, Version
				  from CIM_Chassis");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Manufacturer' value='{0}'>"
					, tbl[i]["Manufacturer"]);
				strResource += string.Format(
					"<subitem caption='Serial No.' value='{0}'/>"
					, tbl[i]["SerialNumber"]);
				// ChassisTypes is an array property, so QueryWMI has already joined it, or
				// translated it through CWmiStringMap, into one comma-separated string.
				strResource += string.Format(
					"<subitem caption='Type' value='{0}'/>"
					, tbl[i]["ChassisTypes"]);
				strResource += string.Format(
					"<subitem caption='Version' value='{0}'/>"
					, tbl[i]["Version"]);

				strResource += @"</item>";
			}
			strResource += @"</chassis>";
		}

		if( "/battery" == subpath || "" == subpath ) {
			strResource += @"<battery>";
			tbl = QueryWMI(
				@"select DeviceID, Description, Chemistry, DesignVoltage
						, DesignCapacity, EstimatedRunTime
				  from CIM_Battery");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["DeviceID"]);
				strResource += string.Format(
					"<subitem caption='Description' value='{0}'/>"
					, tbl[i]["Description"]);
				strResource += string.Format(
					"<subitem caption='Chemistry' value='{0}'/>"
					, tbl[i]["Chemistry"]);
				try {
					// The design voltage is divided by 1000, so 11100 becomes 11.1. The double is
					// formatted with the current culture, so the decimal separator follows the
					// machine's settings. An empty value fails to parse and gives an empty Voltage
					// subitem.
					double dbVoltage = (double.Parse(tbl[i]["DesignVoltage"].ToString())) / 1000;
					strResource += string.Format(
						"<subitem caption='Voltage' value='{0} Volt.' nvalue='{0}'/>"
						, dbVoltage);
				} catch {
					strResource += "<subitem caption='Voltage' value=''/>";
				}
				try {
					// Capacity is likewise divided by 1000, so 48000 gives "48 Watt-Hour". An
					// empty value gives an empty Capacity subitem.
					double dbCapa = (double.Parse((string)tbl[i]["DesignCapacity"])) / 1000;
					strResource += string.Format(
						"<subitem caption='Capacity' value='{0} Watt-Hour' nvalue='{0}'/>"
						, dbCapa);
				} catch {
					strResource += "<subitem caption='Capacity' value=''/>";
				}
				strResource += @"</item>";
			}
			strResource += @"</battery>";
		}
		
		strResource += @"</body>";
		
		return strResource;
	}
	
	/// <summary>
	/// Ignores subpath and always emits both the properties and the license section. Both are built
	/// from the single "select *" row of Win32_OperatingSystem.
	/// </summary>
	private static string GetCResOS(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<operating_system>";

		strResource += @"<properties>";
		tbl = QueryWMI(
			@"select * from Win32_OperatingSystem");
		if(0 < tbl.Length){
			strResource += string.Format(
				"<item caption='OS Name' value='{0} ({1})'>"
				, tbl[0]["Caption"]
				, tbl[0]["CSDVersion"]);
			// OSLanguage is a Windows locale id. For example, 1033 gives CultureInfo "English
			// (United States)". A value that does not parse, or an unknown id, throws out of this
			// builder; GetClientResource then returns only the <exception> element.
			int lcid = int.Parse((string)tbl[0]["OSLanguage"]);
			System.Globalization.CultureInfo lang
				= new System.Globalization.CultureInfo(lcid);
			strResource += string.Format(
				"<subitem caption='Language' value='{0}'/>"
				, CorrectXmlString(lang.EnglishName));
			strResource += string.Format(
				"<subitem caption='Kernel Type' value='{0}'/>"
				, tbl[0]["BuildType"]);
			strResource += string.Format(
				"<subitem caption='Version' value='{0}'/>"
				, tbl[0]["Version"]);
			strResource += string.Format(
				"<subitem caption='Build Number' value='{0}'/>"
				, tbl[0]["BuildNumber"]);
			strResource += string.Format(
				"<subitem caption='OS Type' value='{0}'/>"
				, tbl[0]["OSType"]);
			strResource += string.Format(
				"<subitem caption='Product Type' value='{0}'/>"
				, tbl[0]["ProductType"]);
			strResource += string.Format(
				"<subitem caption='Manufacturer' value='{0}'/>"
				, tbl[0]["Manufacturer"]);
			strResource += string.Format(
				"<subitem caption='Boot Device' value='{0}'/>"
				, tbl[0]["BootDevice"]);
			// InstallDate is a CIM DATETIME string that begins with yyyymmdd. Only those eight
			// characters are used: "20150314…" becomes "2015-Mar-14". The invariant culture keeps
			// the month abbreviation in English on every machine.
			string d = (string)tbl[0]["InstallDate"];
			int year = int.Parse(d.Substring(0, 4));
			int month = int.Parse(d.Substring(4, 2));
			int day = int.Parse(d.Substring(6, 2));
			DateTime dt = new DateTime(year, month, day);
			d = dt.ToString("yyyy-MMM-dd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
			strResource += string.Format(
				"<subitem caption='Installation Date' value='{0}'/>"
				, CorrectXmlString(d));
			strResource += string.Format(
				"<subitem caption='OS Directory' value='{0}'/>"
				, tbl[0]["WindowsDirectory"]);
			strResource += string.Format(
				"<subitem caption='Primary OS' value='{0}'/>"
				, tbl[0]["Primary"]);
			strResource += string.Format(
				"<subitem caption='Time Zone' value='{0}'/>"
				, tbl[0]["CurrentTimeZone"]);
			strResource += string.Format(
				"<subitem caption='Code Set' value='{0}'/>"
				, tbl[0]["Codeset"]);
			strResource += string.Format(
				"<subitem caption='Country Code' value='{0}'/>"
				, tbl[0]["CountryCode"]);
			strResource += string.Format(
				"<subitem caption='Locale' value='{0}'/>"
				, tbl[0]["Locale"]);

			strResource += @"</item>";
		}
		strResource += @"</properties>";

		strResource += @"<license>";
		// Reuses the operating system row fetched above. No second query is made for the license
		// fields.
		if(0 < tbl.Length){
			strResource += string.Format(
				"<item caption='Registered To' value='{0}'>"
				, tbl[0]["RegisteredUser"]);
			strResource += string.Format(
				"<subitem caption='Organization' value='{0}'/>"
				, tbl[0]["Organization"]);
			strResource += string.Format(
				"<subitem caption='Serial No.' value='{0}'/>"
				, tbl[0]["SerialNumber"]);

			strResource += @"</item>";
		}
		strResource += @"</license>";
		
		strResource += @"</operating_system>";
		
		return strResource;
	}

	/// <summary>
	/// Ignores its parameters and lists one item per Win32_QuickFixEngineering row. The system
	/// driver and service builders that follow work the same way for their own classes.
	/// </summary>
	private static string GetCResOsHotFixes(Hashtable param, bool refresh) {

		string strResource = "" + @"<os_hotfixes>";
		try {
			Hashtable[] tbl = QueryWMI(
				@"select HotFixID, Description, FixComments, InstalledBy, ServicePackInEffect
					  from Win32_QuickFixEngineering");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='HotFix ID' value='{0}'>"
					, tbl[i]["HotFixID"]);
				strResource += string.Format(
					"<subitem caption='Description' value='{0}'/>"
					, tbl[i]["Description"]);
				strResource += string.Format(
					"<subitem caption='Comments' value='{0}'/>"
					, tbl[i]["FixComments"]);
				strResource += string.Format(
					"<subitem caption='Installed By' value='{0}'/>"
					, tbl[i]["InstalledBy"]);
				strResource += string.Format(
					"<subitem caption='Effect To' value='{0}'/>"
					, tbl[i]["ServicePackInEffect"]);
						
				strResource += @"</item>";
			}
			
		} catch {
		}

		strResource += @"</os_hotfixes>";
		return strResource;
	}
	private static string GetCResSystemDrivers(Hashtable param, bool refresh) {
		string strResource = "";
		
		strResource += @"<system_drivers>";
		try {
			Hashtable[] tbl = QueryWMI(
				@"select Name, Description, ServiceType, State, PathName
					  from Win32_SystemDriver");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Driver Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='Description' value='{0}'/>"
					, tbl[i]["Description"]);
				strResource += string.Format(
					"<subitem caption='Type' value='{0}'/>"
					, tbl[i]["ServiceType"]);
				strResource += string.Format(
					"<subitem caption='State' value='{0}'/>"
					, tbl[i]["State"]);
				strResource += string.Format(
					"<subitem caption='Path' value='{0}'/>"
					, tbl[i]["PathName"]);
				strResource += @"</item>";
			}
		} catch {
		}
		strResource += @"</system_drivers>";
		
		return strResource;
	}
	private static string GetCResServices(Hashtable param, bool refresh) {
		string strResource = "";
		
		strResource += @"<services>";
		try {
			Hashtable[] tbl = QueryWMI(
				@"select Name, DisplayName, ServiceType, ProcessId, State
							, StartMode, StartName, PathName
					  from Win32_Service");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Service Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='Description' value='{0}'/>"
					, tbl[i]["DisplayName"]);
				strResource += string.Format(
					"<subitem caption='Type' value='{0}'/>"
					, tbl[i]["ServiceType"]);
				strResource += string.Format(
					"<subitem caption='Process ID' value='{0}'/>"
					, tbl[i]["ProcessId"]);
				strResource += string.Format(
					"<subitem caption='State' value='{0}'/>"
					, tbl[i]["State"]);
				strResource += string.Format(
					"<subitem caption='Start Mode' value='{0}'/>"
					, tbl[i]["StartMode"]);
				strResource += string.Format(
					"<subitem caption='Account' value='{0}'/>"
					, tbl[i]["StartName"]);
				strResource += string.Format(
					"<subitem caption='Path' value='{0}'/>"
					, tbl[i]["PathName"]);
				strResource += @"</item>";
			}
		} catch {
		}
		strResource += @"</services>";
		
		return strResource;
	}

	private static string GetCResDLLs(Hashtable param, bool refresh) {
		string strResource = "";
		
		strResource += @"<system_dll>";
		try {
			// GetFiles with a pattern searches only the top level of the system directory, so DLLs
			// in subfolders are not listed.
			DirectoryInfo di = new DirectoryInfo(Environment.SystemDirectory);
			FileInfo[] fi = di.GetFiles("*.dll");
			foreach(FileInfo f in fi){
				// GetVersionInfo is outside the per-field tries. If it throws, the outer catch
				// ends the list, keeping the items already appended.
				FileVersionInfo fvinfo = FileVersionInfo.GetVersionInfo(f.FullName);
				string name, version, desc, comment;
				try { name = f.Name; } catch { name = ""; }
				// FileVersion, FileDescription and Comments can be null for a DLL without a
				// version resource. CorrectXmlString turns null into "", so such files still get
				// empty subitems.
				try { version = fvinfo.FileVersion; } catch { version = ""; }
				try { desc = fvinfo.FileDescription; } catch { desc = ""; }
				try { comment = fvinfo.Comments; } catch { comment = ""; }
				strResource += string.Format(
					"<item caption='File Name' value='{0}'>"
					, CorrectXmlString(name));
				strResource += string.Format(
					"<subitem caption='Version' value='{0}'/>"
					, CorrectXmlString(version));
				strResource += string.Format(
					"<subitem caption='Description' value='{0}'/>"
					, CorrectXmlString(desc));
				strResource += string.Format(
					"<subitem caption='Comment' value='{0}'/>"
					, CorrectXmlString(comment));
				strResource += @"</item>";
				
			}
		} catch {
		}
		strResource += @"</system_dll>";
		
		return strResource;
	}

	private static string GetCResProcesses(Hashtable param, bool refresh) {
		string name, handle, pid, module_name, main_win, win_title, version;
		string nonpaged, priority, cpu_time;
		string strResource = "";
		
		strResource += @"<processes>";
		try {
			// Takes one snapshot of the running processes. A process that exits during the loop
			// only makes its own properties fail.
			Process[] processes = Process.GetProcesses();
			foreach(Process p in processes){
				// Each property has its own try because many of them, such as Handle and
				// MainModule, throw for processes the caller cannot open or that have exited. The
				// failing field becomes "" and the process is still listed.
				try { name = p.ProcessName; } catch { name = ""; }
				try { handle = p.Handle.ToString(); } catch { handle = ""; }
				try { pid = p.Id.ToString(); } catch { pid = ""; }
				try { module_name = p.MainModule.ModuleName; } catch { module_name = ""; }
				try { main_win = p.MainWindowHandle.ToString(); } catch { main_win = ""; }
				try { win_title = p.MainWindowTitle; } catch { win_title = ""; }
				try { version = p.MainModule.FileVersionInfo.ProductVersion; } catch { version = ""; }
				try { nonpaged = p.NonpagedSystemMemorySize.ToString(); } catch { nonpaged = ""; }
				try { priority = p.PriorityClass.ToString(); } catch { priority = ""; }
				// Total CPU time in whole milliseconds: 1234.9 ms is cut to "1234".
				try { cpu_time = ((long)p.TotalProcessorTime.TotalMilliseconds).ToString(); } catch { cpu_time = ""; }

				// These values come from Process rather than QueryWMI, so each is escaped here.
				strResource += string.Format(
					"<item caption='Process Name' value='{0}'>"
					, CorrectXmlString(name));
				strResource += string.Format(
					"<subitem caption='Handle' value='{0}'/>"
					, CorrectXmlString(handle));
				strResource += string.Format(
					"<subitem caption='ID' value='{0}'/>"
					, CorrectXmlString(pid));
				strResource += string.Format(
					"<subitem caption='Module Name' value='{0}'/>"
					, CorrectXmlString(module_name));
				strResource += string.Format(
					"<subitem caption='Main Window' value='{0}'/>"
					, CorrectXmlString(main_win));
				strResource += string.Format(
					"<subitem caption='Main Window Title' value='{0}'/>"
					, CorrectXmlString(win_title));
				strResource += string.Format(
					"<subitem caption='Version' value='{0}'/>"
					, CorrectXmlString(version));
				strResource += string.Format(
					"<subitem caption='Non-Paged Memory' value='{0}'/>"
					, CorrectXmlString(nonpaged));
				strResource += string.Format(
					"<subitem caption='Priority' value='{0}'/>"
					, CorrectXmlString(priority));
				strResource += string.Format(
					"<subitem caption='CPU Time' value='{0}'/>"
					, CorrectXmlString(cpu_time));
				strResource += @"</item>";
			}
		} catch {
		}
		strResource += @"</processes>";
		
		return strResource;
	}

	private static string GetCResThreads(Hashtable param, bool refresh) {
		string strResource = "";
		string priority, priority_level, cputime, starttime, state, wait_reason, id;
		
		try {
			// The opening tag comes before the parse, so a missing or invalid id still gives a
			// well-formed, empty list.
			strResource += string.Format("<threads process='{0}'>", CorrectXmlString((string)param["processid"]));
			int pid = int.Parse((string)param["processid"]);
			
			// GetProcessById throws when no process has that id. The catch then closes the list
			// right after the opening tag.
			Process process = Process.GetProcessById(pid);
			foreach(ProcessThread thread in process.Threads){
				try { id = thread.Id.ToString(); } catch { id = ""; }
				try { priority = thread.BasePriority.ToString(); } catch { priority = ""; }
				try { priority_level = thread.PriorityLevel.ToString(); } catch { priority_level = ""; }
				try { cputime = ((long)thread.TotalProcessorTime.TotalMilliseconds).ToString(); } catch { cputime = ""; }
				// The start time is shown in local time in a fixed "yyyy/MM/dd HH:mm:ss" format.
				// The invariant culture keeps the "/" and ":" separators the same in every locale.
				try { starttime = thread.StartTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo); } catch { starttime = ""; }
				try { state = thread.ThreadState.ToString(); } catch { state = ""; }
				// WaitReason throws for a thread that is not waiting. Such threads get an empty
				// Wait Reason subitem.
				try { wait_reason = thread.WaitReason.ToString(); } catch { wait_reason = ""; }

				strResource += string.Format(
					"<item caption='ID' value='{0}'>"
					, CorrectXmlString(id));
				strResource += string.Format(
					"<subitem caption='Base Prority' value='{0}'/>"
					, CorrectXmlString(priority));
				strResource += string.Format(
					"<subitem caption='Prority Level' value='{0}'/>"
					, CorrectXmlString(priority_level));
				strResource += string.Format(
					"<subitem caption='Total CPU Time' value='{0}'/>"
					, CorrectXmlString(cputime));
				strResource += string.Format(
					"<subitem caption='Start Time' value='{0}'/>"
					, CorrectXmlString(starttime));
				strResource += string.Format(
					"<subitem caption='State' value='{0}'/>"
					, CorrectXmlString(state));
				strResource += string.Format(
					"<subitem caption='Wait Reason' value='{0}'/>"
					, CorrectXmlString(wait_reason));
					
				strResource += @"</item>";
			}
		} catch {
		}
		strResource += @"</threads>";
		
		return strResource;
	}

	/// <summary>
	/// Lists the modules loaded by the process named in "processid", handling a missing or invalid
	/// id the same way the thread list does.
	/// </summary>
	private static string GetCResModules(Hashtable param, bool refresh) {
		string strResource = "";
		string modname, fullpath, size, product_version, file_version;
		
		try {
			strResource += string.Format("<modules process='{0}'>", CorrectXmlString((string)param["processid"]));
			int pid = int.Parse((string)param["processid"]);
			Process process = Process.GetProcessById(pid);
			// Reading Modules throws for processes the caller cannot open. The catch then gives
			// "<modules process='…'></modules>" with no items.
			foreach(ProcessModule pm in process.Modules){
				try { modname = pm.ModuleName; } catch { modname = ""; }
				try { fullpath = pm.FileName; } catch { fullpath = ""; }
				try { size = pm.ModuleMemorySize.ToString(); } catch { size = ""; }
				try { product_version = pm.FileVersionInfo.ProductVersion; } catch { product_version = ""; }
				try { file_version = pm.FileVersionInfo.FileVersion; } catch { file_version = ""; }

				strResource += string.Format(
					"<item caption='Module Name' value='{0}'>"
					, CorrectXmlString(modname));
				strResource += string.Format(
					"<subitem caption='File Name' value='{0}'/>"
					, CorrectXmlString(fullpath));
				strResource += string.Format(
					"<subitem caption='Memory' value='{0}'/>"
					, CorrectXmlString(size));
				strResource += string.Format(
					"<subitem caption='Product Verion' value='{0}'/>"
					, CorrectXmlString(product_version));
				strResource += string.Format(
					"<subitem caption='File Version' value='{0}'/>"
					, CorrectXmlString(file_version));
					
				strResource += @"</item>";
			}
		} catch {
		}
		strResource += @"</modules>";
		
		return strResource;
	}
	
	/// <summary>
	/// Emits "/shared_folder" and "/current_user" sections, or both when subpath is empty.
	/// </summary>
	private static string GetCResSecurity(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<security>";

		if( "/shared_folder" == subpath || "" == subpath ) {
			strResource += @"<shared_folder>";
			tbl = QueryWMI(
				@"select Name, Description, Path
					  from Win32_Share");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='Descrtiption' value='{0}'/>"
					, tbl[i]["Description"]);
				strResource += string.Format(
					"<subitem caption='Path' value='{0}'/>"
					, tbl[i]["Path"]);

				strResource += @"</item>";
			}

			strResource += @"</shared_folder>";
		}

		if( "/current_user" == subpath || "" == subpath ) {
			strResource += @"<current_user>";
			tbl = QueryWMI(
				@"select UserName, Domain
					  from Win32_ComputerSystem");
			// Reads only the first Win32_ComputerSystem row. An empty result still gives an empty
			// <current_user></current_user>.
			if(0 < tbl.Length){
				strResource += string.Format(
					"<item caption='User Name' value='{0}'/>"
					, tbl[0]["UserName"]);
				strResource += string.Format(
					"<item caption='Domain' value='{0}'/>"
					, tbl[0]["Domain"]);

			}

			strResource += @"</current_user>";
		}

		strResource += @"</security>";
		
		return strResource;
	}

	/// <summary>
	/// Emits "/cpu", "/memory", "/mainboard", "/bios" and "/cache" sections, or all when subpath is
	/// empty. "/mainboard" also runs the cpu and memory blocks, and their output is included. It
	/// needs the CPU counts they read and the total_memory they add up. The blocks must stay in
	/// this order so those locals are filled before the mainboard block uses them.
	/// </summary>
	private static string GetCResMotherboard(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<motherboard>";
		XmlDocument xml = null;

		string physical_cpu = "";
		string logical_cpu = "";
		string logical_cpu_max = "";
		long total_memory = 0;

		if( "/cpu" == subpath
			|| "/mainboard" == subpath
			|| "" == subpath ) {

			strResource += @"<cpu>";
			try {
				xml = new XmlDocument();
				// cpusn.dat is read from the cache folder. If it is missing or not valid XML, xml
				// stays null. The block then emits an empty <cpu></cpu>, and the CPU counts in the
				// mainboard block stay "".
				StreamReader f = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"\cache\cpusn.dat");
				try {
					xml.LoadXml(f.ReadToEnd());
				} finally {
					f.Close();
				}
			}catch {
				xml = null;
			}
			if( xml != null ) {
				// Per-processor items are written only for "/cpu" or an empty subpath. For
				// "/mainboard", only the summary counts below are read.
				if( "/cpu" == subpath || "" == subpath ) {
					tbl = QueryWMI(
						@"select DeviceID, Name, Manufacturer, MaxClockSpeed, ExtClock, L2CacheSize
								, SocketDesignation, Status, ProcessorId, Family
								, UpgradeMethod, ProcessorType
							  from Win32_Processor");
					Hashtable hashEnum = new Hashtable();
					for( int i = 0; i < tbl.Length; i++ ) {
						// Rows are indexed by ProcessorId. Processors that report the same id fall
						// into one entry, and the last row read wins.
						hashEnum[tbl[i]["ProcessorId"]] = tbl[i];
					}

					if(hashEnum.Count > 0){
						XmlNodeList list = xml.SelectNodes("/processors/cpu");
						foreach(XmlNode n in list) {
							// Each cpu node in the cache file is matched to a WMI row through its
							// level1 attribute. When no row matches, the first row is used, so
							// every node produces an item even when two nodes share a row. The
							// level1, psn, core-count, max-core, logical-count and max-logical
							// attributes must all be present, or reading them throws out of the
							// builder.
							Hashtable u = (Hashtable)hashEnum[n.Attributes["level1"].InnerText];
							if( u == null ) {
								u = tbl[0];
							}

							string strSN = n.Attributes["psn"].InnerText;
							string cpu_core_count = n.Attributes["core-count"].InnerText;
							string cpu_core_max = n.Attributes["max-core"].InnerText;
							string cpu_logical_core_count = n.Attributes["logical-count"].InnerText;
							string cpu_logical_core_max = n.Attributes["max-logical"].InnerText;

							strResource += string.Format(
								"<item caption='Device ID' value='{0}'>"
								, u["DeviceID"]);
							strResource += string.Format(
								"<subitem caption='CPU Name' value='{0}'/>"
								, u["Name"]);
							strResource += string.Format(
								"<subitem caption='Family' value='{0}'/>"
								, u["Family"]);
							strResource += string.Format(
								"<subitem caption='Manufacturer' value='{0}'/>"
								, u["Manufacturer"]);
							strResource += string.Format(
								"<subitem caption='Clock Speed' value='{0}' nvalue='{0}'/>"
								, u["MaxClockSpeed"]);
							strResource += string.Format(
								"<subitem caption='External Clock' value='{0}' nvalue='{0}'/>"
								, u["ExtClock"]);
							strResource += string.Format(
								"<subitem caption='L2 Cache' value='{0}' nvalue='{0}'/>"
								, u["L2CacheSize"]);
							strResource += string.Format(
								"<subitem caption='Socket Designation' value='{0}'/>"
								, u["SocketDesignation"]);
							strResource += string.Format(
								"<subitem caption='Upgrade Method' value='{0}'/>"
								, u["UpgradeMethod"]);
							strResource += string.Format(
								"<subitem caption='Type' value='{0}'/>"
								, u["ProcessorType"]);

							strResource += string.Format(
								"<subitem caption='Serial No.' value='{0}'/>"
								, CorrectXmlString(strSN));

							strResource += string.Format(
								"<subitem caption='CPU Core Max' value='{0}' nvalue='{0}'/>"
								, cpu_core_max);
							strResource += string.Format(
								"<subitem caption='CPU Core Available' value='{0}' nvalue='{0}'/>"
								, cpu_core_count);
							strResource += string.Format(
								"<subitem caption='Logical CPU Max' value='{0}' nvalue='{0}'/>"
								, cpu_logical_core_max);
							strResource += string.Format(
								"<subitem caption='Logical CPU Available' value='{0}' nvalue='{0}'/>"
								, cpu_logical_core_count);

							strResource += string.Format(
								"<subitem caption='Status' value='{0}'/>"
								, u["Status"]);
							strResource += @"</item>";
						}
					}
				}
				// The cache file must contain a /processors/summary node with cpu-count,
				// logical-count and max-logical attributes whenever it loads.
				XmlNode summary_node = xml.SelectSingleNode("/processors/summary");
				physical_cpu = summary_node.Attributes["cpu-count"].InnerText;
				logical_cpu = summary_node.Attributes["logical-count"].InnerText;
				logical_cpu_max = summary_node.Attributes["max-logical"].InnerText;
			}
			strResource += @"</cpu>";

		}

		if( "/memory" == subpath
			|| "/mainboard" == subpath
			|| "" == subpath ) {
			strResource += @"<memory>";
			tbl = QueryWMI(
				@"select DeviceLocator, BankLabel, Capacity, MemoryType, Speed
						, FormFactor, TypeDetail
				  from Win32_PhysicalMemory");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Locator' value='{0}'>"
					, tbl[i]["DeviceLocator"]);
				strResource += string.Format(
					"<subitem caption='Bank' value='{0}'/>"
					, tbl[i]["BankLabel"]);
				try {
					// Capacity is in bytes, and only values that parse are added to total_memory.
					// Two modules of 4294967296 each show "4096 MB" apiece and give a mainboard
					// total of "8192 MB". A module whose capacity fails to parse shows nvalue 0
					// and adds nothing.
					long lCapa = long.Parse((string)tbl[i]["Capacity"]);
					total_memory += lCapa;
					long lUi = lCapa / (1024 * 1024);
					strResource += string.Format(
						"<subitem caption='Capacity' value='{0} MB' nvalue='{1}'/>"
						, lUi
						, lCapa);
				} catch {
					strResource += "<subitem caption='Capacity' value='' nvalue='0'/>";
				}
				strResource += string.Format(
					"<subitem caption='Type' value='{0}'/>"
					, tbl[i]["MemoryType"]);
				strResource += string.Format(
					"<subitem caption='Speed' value='{0} MHz' nvalue='{0}'/>"
					, tbl[i]["Speed"]);
					
				strResource += @"</item>";
			}
			strResource += @"</memory>";
		}

		if( "/mainboard" == subpath || "" == subpath ) {
			strResource += @"<mainboard>";
			tbl = QueryWMI(
				@"select Name, Manufacturer, Version, SerialNumber, Product
				  from Win32_BaseBoard");
			// The i-th Win32_BaseBoard row is paired with the i-th Win32_MotherboardDevice row for
			// the bus types.
			Hashtable[] tbl2 = QueryWMI(
				@"select PrimaryBusType, SecondaryBusType
				  from Win32_MotherboardDevice");

			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Board Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='Model' value='{0}'/>"
					, tbl[i]["Product"]);
				strResource += string.Format(
					"<subitem caption='Manufacturer' value='{0}'/>"
					, tbl[i]["Manufacturer"]);
				strResource += string.Format(
					"<subitem caption='Version' value='{0}'/>"
					, tbl[i]["Version"]);
				strResource += string.Format(
					"<subitem caption='Serial No.' value='{0}'/>"
					, tbl[i]["SerialNumber"]);
				strResource += string.Format(
					"<subitem caption='Primary Bus' value='{0}'/>"
					, tbl2[i]["PrimaryBusType"]);
				strResource += string.Format(
					"<subitem caption='Secondary Bus' value='{0}'/>"
					, tbl2[i]["SecondaryBusType"]);
				strResource += string.Format(
					"<subitem caption='Physical CPU' value='{0}' nvalue='{0}'/>"
					, physical_cpu);
				strResource += string.Format(
					"<subitem caption='Logical CPU' value='{0}' nvalue='{0}'/>"
					, logical_cpu);
				strResource += string.Format(
					"<subitem caption='Max Logical CPU' value='{0}' nvalue='{0}'/>"
					, logical_cpu_max);
				// total_memory is whatever the memory block added up. Example: 8589934592 bytes
				// shows as "8192 MB".
				long ui = total_memory / (1024 * 1024);
				strResource += string.Format(
					"<subitem caption='Total RAM' value='{0} MB' nvalue='{1}'/>"
					, ui, total_memory);

				strResource += @"</item>";
			}
			strResource += @"</mainboard>";
		}

		if( "/bios" == subpath || "" == subpath ) {
			strResource += @"<bios>";
			tbl = QueryWMI(
				@"select Manufacturer, Name, Version, ReleaseDate
				  from Win32_Bios");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='Manufacturer' value='{0}'/>"
					, tbl[i]["Manufacturer"]);
				strResource += string.Format(
					"<subitem caption='Version' value='{0}'/>"
					, tbl[i]["Version"]);
				strResource += string.Format(
					"<subitem caption='Released Date' value='{0}'/>"
					, tbl[i]["ReleaseDate"]);

				strResource += @"</item>";
			}
			strResource += @"</bios>";
		}

		if( "/cache" == subpath || "" == subpath ) {
			strResource += @"<cache>";
			tbl = QueryWMI(
				@"select Purpose, InstalledSize, Location, Level
				  from Win32_CacheMemory");
			for( int i = 0; i < tbl.Length; i++ ) {
				// InstalledSize is in kilobytes, and nvalue converts it to bytes: 256 gives "256
				// KB" and 262144. There is no local catch here, so an empty value throws out of
				// the whole builder.
				long lKb = long.Parse(tbl[i]["InstalledSize"].ToString());
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Purpose"]);
				strResource += string.Format(
					"<subitem caption='Size' value='{0} KB' nvalue='{1}'/>"
					, lKb
					, lKb * 1024);
				strResource += string.Format(
					"<subitem caption='Location' value='{0}'/>"
					, tbl[i]["Location"]);
				strResource += string.Format(
					"<subitem caption='Level' value='{0}'/>"
					, tbl[i]["Level"]);
					
				strResource += @"</item>";
			}
			strResource += @"</cache>";
		}
		
		strResource += @"</motherboard>";
		return strResource;
	}
	/// <summary>
	/// Emits "/monitor" and "/adapter" sections, or both when subpath is empty.
	/// </summary>
	private static string GetCResDisplay(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<display>";

		if( "/monitor" == subpath || "" == subpath ) {
			strResource += @"<monitor>";
			tbl = QueryWMI(
				@"select Name, Availability
				  from CIM_Display");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='Availability' value='{0}'/>"
					, tbl[i]["Availability"]);

				strResource += @"</item>";
			}
			strResource += @"</monitor>";
		}

		if( "/adapter" == subpath || "" == subpath ) {
			strResource += @"<adapter>";
			tbl = QueryWMI(
				@"select * from CIM_VideoController");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Caption"]);

				// When AdapterRAM is empty or does not parse, lRam stays 0 and the RAM subitem
				// reads "0 MB" with nvalue 0.
				long lRam = 0;
				try {
					lRam = long.Parse((string)tbl[i]["AdapterRAM"]);
				} catch {
				}
				strResource += string.Format(
					"<subitem caption='Architecture' value='{0}'/>"
					, tbl[i]["VideoArchitecture"]);
				strResource += string.Format(
					"<subitem caption='Processor' value='{0}'/>"
					, tbl[i]["VideoProcessor"]);
				strResource += string.Format(
					"<subitem caption='RAM' value='{0} MB' nvalue='{1}'/>"
					, lRam / (1024 * 1024)
					, lRam);
				strResource += string.Format(
					"<subitem caption='Memory Type' value='{0}'/>"
					, tbl[i]["VideoMemoryType"]);
				strResource += string.Format(
					"<subitem caption='Video Mode' value='{0}'/>"
					, tbl[i]["VideoModeDescription"]);
				strResource += string.Format(
					"<subitem caption='Driver Date' value='{0}'/>"
					, tbl[i]["DriverDate"]);
				strResource += string.Format(
					"<subitem caption='Driver Version' value='{0}'/>"
					, tbl[i]["DriverVersion"]);

				strResource += @"</item>";
			}
			strResource += @"</adapter>";
		}
		
		strResource += @"</display>";
		
		return strResource;
	}
	/// <summary>
	/// Only a "/sound" section exists. Any other non-empty subpath gives
	/// "&lt;multimedia&gt;&lt;/multimedia&gt;".
	/// </summary>
	private static string GetCResMultiMedia(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<multimedia>";

		if( "/sound" == subpath || "" == subpath ) {
			strResource += @"<sound>";
			tbl = QueryWMI(
				@"select Name, Manufacturer
				  from Win32_SoundDevice");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='Manufacturer' value='{0}'/>"
					, tbl[i]["Manufacturer"]);

				strResource += @"</item>";
			}
			strResource += @"</sound>";
		}
		
		strResource += @"</multimedia>";
		
		return strResource;
	}
	/// <summary>
	/// Emits "/disk_drives", "/cdrom_drives", "/ide_controller", "/floppy_drives" and "/partitions"
	/// sections, or all of them when subpath is empty.
	/// </summary>
	private static string GetCResStorage(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<storage>";

		if( "/disk_drives" == subpath || "" == subpath ) {
			strResource += @"<disk_drives>";
			tbl = QueryWMI(
				@"select Caption, Size, Description, InterfaceType, Partitions, DeviceID
						, Index
				  from Win32_DiskDrive");
			// Disks are listed in Index order, so they follow the system's disk numbering. An
			// Index that does not parse counts as 0, because TryParse sets the out value to 0 on
			// failure.
			Array.Sort(tbl, delegate(Hashtable x, Hashtable y) {
				long ix, iy;
				long.TryParse((string)x["Index"], out ix);
				long.TryParse((string)y["Index"], out iy);
				return ix.CompareTo(iy);
			});
			for( int i = 0; i < tbl.Length; i++ ) {
				// Looks up each drive's serial number through a separate query on
				// CIM_PhysicalMedia by Tag. Backslashes are doubled because WQL string literals
				// treat the backslash as an escape: "\\.\PHYSICALDRIVE0" is written into the query
				// as "\\\\.\\PHYSICALDRIVE0".
				Hashtable[] t = QueryWMI(
					string.Format(
						@"select SerialNumber
						  from CIM_PhysicalMedia
						  where Tag = '{0}'"
						, tbl[i]["DeviceID"].ToString().Replace("\\", "\\\\")));
				// The serial number comes from QueryWMI, so it is already escaped. A drive whose
				// media query returns no row gets an empty serial number.
				string sn = "";
				if( t.Length > 0 ) {
					sn = t[0]["SerialNumber"] != null? t[0]["SerialNumber"].ToString(): "";
				}

				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Caption"]);
				// A drive without media, such as an empty card reader, has an empty Size and gets
				// an empty Size subitem, as partitions do.
				try {
					long lSize = long.Parse((string)tbl[i]["Size"]);
					// Example: a Size of 500107862016 shows as "476940 MB".
					strResource += string.Format(
						"<subitem caption='Size' value='{0} MB' nvalue='{1}'/>"
						, lSize / (1024 * 1024)
						, lSize);
				} catch {
					strResource += "<subitem caption='Size' value=''/>";
				}
				strResource += string.Format(
					"<subitem caption='Interface' value='{0}'/>"
					, tbl[i]["InterfaceType"]);
				strResource += string.Format(
					"<subitem caption='Partitions' value='{0}' nvalue='{0}'/>"
					, tbl[i]["Partitions"]);
				strResource += string.Format(
					"<subitem caption='Serial No.' value='{0}'/>"
					, sn);

				strResource += @"</item>";
			}
			strResource += @"</disk_drives>";
		}

		if( "/cdrom_drives" == subpath || "" == subpath ) {
			strResource += @"<cdrom_drives>";
			tbl = QueryWMI(
				@"select Caption, MediaType, Drive, Manufacturer
				  from Win32_CDROMDrive");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Type' value='{0}'/>"
					, tbl[i]["MediaType"]);
				strResource += string.Format(
					"<subitem caption='Drive' value='{0}'/>"
					, tbl[i]["Drive"]);
				strResource += string.Format(
					"<subitem caption='Manufacturer' value='{0}'/>"
					, tbl[i]["Manufacturer"]);

				strResource += @"</item>";
			}
			strResource += @"</cdrom_drives>";
		}

		if( "/ide_controller" == subpath || "" == subpath ) {
			strResource += @"<ide_controller>";
			tbl = QueryWMI(
				@"select Caption, Manufacturer, ProtocolSupported
				  from Win32_IDEController");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Manufacturer' value='{0}'/>"
					, tbl[i]["Manufacturer"]);
				strResource += string.Format(
					"<subitem caption='Protocol' value='{0}'/>"
					, tbl[i]["ProtocolSupported"]);

				strResource += @"</item>";
			}
			strResource += @"</ide_controller>";
		}

		if( "/floppy_drives" == subpath || "" == subpath ) {
			strResource += @"<floppy_drives>";
			tbl = QueryWMI(
				@"select Caption
				  from Win32_FloppyDrive");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Caption"]);

				strResource += @"</item>";
			}
			strResource += @"</floppy_drives>";
		}

		if( "/partitions" == subpath || "" == subpath ) {
			strResource += @"<partitions>";
			tbl = QueryWMI(
				@"select Caption, VolumeName, FileSystem, Size, FreeSpace
						, Description, DriveType, MediaType, VolumeSerialNumber, Compressed
				  from Win32_LogicalDisk");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Partition' value='{0}'>"
					, tbl[i]["Caption"]);
				strResource += string.Format(
					"<subitem caption='Volume' value='{0}'/>"
					, tbl[i]["VolumeName"]);
				strResource += string.Format(
					"<subitem caption='File System' value='{0}'/>"
					, tbl[i]["FileSystem"]);

				// Size and FreeSpace parse inside one try. If either fails, both subitems are
				// written empty, so every partition item has the same set of captions.
				try {
					long lSize = long.Parse((string)tbl[i]["Size"]);
					long lFree = long.Parse((string)tbl[i]["FreeSpace"]);
					strResource += string.Format(
						"<subitem caption='Size' value='{0} MB' nvalue='{1}'/>"
						, lSize / (1024 * 1024)
						, lSize);
					strResource += string.Format(
						"<subitem caption='Free' value='{0} MB' nvalue='{1}'/>"
						, lFree / (1024 * 1024)
						, lFree);
				} catch {
					strResource += "<subitem caption='Size' value=''/>";
					strResource += "<subitem caption='Free' value=''/>";
				}

				strResource += string.Format(
					"<subitem caption='Description' value='{0}'/>"
					, tbl[i]["Description"]);
				strResource += string.Format(
					"<subitem caption='Type' value='{0}'/>"
					, tbl[i]["DriveType"]);
				strResource += string.Format(
					"<subitem caption='Serial No.' value='{0}'/>"
					, tbl[i]["VolumeSerialNumber"]);
				strResource += string.Format(
					"<subitem caption='Compressed' value='{0}'/>"
					, tbl[i]["Compressed"]);

				strResource += @"</item>";
			}
			strResource += @"</partitions>";
		}
		
		strResource += @"</storage>";
		
		return strResource;
	}
	/// <summary>
	/// Emits "/adapters", "/modems" and "/proxy" sections, or all three when subpath is empty.
	/// </summary>
	private static string GetCResNetwork(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<network>";

		if( "/adapters" == subpath || "" == subpath ) {
			strResource += @"<adapters>";

			// Runs netinfo.exe from the cache folder, waits for it to exit, and then reads
			// netinfo.dat from the same folder. The path has no separator after BaseDirectory, so
			// it relies on BaseDirectory ending with one. If the program or the file is missing,
			// the exception leaves this builder and GetClientResource returns only the <exception>
			// element.
			Process proc = Process.Start(AppDomain.CurrentDomain.BaseDirectory + @"cache\netinfo.exe");
			proc.WaitForExit();
			StreamReader f = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"cache\netinfo.dat");
			XmlDocument netCache = new XmlDocument();
			try {
				netCache.LoadXml(f.ReadToEnd());
			} finally {
				f.Close();
			}

			tbl = QueryWMI(
				@"select * from Win32_NetworkAdapter");
			for( int i = 0; i < tbl.Length; i++ ) {
				// As in the summary, only adapters with a connection name get an item.
				if( "" != tbl[i]["NetConnectionID"].ToString() ) {
					strResource += string.Format(
						"<item caption='Name' value='{0}'>"
						, tbl[i]["Name"]);
					strResource += string.Format(
						"<subitem caption='MAC Address' value='{0}'/>"
						, tbl[i]["MACAddress"]);
					strResource += string.Format(
						"<subitem caption='Type' value='{0}'/>"
						, tbl[i]["AdapterType"]);
					strResource += string.Format(
						"<subitem caption='Manufacturer' value='{0}'/>"
						, tbl[i]["Manufacturer"]);
					strResource += string.Format(
						"<subitem caption='Connection Type' value='{0}'/>"
						, tbl[i]["NetConnectionID"]);
					strResource += string.Format(
						"<subitem caption='Service Name' value='{0}'/>"
						, tbl[i]["ServiceName"]);
					
					// Adapters are matched to the file by an exact string comparison of the
					// macaddress attribute with Win32_NetworkAdapter.MACAddress. The file must
					// spell the address the same way.
					if( null != netCache.SelectSingleNode(string.Format(
							"/adapters/adapter[@macaddress='{0}']"
							, tbl[i]["MACAddress"])) ) {
						
						// A matched adapter element must have dhcp and wins children with a value
						// attribute. Reading InnerText from a missing node throws out of the
						// builder.
						XmlNode x = netCache.SelectSingleNode(string.Format(
							"/adapters/adapter[@macaddress='{0}']/dhcp/@value"
							, tbl[i]["MACAddress"]));
						strResource += string.Format(
							"<subitem caption='DHCP' value='{0}'/>"
							, CorrectXmlString(x.InnerText));
						
						x = netCache.SelectSingleNode(string.Format(
							"/adapters/adapter[@macaddress='{0}']/wins/@value"
							, tbl[i]["MACAddress"]));
						strResource += string.Format(
							"<subitem caption='WINS' value='{0}'/>"
							, CorrectXmlString(x.InnerText));

						XmlNodeList l = netCache.SelectNodes(string.Format(
							"/adapters/adapter[@macaddress='{0}']/address"
							, tbl[i]["MACAddress"]));
						// Each address element adds an IP Address and Subnet Mask pair, and each
						// gateway element adds one Gateway subitem. An adapter with several
						// addresses therefore repeats those captions.
						foreach(XmlNode n in l) {
							strResource += string.Format(
								"<subitem caption='IP Address' value='{0}'/>"
								, CorrectXmlString(n.Attributes["ip"].InnerText));
							strResource += string.Format(
								"<subitem caption='Subnet Mask' value='{0}'/>"
								, CorrectXmlString(n.Attributes["subnet"].InnerText));
						}
						
						l = netCache.SelectNodes(string.Format(
							"/adapters/adapter[@macaddress='{0}']/gateway"
							, tbl[i]["MACAddress"]));
						foreach(XmlNode n in l) {
							strResource += string.Format(
								"<subitem caption='Gateway' value='{0}'/>"
								, CorrectXmlString(n.Attributes["value"].InnerText));
						}
						
					} else {
						// An adapter that is not in the file still gets the same five captions,
						// with empty values.
						strResource += "<subitem caption='DHCP' value=''/>";
						strResource += "<subitem caption='WINS' value=''/>";
						strResource += "<subitem caption='IP Address' value=''/>";
						strResource += "<subitem caption='Subnet Mask' value=''/>";
						strResource += "<subitem caption='Gateway' value=''/>";
					} 

					strResource += @"</item>";
				}
			}
			strResource += @"</adapters>";
		}

		if( "/modems" == subpath || "" == subpath ) {
			strResource += @"<modems>";
			tbl = QueryWMI(
				@"select Name, AttachedTo, MaxBaudRateToPhone, MaxBaudRateToSerialPort, DeviceType
				  from Win32_POTSModem");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='Type' value='{0}'/>"
					, tbl[i]["DeviceType"]);
				strResource += string.Format(
					"<subitem caption='Attached To' value='{0}'/>"
					, tbl[i]["AttachedTo"]);
				// The phone-side rate is labelled kbps, and the serial-side rate is written
				// without a unit. Both also go into nvalue.
				strResource += string.Format(
					"<subitem caption='Speed' value='{0} kbps' nvalue='{0}'/>"
					, tbl[i]["MaxBaudRateToPhone"]);
				strResource += string.Format(
					"<subitem caption='Baud Rate' value='{0}' nvalue='{0}'/>"
					, tbl[i]["MaxBaudRateToSerialPort"]);
				strResource += @"</item>";
			}
			strResource += @"</modems>";
		}

		if( "/proxy" == subpath || "" == subpath ) {
			strResource += @"<proxy>";
			// Only the first Win32_Proxy row is reported.
			tbl = QueryWMI("select ProxyServer, ProxyPortNumber, ServerName from Win32_Proxy");
			if( 0 < tbl.Length ) {
				strResource += string.Format(
					"<item caption='Proxy Server' value='{0}'>"
					, tbl[0]["ProxyServer"]);
				strResource += string.Format(
					"<subitem caption='Proxy Port' value='{0}'/>"
					, tbl[0]["ProxyPortNumber"]);
				strResource += string.Format(
					"<subitem caption='Server Name' value='{0}'/>"
					, tbl[0]["ServerName"]);

				strResource += @"</item>";
			}
			strResource += @"</proxy>";
		}
		strResource += @"</network>";
		
		return strResource;
	}

	private static string GetCResDevices(Hashtable param, bool refresh) {
		return "";
	}
	/// <summary>
	/// Lists installed programs from the subkeys under
	/// HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall. Subkeys without a DisplayName are
	/// skipped, and missing InstallLocation, Publisher and InstallDate values become "". Registry
	/// values do not pass through QueryWMI, so each one is escaped when it is written.
	/// </summary>
	private static string GetCResSoftware(Hashtable param, bool refresh) {
		string strResource = "" + @"<software>";
		
		string RegKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
		
		RegistryKey regkey = Registry.LocalMachine.OpenSubKey(RegKey);
		string[] appkey = regkey.GetSubKeyNames();
		regkey.Close();
		
		foreach(string Key in appkey){
			regkey = Registry.LocalMachine.OpenSubKey(RegKey + @"\" + Key);
			string name = (string)regkey.GetValue("DisplayName");
			if ( null != name ) {
				string version, install, publisher, location;
				
				location = (string)regkey.GetValue("InstallLocation");
				if( null == location ) {
					location = "";
				}

				publisher = (string)regkey.GetValue("Publisher");
				if( null == publisher ) {
					publisher = "";
				}

				install = (string)regkey.GetValue("InstallDate");
				if( null != install ) {
					// if regisgry saved 6 digis yy/MM/dd
					// if registry saved 8 digis yyyy/MM/dd
					install=install;
				}else{
					install = "";
				}

				// The version comes from the first source found: DisplayVersion as text, then the
				// packed Version value, then VersionMajor and VersionMinor together. With none of
				// these, it is "".
				if( null != regkey.GetValue("DisplayVersion") ) {
					version = (string)regkey.GetValue("DisplayVersion");

				}else if( null != regkey.GetValue("Version") ) {
					// A packed Version keeps major in the top 8 bits, minor in the next 8 and
					// build in the low 16 bits. Example: 0x05010A28 gives "5.1.2600".
					int v = int.Parse(regkey.GetValue("Version").ToString());
					version = string.Format(@"{0}.{1}.{2}"
						, v >> 24
						, (v >> 16) & 0x00FF
						, (v & 0x0000FFFF));
				}else if( null != regkey.GetValue("VersionMajor") 
					&& null != regkey.GetValue("VersionMinor")){
					// Both VersionMajor and VersionMinor must exist, otherwise version is "". For
					// example, 10 and 2 give "10.2".
					int major = int.Parse(regkey.GetValue("VersionMajor").ToString());
					int minor = int.Parse(regkey.GetValue("VersionMinor").ToString());
					version = string.Format(@"{0}.{1}"
						, major, minor);
				}else{
					version = "";
				}

				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, CorrectXmlString(name));
				strResource += string.Format(
					"<subitem caption='Version' value='{0}'/>"
					, CorrectXmlString(version));
				strResource += string.Format(
					"<subitem caption='Installed Date' value='{0}'/>"
					, CorrectXmlString(install));
				strResource += string.Format(
					"<subitem caption='Publisher' value='{0}'/>"
					, CorrectXmlString(publisher));
				strResource += string.Format(
					"<subitem caption='Installed Location' value='{0}'/>"
					, CorrectXmlString(location));
				
				strResource += @"</item>";
			}
		}
		
		strResource += @"</software>";
		
		return strResource;
	}
	private static string GetCResConfig(Hashtable param, bool refresh) {
		return "";
	}
	private static string GetCResRegionalSetting(Hashtable param, bool refresh) {
		return "";
	}
	private static string GetCResODBC(Hashtable param, bool refresh) {
		return "";
	}
	/// <summary>
	/// Emits "/installed" and "/tcpip_printer" sections, or both when subpath is empty.
	/// </summary>
	private static string GetCResPrinter(Hashtable param, bool refresh) {
		string subpath = (string)param["subpath"];

		if(subpath == null){
			subpath = "";
		}

		Hashtable[] tbl;
		string strResource = "" + @"<printer>";

		if( "/installed" == subpath || "" == subpath ) {
			strResource += @"<installed>";
			tbl = QueryWMI(
				@"select Name, PortName, CapabilityDescriptions, VerticalResolution
				  from Win32_Printer");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='Port' value='{0}'/>"
					, tbl[i]["PortName"]);
				// CapabilityDescriptions is an array, so QueryWMI has already joined it into one
				// comma-separated string.
				strResource += string.Format(
					"<subitem caption='Capability' value='{0}'/>"
					, tbl[i]["CapabilityDescriptions"]);
				strResource += string.Format(
					"<subitem caption='Vertical Resolution' value='{0}' nvalue='{0}'/>"
					, tbl[i]["VerticalResolution"]);
					
				strResource += @"</item>";
			}
			strResource += @"</installed>";
		}

		if( "/tcpip_printer" == subpath || "" == subpath ) {
			strResource += @"<tcpip_printer>";
			tbl = QueryWMI(
				@"select Name, HostAddress, PortNumber
				  from Win32_TCPIPPrinterPort");
			for( int i = 0; i < tbl.Length; i++ ) {
				strResource += string.Format(
					"<item caption='Name' value='{0}'>"
					, tbl[i]["Name"]);
				strResource += string.Format(
					"<subitem caption='HostAddress' value='{0}'/>"
					, tbl[i]["HostAddress"]);
				// The TCP port number goes into both value and nvalue.
				strResource += string.Format(
					"<subitem caption='Port' value='{0}' nvalue='{0}'/>"
					, tbl[i]["PortNumber"]);

				strResource += @"</item>";
			}
			strResource += @"</tcpip_printer>";
		}
		
		strResource += @"</printer>";
		
		return strResource;
	}

}

}

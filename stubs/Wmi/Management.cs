// Stand-in for System.Management (WMI), which Mono does not implement: the types the agent module
// calls, answering WQL "select A, B from Class [where Prop = 'x']" and "select * from Class" from the
// machine description machine.xml in the program folder (<class name='...'><object Prop='value'>,
// an array property as repeated <Prop>item</Prop> child elements). Compiled into ammcmonc.dll.
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
	public enum ImpersonationLevel { Default, Anonymous, Identify, Impersonate, Delegate }

	public enum AuthenticationLevel { Default, None, Connect, Call, Packet, PacketIntegrity, PacketPrivacy, Unchanged = -1 }

	public class ManagementException : Exception
	{
		public ManagementException(string message) : base(message)
		{}
	}

	public class ConnectionOptions
	{
		private ImpersonationLevel impersonation = ImpersonationLevel.Impersonate;
		private AuthenticationLevel authentication = AuthenticationLevel.Unchanged;

		public ImpersonationLevel Impersonation
		{
			get { return impersonation; }
			set { impersonation = value; }
		}

		public AuthenticationLevel Authentication
		{
			get { return authentication; }
			set { authentication = value; }
		}
	}

	/// <summary>
	/// The local machine's namespace: the machine description file.
	/// </summary>
	public class ManagementScope
	{
		private ConnectionOptions options = new ConnectionOptions();

		/// <summary>
		/// The stub stores these options, but nothing in it reads them. In System.Management, a
		/// scope connects with its impersonation and authentication settings.
		/// </summary>
		public ConnectionOptions Options
		{
			get { return options; }
		}

		internal XmlDocument Load()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine.xml"));
			return doc;
		}
	}

	/// <summary>
	/// A parsed WQL select: class, selected properties (null for *) and one optional equality condition.
	/// </summary>
	public class SelectQuery
	{
		private static Regex Wql = new Regex(
			@"^\s*select\s+(?<props>.+?)\s+from\s+(?<cls>\w+)(\s+where\s+(?<prop>\w+)\s*=\s*('(?<val>(\\.|[^'\\])*)'|""(?<val>(\\.|[^""\\])*)""|(?<val>\S+)))?\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);

		internal string ClassName;
		internal string[] Properties;
		internal string WhereProperty;
		internal string WhereValue;

		public SelectQuery(string queryString)
		{
			Match m = Wql.Match(queryString);
			if( !m.Success )
			{
				throw new ManagementException("Invalid query ");
			}
			ClassName = m.Groups["cls"].Value;
			string props = m.Groups["props"].Value.Trim();
			if( props != "*" )
			{
				Properties = props.Split(',');
				for( int i = 0; i < Properties.Length; i++ )
				{
					Properties[i] = Properties[i].Trim();
				}
			}
			if( m.Groups["prop"].Success )
			{
				WhereProperty = m.Groups["prop"].Value;
				WhereValue = Regex.Replace(m.Groups["val"].Value, @"\\(.)", "$1");
			}
		}
	}

	public class ManagementObjectSearcher
	{
		private ManagementScope scope;
		private SelectQuery query;

		public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
		{
			this.scope = scope;
			this.query = query;
		}

		public ManagementObjectCollection Get()
		{
			XmlNode cls = scope.Load().SelectSingleNode("/machine/class[@name='" + query.ClassName + "']");
			if( cls == null )
			{
				throw new ManagementException("Invalid class ");
			}

			// the class's properties: every name any of its objects holds, in the spelling the file uses
			ArrayList names = new ArrayList();
			foreach( XmlNode obj in cls.SelectNodes("object") )
			{
				foreach( XmlAttribute a in obj.Attributes )
				{
					AddName(names, a.Name);
				}
				foreach( XmlNode c in obj.SelectNodes("*") )
				{
					AddName(names, c.Name);
				}
			}
			string[] selected = query.Properties;
			if( selected == null )
			{
				selected = (string[])names.ToArray(typeof(string));
			}

			ArrayList result = new ArrayList();
			foreach( XmlNode obj in cls.SelectNodes("object") )
			{
				if( query.WhereProperty != null )
				{
					object v = ValueOf(obj, FindName(names, query.WhereProperty));
					if( v == null || String.Compare(v.ToString(), query.WhereValue, true) != 0 )
					{
						continue;
					}
				}
				ArrayList props = new ArrayList();
				foreach( string s in selected )
				{
					string name = FindName(names, s);
					props.Add(new PropertyData(name, ValueOf(obj, name)));
				}
				result.Add(new ManagementObject(props));
			}
			return new ManagementObjectCollection(result);
		}

		private static void AddName(ArrayList names, string name)
		{
			if( FindName(names, name) == name && !names.Contains(name) )
			{
				names.Add(name);
			}
		}

		private static string FindName(ArrayList names, string name)
		{
			foreach( string n in names )
			{
				if( String.Compare(n, name, true) == 0 )
				{
					return n;
				}
			}
			return name;
		}

		// an attribute is a scalar, child elements are the items of an array, neither is null
		private static object ValueOf(XmlNode obj, string name)
		{
			if( obj.Attributes[name] != null )
			{
				// Each value in this stub is a string, or a string array for repeated child
				// elements. System.Management gives each property in its CIM type, such as UInt32
				// or UInt64.
				return obj.Attributes[name].Value;
			}
			XmlNodeList items = obj.SelectNodes(name);
			if( items.Count == 0 )
			{
				return null;
			}
			string[] arr = new string[items.Count];
			for( int i = 0; i < arr.Length; i++ )
			{
				arr[i] = items[i].InnerText;
			}
			return arr;
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private ArrayList objects;

		internal ManagementObjectCollection(ArrayList objects)
		{
			this.objects = objects;
		}

		public int Count
		{
			get { return objects.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return objects.GetEnumerator();
		}
	}

	public class ManagementObject
	{
		private PropertyDataCollection properties;

		internal ManagementObject(ArrayList props)
		{
			properties = new PropertyDataCollection(props);
		}

		public PropertyDataCollection Properties
		{
			get { return properties; }
		}
	}

	public class PropertyDataCollection : IEnumerable
	{
		private ArrayList props;

		internal PropertyDataCollection(ArrayList props)
		{
			this.props = props;
		}

		public IEnumerator GetEnumerator()
		{
			return props.GetEnumerator();
		}
	}

	public class PropertyData
	{
		private string name;
		private object value;

		internal PropertyData(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return value; }
		}
	}
}

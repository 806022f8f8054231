// Stand-in for System.Management (WMI on remote computers; Mono's throws NotImplementedException):
// a repository of sample computers, one XML file each in the wmi folder beside Wmi.dll, shared by
// every scope of the process; WQL "SELECT props FROM class [WHERE prop = value [AND ...]]"; and
// the methods the project calls, acting on that data.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
	public enum ManagementStatus
	{
		Failed = -2147217407, NotFound = -2147217406, AccessDenied = -2147217405, InvalidNamespace = -2147217394,
		InvalidClass = -2147217392, InvalidQuery = -2147217385, InvalidMethod = -2147217362
	}

	public enum ImpersonationLevel { Default, Anonymous, Identify, Impersonate, Delegate }

	public class ManagementException : SystemException
	{
		ManagementStatus code;
		internal ManagementException(ManagementStatus code) : base(code.ToString()[0] + Regex.Replace(code.ToString().Substring(1), "([A-Z])", " $1").ToLower() + " ") { this.code = code; }
		public ManagementStatus ErrorCode { get { return code; } }
	}

	public class ConnectionOptions
	{
		public string Username, Password, Authority;
		public ImpersonationLevel Impersonation;
		public bool EnablePrivileges;
	}

	public class ManagementPath
	{
		public string Path;
		public ManagementPath(string path) { Path = path; }
	}

	public class ObjectQuery
	{
		public string QueryString;
		public ObjectQuery(string query) { QueryString = query; }
	}

	public class ObjectGetOptions { }
	public class InvokeMethodOptions { }

	public class ManagementScope
	{
		static Hashtable computers;
		public ManagementPath Path;
		public ConnectionOptions Options;
		XmlElement computer;

		public ManagementScope() : this(@"\\.\root\cimv2") { }
		public ManagementScope(string path) : this(path, null) { }
		public ManagementScope(string path, ConnectionOptions options) : this(new ManagementPath(path), options) { }
		public ManagementScope(ManagementPath path, ConnectionOptions options)
		{
			Path = path;
			Options = options == null ? new ConnectionOptions() : options;
		}

		public bool IsConnected { get { return computer != null; } }

		/// <summary>
		/// Reads the sample XML files instead of reaching a computer, and only the root\cimv2
		/// namespace is accepted; unlike System.Management, Impersonation and EnablePrivileges are
		/// never read.
		/// </summary>
		public void Connect()
		{
			Match m = Regex.Match(Path.Path, @"^\\\\([^\\]+)\\root\\cimv2$", RegexOptions.IgnoreCase);
			if (!m.Success)
				throw new ManagementException(ManagementStatus.InvalidNamespace);
			lock (typeof(ManagementScope))
			{
				if (computers == null)
				{
					computers = new Hashtable();
					foreach (string f in Directory.GetFiles(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ManagementScope).Assembly.Location), "wmi"), "*.xml"))
					{
						XmlDocument d = new XmlDocument();
						d.Load(f);
						computers[System.IO.Path.GetFileNameWithoutExtension(f).ToUpper()] = d.DocumentElement;
					}
				}
			}
			XmlElement c = (XmlElement)computers[m.Groups[1].Value.ToUpper()];
			if (c == null || c.HasAttribute("off"))
				throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
			// The account is DOMAIN\user from the user name or from the authority "ntlmdomain:DOMAIN".
			string user = ("" + Options.Username).ToUpper();
			if (user.IndexOf('\\') < 0)
				user = ("" + Options.Authority).ToUpper().Replace("NTLMDOMAIN:", "") + "\\" + user;
			user = Regex.Replace(user, @"^([^.\\]*)[^\\]*\\", "$1\\");
			if (c.HasAttribute("account") && (user != c.GetAttribute("account").ToUpper() || Options.Password != c.GetAttribute("password")))
				throw new UnauthorizedAccessException("Access is denied. (Exception from HRESULT: 0x80070005 (E_ACCESSDENIED))");
			computer = c;
		}

		internal XmlElement Class(string name)
		{
			if (!IsConnected)
				Connect();
			foreach (XmlElement cls in computer.SelectNodes("class"))
				if (String.Compare(cls.GetAttribute("name"), name, true) == 0)
					return cls;
			throw new ManagementException(ManagementStatus.InvalidClass);
		}
	}

	public class ManagementObjectSearcher
	{
		ManagementScope scope;
		ObjectQuery query;

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
		{
			this.scope = scope;
			this.query = query;
		}

		public ManagementObjectCollection Get()
		{
			// Only this WQL shape is parsed: WHERE terms are equality tests joined by AND,
			// compared case-insensitively as text, whereas System.Management hands any WQL to the
			// remote computer's WMI.
			Match m = Regex.Match(query.QueryString, @"^\s*select\s+(.+?)\s+from\s+(\w+)(\s+where\s+(.+?))?\s*$", RegexOptions.IgnoreCase);
			if (!m.Success)
				throw new ManagementException(ManagementStatus.InvalidQuery);
			XmlElement cls = scope.Class(m.Groups[2].Value);
			ManagementObjectCollection result = new ManagementObjectCollection();
			foreach (XmlElement o in cls.SelectNodes("o"))
			{
				bool match = true;
				if (m.Groups[4].Success)
					foreach (string term in Regex.Split(m.Groups[4].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
					{
						Match t = Regex.Match(term, @"^\s*(\w+)\s*=\s*(?:'(.*)'|""(.*)""|(\S+))\s*$");
						if (!t.Success)
							throw new ManagementException(ManagementStatus.InvalidQuery);
						match &= String.Compare(o.GetAttribute(t.Groups[1].Value), t.Groups[2].Value + t.Groups[3].Value + t.Groups[4].Value, true) == 0;
					}
				if (match)
					result.list.Add(new ManagementObject(scope, o, m.Groups[1].Value));
			}
			return result;
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		internal ArrayList list = new ArrayList();
		public int Count { get { return list.Count; } }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class ManagementBaseObject
	{
		internal Hashtable props = new Hashtable(StringComparer.OrdinalIgnoreCase);

		public object this[string name]
		{
			get { return GetPropertyValue(name); }
			set { SetPropertyValue(name, value); }
		}

		public object GetPropertyValue(string name)
		{
			if (!props.ContainsKey(name))
				throw new ManagementException(ManagementStatus.NotFound);
			return props[name];
		}

		public void SetPropertyValue(string name, object value) { props[name] = value; }
	}

	public class ManagementObject : ManagementBaseObject
	{
		ManagementScope scope;
		XmlElement node;
		string className;

		// An instance (o element) with the selected properties, typed as its class lists them.
		internal ManagementObject(ManagementScope scope, XmlElement o, string select)
		{
			this.scope = scope;
			node = o;
			foreach (string p in ((XmlElement)o.ParentNode).GetAttribute("props").Split(' '))
			{
				string[] nt = p.Split(':');
				if (select.Trim() != "*" && !Regex.IsMatch(select, @"(^|,)\s*" + nt[0] + @"\s*(,|$)", RegexOptions.IgnoreCase))
					continue;
				string s = o.HasAttribute(nt[0]) ? o.GetAttribute(nt[0]) : null;
				if (s == null || nt.Length == 1)
					props[nt[0]] = s;
				else if (nt[1] == "bool")
					props[nt[0]] = XmlConvert.ToBoolean(s);
				else if (nt[1] == "uint32")
					props[nt[0]] = XmlConvert.ToUInt32(s);
				else
					props[nt[0]] = s.Split(',');
			}
		}

		internal ManagementObject(ManagementScope scope, string className)
		{
			this.scope = scope;
			this.className = className;
		}

		/// <summary>
		/// Gives an empty object for any method, where System.Management gives one that holds the
		/// method's declared in-parameters.
		/// </summary>
		public ManagementBaseObject GetMethodParameters(string methodName) { return new ManagementBaseObject(); }

		/// <summary>
		/// Only args[0] is used, and no out-parameter is written back into args as
		/// System.Management does.
		/// </summary>
		public object InvokeMethod(string methodName, object[] args)
		{
			return Run(methodName, args != null && args.Length > 0 ? args[0] : null, new ManagementBaseObject());
		}

		public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParams, InvokeMethodOptions options)
		{
			ManagementBaseObject outParams = new ManagementBaseObject();
			outParams["ReturnValue"] = Run(methodName, inParams == null ? null : inParams.props[methodName == "Create" ? "CommandLine" : "Flags"], outParams);
			return outParams;
		}

		// arg is the method's first parameter (Create: CommandLine, Win32Shutdown: Flags).
		uint Run(string name, object arg, ManagementBaseObject outParams)
		{
			// Create adds an o element to the class instead of starting a process. This change and
			// each one below stay in the shared in-memory documents and are never written back to
			// the files.
			if (className != null && name == "Create")
			{
				XmlElement cls = scope.Class(className);
				// A new ProcessId is 4 above the highest one listed, and at least 4: ids 4 and
				// 1200 give 1204.
				uint id = 4;
				foreach (XmlElement o in cls.SelectNodes("o"))
					id = Math.Max(id, XmlConvert.ToUInt32(o.GetAttribute("ProcessId")) + 4);
				string cmd = arg.ToString(), exe = System.IO.Path.GetFileName(cmd.Split(' ')[0]);
				XmlElement p = (XmlElement)cls.AppendChild(cls.OwnerDocument.CreateElement("o"));
				p.SetAttribute("Name", System.IO.Path.HasExtension(exe) ? exe : exe + ".exe");
				p.SetAttribute("ProcessId", id.ToString());
				p.SetAttribute("CreationDate", DateTime.Now.ToString("yyyyMMddHHmmss.ffffff") + "+000");
				p.SetAttribute("CommandLine", cmd);
				outParams["ProcessId"] = id;
				return 0;
			}
			if (node == null || node.ParentNode == null)
				throw new ManagementException(ManagementStatus.NotFound);
			bool on = name == "StartService" || name == "Pause";
			switch (name)
			{
				case "Terminate":
				case "Uninstall":
					node.ParentNode.RemoveChild(node);
					return 0;
				case "StartService":
				case "StopService":
					if ((node.GetAttribute("State") == "Running") == on)
						return on ? 10u : 5u;
					node.SetAttribute("State", on ? "Running" : "Stopped");
					node.SetAttribute("Started", on ? "true" : "false");
					return 0;
				case "Pause":
				case "Resume":
					node.SetAttribute("PrinterState", on ? "1" : "0");
					return 0;
				case "PrintTestPage":
					return 0;
				case "Win32Shutdown":
					// Every flag ends the logged-on user's session; shut down (1) and power off (8)
					// leave the computer unreachable for the rest of the run.
					foreach (XmlElement u in node.OwnerDocument.SelectNodes("//class[@name='Win32_ComputerSystem']/o"))
						u.RemoveAttribute("UserName");
					if ((Convert.ToInt32(arg) & 9) != 0)
						node.OwnerDocument.DocumentElement.SetAttribute("off", "true");
					return 0;
			}
			throw new ManagementException(ManagementStatus.InvalidMethod);
		}
	}

	public class ManagementClass : ManagementObject
	{
		public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options) : base(scope, path.Path) { }
	}
}

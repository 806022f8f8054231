// Stand-in for the ADSI LDAP provider: connections, the server's schema and value typing, over Novell.Directory.Ldap.
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
	/// <summary>
	/// One bound connection per server and account, and the schema's attribute syntaxes (read once per process).
	/// </summary>
	internal class Ldap
	{
		#region Fields
		private static Hashtable conns = new Hashtable();
		private static Hashtable roots = new Hashtable();
		private static Hashtable syntax;
		#endregion

		#region Connections
		public static LdapConnection Connect(string host, string user, string password)
		{
			if(host == null) host = Setting("ADSI_SERVER", "127.0.0.1");
			if(user == null)
			{
				user = Setting("ADSI_USER", "");
				password = Setting("ADSI_PASSWORD", "");
			}
			if(password == null) password = "";
			string key = host + "|" + user + "|" + password;
			lock(conns)
			{
				LdapConnection conn = (LdapConnection)conns[key];
				if(conn != null && conn.Connected) return conn;
				conn = new LdapConnection();
				int i = host.IndexOf(':');
				conn.Connect(i < 0 ? host : host.Substring(0, i), i < 0 ? 389 : int.Parse(host.Substring(i + 1)));
				conn.Bind(3, user, password);
				LdapEntry dse = conn.Read("", new string[] {"defaultNamingContext", "subschemaSubentry"});
				roots[conn] = dse.getAttribute("defaultNamingContext").StringValue;
				// The stub reads attribute syntaxes only from the first server it connects to, and
				// keeps them for the whole process. Later servers' schemas are not read, whereas
				// ADSI uses each server's own schema.
				if(syntax == null)
					LoadSchema(conn.Read(dse.getAttribute("subschemaSubentry").StringValue, new string[] {"attributeTypes"}));
				conns[key] = conn;
				return conn;
			}
		}

		public static string DefaultNamingContext(LdapConnection conn)
		{
			return (string)roots[conn];
		}

		private static string Setting(string name, string fallback)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return v == null || v == "" ? fallback : v;
		}
		#endregion

		#region Values
		private static void LoadSchema(LdapEntry schema)
		{
			Hashtable t = new Hashtable(CaseInsensitiveHashCodeProvider.DefaultInvariant, CaseInsensitiveComparer.DefaultInvariant);
			Regex re = new Regex("NAME '([^']+)'.* SYNTAX '?([0-9.]+)");
			foreach(string def in schema.getAttribute("attributeTypes").StringValueArray)
			{
				Match m = re.Match(def);
				if(m.Success) t[m.Groups[1].Value] = m.Groups[2].Value;
			}
			syntax = t;
		}

		/// <summary>
		/// The attribute's values typed by its syntax: Integer int, Boolean bool, times DateTime,
		/// Large Integer IADsLargeInteger, octet strings and security descriptors byte[], else string.
		/// </summary>
		public static ArrayList Values(LdapAttribute a)
		{
			ArrayList list = new ArrayList();
			string syn = (string)syntax[LdapAttribute.getBaseName(a.Name)];
			string[] s = a.StringValueArray;
			sbyte[][] b = a.ByteValueArray;
			for(int i = 0; i < s.Length; i++)
			{
				switch(syn)
				{
					case "1.3.6.1.4.1.1466.115.121.1.27":
						list.Add(unchecked((int)long.Parse(s[i], CultureInfo.InvariantCulture)));
						break;
					case "1.3.6.1.4.1.1466.115.121.1.7":
						list.Add(s[i] == "TRUE");
						break;
					case "1.3.6.1.4.1.1466.115.121.1.24":
						list.Add(DateTime.ParseExact(s[i].Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture));
						break;
					case "1.3.6.1.4.1.1466.115.121.1.53":
						list.Add(DateTime.ParseExact(s[i].Substring(0, 12), "yyMMddHHmmss", CultureInfo.InvariantCulture));
						break;
					case "1.2.840.113556.1.4.906":
						list.Add(new ActiveDs.LargeInteger(long.Parse(s[i], CultureInfo.InvariantCulture)));
						break;
					case "1.3.6.1.4.1.1466.115.121.1.40":
					case "1.2.840.113556.1.4.907":
						list.Add((byte[])(object)b[i]);
						break;
					default:
						list.Add(s[i]);
						break;
				}
			}
			return list;
		}

		/// <summary>
		/// An attribute to write, each value in the directory's string form.
		/// </summary>
		public static LdapAttribute Attribute(string name, ArrayList values)
		{
			LdapAttribute a = new LdapAttribute(name);
			foreach(object v in values)
			{
				if(v is byte[])
					a.addValue((sbyte[])(object)v);
				else if(v is bool)
					a.addValue((bool)v ? "TRUE" : "FALSE");
				else if(v is DateTime)
					a.addValue(((DateTime)v).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".0Z");
				else if(v is ActiveDs.IADsLargeInteger)
					a.addValue((((long)((ActiveDs.IADsLargeInteger)v).HighPart << 32) + (uint)((ActiveDs.IADsLargeInteger)v).LowPart).ToString(CultureInfo.InvariantCulture));
				else
					a.addValue(Convert.ToString(v, CultureInfo.InvariantCulture));
			}
			return a;
		}

		/// <summary>
		/// Where the first relative name of a distinguished name ends (its first unescaped comma), or -1.
		/// </summary>
		public static int RdnEnd(string dn)
		{
			for(int i = 0; i < dn.Length; i++)
			{
				if(dn[i] == '\\') i++;
				else if(dn[i] == ',') return i;
			}
			return -1;
		}
		#endregion
	}
}

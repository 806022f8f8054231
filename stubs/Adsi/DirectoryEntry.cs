// Stand-in for System.DirectoryServices (ADSI) DirectoryEntry and DirectoryEntries, over Novell.Directory.Ldap.
using System;
using System.Collections;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
	/// <summary>
	/// Only two values are defined in this stub; the real enum has further flags, such as those for
	/// SSL, signing and sealing.
	/// </summary>
	public enum AuthenticationTypes
	{
		None = 0,
		Secure = 1
	}

	/// <summary>
	/// A directory object named by "LDAP://dn", "LDAP://host[:port]/dn" or "" (the default naming context).
	/// </summary>
	public class DirectoryEntry
	{
		#region Fields
		private string path;
		private string host;
		private string dn;
		private string username;
		private string password;
		private string newClass;
		private PropertyCollection props;
		#endregion

		#region Constructors
		public DirectoryEntry() : this("", null, null)
		{
		}

		public DirectoryEntry(string path) : this(path, null, null)
		{
		}

		/// <summary>
		/// authenticationType is ignored in this stub, whereas the real DirectoryEntry uses it to
		/// choose how the bind is made.
		/// </summary>
		public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType) : this(path, username, password)
		{
		}

		public DirectoryEntry(string path, string username, string password)
		{
			this.path = path == null ? "" : path;
			this.username = username;
			this.password = password;
			string p = this.path;
			if(p.StartsWith("LDAP://")) p = p.Substring(7);
			int i = p.IndexOf('/');
			if(i >= 0 && p.Substring(0, i).IndexOf('=') < 0)
			{
				if(i > 0) host = p.Substring(0, i);
				p = p.Substring(i + 1);
			}
			dn = p;
		}

		internal DirectoryEntry(string host, string dn, string username, string password, LdapEntry entry)
		{
			this.host = host;
			this.dn = dn;
			this.username = username;
			this.password = password;
			this.path = MakePath();
			if(entry != null)
			{
				props = new PropertyCollection();
				props.Fill(entry);
			}
		}
		#endregion

		#region Properties
		public string Path
		{
			get { return path; }
		}

		public string Username
		{
			get { return username; }
			set { username = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		public string Name
		{
			get
			{
				int i = Ldap.RdnEnd(Dn);
				return i < 0 ? Dn : Dn.Substring(0, i);
			}
		}

		public string SchemaClassName
		{
			get
			{
				if(newClass != null) return newClass;
				PropertyValueCollection oc = Properties["objectClass"];
				return oc.Count == 0 ? null : (string)oc[oc.Count - 1];
			}
		}

		public DirectoryEntry Parent
		{
			get { return new DirectoryEntry(host, Dn.Substring(Ldap.RdnEnd(Dn) + 1), username, password, null); }
		}

		public DirectoryEntries Children
		{
			get { return new DirectoryEntries(this); }
		}

		public PropertyCollection Properties
		{
			get
			{
				if(props == null)
				{
					props = new PropertyCollection();
					if(newClass == null) Load(new string[] {"*"});
				}
				return props;
			}
		}

		internal string Host
		{
			get { return host; }
		}

		internal LdapConnection Conn
		{
			get { return Ldap.Connect(host, username, password); }
		}

		internal string Dn
		{
			get
			{
				if(dn == "") dn = Ldap.DefaultNamingContext(Conn);
				return dn;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Loads the named attributes (also those, like allowedChildClasses, sent only when asked for).
		/// </summary>
		public void RefreshCache(string[] propertyNames)
		{
			if(props == null) props = new PropertyCollection();
			string[] attrs = new string[propertyNames.Length + 1];
			attrs[0] = "*";
			propertyNames.CopyTo(attrs, 1);
			Load(attrs);
		}

		/// <summary>
		/// Writes the changed properties; a new entry from Children.Add is created.
		/// </summary>
		public void CommitChanges()
		{
			if(props == null) props = new PropertyCollection();
			ArrayList changed = props.Changed();
			if(newClass != null)
			{
				LdapAttributeSet set = new LdapAttributeSet();
				set.Add(new LdapAttribute("objectClass", newClass));
				foreach(PropertyValueCollection p in changed)
					if(p.Count > 0) set.Add(Ldap.Attribute(p.Name, p.List));
				Conn.Add(new LdapEntry(Dn, set));
				newClass = null;
			}
			else if(changed.Count > 0)
			{
				LdapModification[] mods = new LdapModification[changed.Count];
				for(int i = 0; i < mods.Length; i++)
					mods[i] = new LdapModification(LdapModification.REPLACE, Ldap.Attribute(((PropertyValueCollection)changed[i]).Name, ((PropertyValueCollection)changed[i]).List));
				Conn.Modify(Dn, mods);
			}
			props = null;
		}

		/// <summary>
		/// Deletes this object and everything below it (tree delete control).
		/// </summary>
		public void DeleteTree()
		{
			LdapConstraints cons = new LdapConstraints();
			cons.setControls(new LdapControl("1.2.840.113556.1.4.805", true, null));
			Conn.Delete(Dn, cons);
		}

		public void Rename(string newName)
		{
			string parent = Dn.Substring(Ldap.RdnEnd(Dn) + 1);
			Conn.Rename(Dn, newName, true);
			dn = newName + "," + parent;
			path = MakePath();
			props = null;
		}

		public void MoveTo(DirectoryEntry newParent)
		{
			string rdn = Name;
			Conn.Rename(Dn, rdn, newParent.Dn, true);
			dn = rdn + "," + newParent.Dn;
			path = MakePath();
			props = null;
		}

		/// <summary>
		/// Does nothing in this stub; the real DirectoryEntry releases its underlying ADSI object
		/// here.
		/// </summary>
		public void Dispose()
		{
		}

		internal DirectoryEntry NewChild(string rdn, string schemaClassName)
		{
			DirectoryEntry e = new DirectoryEntry(host, rdn + "," + Dn, username, password, null);
			e.newClass = schemaClassName;
			return e;
		}

		private void Load(string[] attrs)
		{
			props.Fill(Conn.Read(Dn, attrs));
		}

		private string MakePath()
		{
			return "LDAP://" + (host == null ? "" : host + "/") + dn;
		}
		#endregion
	}

	/// <summary>
	/// The one-level children of an entry.
	/// </summary>
	public class DirectoryEntries : IEnumerable
	{
		private DirectoryEntry parent;

		internal DirectoryEntries(DirectoryEntry parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// A new child, created in the directory by its CommitChanges.
		/// </summary>
		public DirectoryEntry Add(string name, string schemaClassName)
		{
			return parent.NewChild(name, schemaClassName);
		}

		public IEnumerator GetEnumerator()
		{
			DirectorySearcher ds = new DirectorySearcher(parent);
			ds.SearchScope = SearchScope.OneLevel;
			ArrayList list = new ArrayList();
			foreach(SearchResult r in ds.FindAll())
				list.Add(r.GetDirectoryEntry());
			return list.GetEnumerator();
		}
	}
}

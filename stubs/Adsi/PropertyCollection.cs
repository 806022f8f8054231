// Stand-in for System.DirectoryServices (ADSI) PropertyCollection and PropertyValueCollection.
using System;
using System.Collections;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
	/// <summary>
	/// An entry's attributes by name (case-insensitive); a name without values gives an empty collection.
	/// </summary>
	public class PropertyCollection
	{
		/// <summary>
		/// Keys are compared case-insensitively, so "CN" and "cn" name the same collection.
		/// </summary>
		private Hashtable table = new Hashtable(CaseInsensitiveHashCodeProvider.DefaultInvariant, CaseInsensitiveComparer.DefaultInvariant);

		internal PropertyCollection()
		{
		}

		public PropertyValueCollection this[string propertyName]
		{
			get
			{
				PropertyValueCollection p = (PropertyValueCollection)table[propertyName];
				if(p == null)
				{
					p = new PropertyValueCollection(propertyName, new ArrayList());
					table[propertyName] = p;
				}
				return p;
			}
		}

		internal void Fill(LdapEntry entry)
		{
			foreach(LdapAttribute a in entry.getAttributeSet())
				table[a.Name] = new PropertyValueCollection(a.Name, Ldap.Values(a));
		}

		internal ArrayList Changed()
		{
			ArrayList list = new ArrayList();
			foreach(PropertyValueCollection p in table.Values)
				if(p.IsChanged) list.Add(p);
			return list;
		}
	}

	/// <summary>
	/// The typed values of one attribute. Value is null, the one value, or object[].
	/// </summary>
	public class PropertyValueCollection : IEnumerable
	{
		#region Fields
		private string name;
		private ArrayList list;
		private bool changed;
		#endregion

		internal PropertyValueCollection(string name, ArrayList values)
		{
			this.name = name;
			this.list = values;
		}

		#region Properties
		public object Value
		{
			get
			{
				if(list.Count == 0) return null;
				if(list.Count == 1) return list[0];
				return list.ToArray();
			}
			set
			{
				list.Clear();
				if(value is object[]) list.AddRange((object[])value);
				else if(value != null) list.Add(value);
				changed = true;
			}
		}

		/// <summary>
		/// This indexer is read-only in this stub, unlike System.DirectoryServices, where a value
		/// can also be set by index.
		/// </summary>
		public object this[int index]
		{
			get { return list[index]; }
		}

		public int Count
		{
			get { return list.Count; }
		}

		internal string Name
		{
			get { return name; }
		}

		internal ArrayList List
		{
			get { return list; }
		}

		internal bool IsChanged
		{
			get { return changed; }
		}
		#endregion

		#region Methods
		public int Add(object value)
		{
			changed = true;
			return list.Add(value);
		}

		public bool Contains(object value)
		{
			return list.Contains(value);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
		#endregion
	}
}

// Stand-in for System.DirectoryServices (ADSI) DirectorySearcher, SearchResult and SearchResultCollection.
using System;
using System.Collections;
using System.Collections.Specialized;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
	public enum SearchScope
	{
		Base = 0,
		OneLevel = 1,
		Subtree = 2
	}

	/// <summary>
	/// An LDAP search below SearchRoot (default: the default naming context).
	/// </summary>
	public class DirectorySearcher
	{
		#region Fields
		private DirectoryEntry root;
		private string filter = "(objectClass=*)";
		private SearchScope scope = SearchScope.Subtree;
		private int sizeLimit;
		private StringCollection propertiesToLoad = new StringCollection();
		#endregion

		public DirectorySearcher()
		{
		}

		public DirectorySearcher(DirectoryEntry searchRoot)
		{
			root = searchRoot;
		}

		#region Properties
		public DirectoryEntry SearchRoot
		{
			get
			{
				if(root == null) root = new DirectoryEntry("");
				return root;
			}
			set { root = value; }
		}

		public string Filter
		{
			get { return filter; }
			set { filter = value == null || value == "" ? "(objectClass=*)" : value.StartsWith("(") ? value : "(" + value + ")"; }
		}

		public SearchScope SearchScope
		{
			get { return scope; }
			set { scope = value; }
		}

		public int SizeLimit
		{
			get { return sizeLimit; }
			set { sizeLimit = value; }
		}

		public StringCollection PropertiesToLoad
		{
			get { return propertiesToLoad; }
		}
		#endregion

		#region Methods
		public SearchResultCollection FindAll()
		{
			DirectoryEntry r = SearchRoot;
			string[] attrs = null;
			if(propertiesToLoad.Count > 0)
			{
				attrs = new string[propertiesToLoad.Count];
				propertiesToLoad.CopyTo(attrs, 0);
			}
			LdapSearchConstraints cons = new LdapSearchConstraints();
			cons.MaxResults = sizeLimit;
			LdapSearchResults res = r.Conn.Search(r.Dn, (int)scope, filter, attrs, false, cons);
			ArrayList list = new ArrayList();
			while(res.hasMore())
			{
				try
				{
					list.Add(new SearchResult(r, res.next(), attrs == null));
				}
				catch(LdapReferralException)
				{
					// Continuation references to other partitions are skipped.
				}
			}
			return new SearchResultCollection(list);
		}

		public SearchResult FindOne()
		{
			SearchResultCollection all = FindAll();
			return all.Count == 0 ? null : all[0];
		}

		/// <summary>
		/// Empty in this stub; the real DirectorySearcher releases the resources it holds here.
		/// </summary>
		public void Dispose()
		{
		}
		#endregion
	}

	public class SearchResult
	{
		private DirectoryEntry root;
		private LdapEntry entry;
		private bool full;

		internal SearchResult(DirectoryEntry root, LdapEntry entry, bool full)
		{
			this.root = root;
			this.entry = entry;
			this.full = full;
		}

		/// <summary>
		/// The found object, its properties already filled when the search loaded all of them.
		/// </summary>
		public DirectoryEntry GetDirectoryEntry()
		{
			return new DirectoryEntry(root.Host, entry.DN, root.Username, root.Password, full ? entry : null);
		}
	}

	public class SearchResultCollection : IEnumerable
	{
		private ArrayList list;

		internal SearchResultCollection(ArrayList list)
		{
			this.list = list;
		}

		public int Count
		{
			get { return list.Count; }
		}

		public SearchResult this[int index]
		{
			get { return (SearchResult)list[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		/// <summary>
		/// The results hold no connection of their own, so there is nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
	}
}

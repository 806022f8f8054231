using System;
using System.Management;
using System.DirectoryServices;
using System.Text;
using System.Windows.Forms;

namespace WinRadar
{
	
	
	public class UAuth
	{
		public UAuth()
		{
		}

		public bool IsUserAuthenticated(string strAdPath, string strDomain, 
			string strUserName, string strPassword)
		{
			try
			{
				DirectoryEntry adsObj = new DirectoryEntry(strAdPath, 
					strDomain + "\\" + strUserName, strPassword);
				DirectorySearcher adSearcher = new DirectorySearcher(adsObj);
				// The name is escaped so that characters such as * or ( match literally instead of
				// changing the filter; e.g. "a*b" becomes "a\2ab".
				adSearcher.Filter = "(SAMAccountName=" + EscapeFilterValue(strUserName) + ")";
				adSearcher.SizeLimit = 99999;
				adSearcher.PropertiesToLoad.Add("cn");
				adSearcher.SearchScope = SearchScope.Subtree;
				SearchResult getResults = adSearcher.FindOne();
				if(getResults == null)
				{
					return false;
				}
				else
				{			
					return true;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "WinRadar WOL Error");
				return false;
			}
		}

		/// <summary>
		/// Replaces each LDAP filter special character with a backslash and its two hex digits;
		/// null comes back as null.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			if(value == null)
				return null;

			StringBuilder escaped = new StringBuilder();
			foreach(char c in value)
			{
				switch(c)
				{
					case '\\': escaped.Append("\\5c"); break;
					case '*': escaped.Append("\\2a"); break;
					case '(': escaped.Append("\\28"); break;
					case ')': escaped.Append("\\29"); break;
					case '\0': escaped.Append("\\00"); break;
					default: escaped.Append(c); break;
				}
			}
			return escaped.ToString();
		}


	}
}

// Stands in for the Jet OLE DB provider behind System.Data.OleDb (Mono's needs libgda), with only
// what userlib calls; compiled into userlib, where these types take the place of System.Data's.
// Text driver: Data Source = folder, table = file name, first line = column names, CSV unless
// FMT=TabDelimited. An .mdb Data Source is read through mdbtools (mdb-tables, mdb-export).
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	public sealed class OleDbSchemaGuid
	{
		public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
		public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
	}

	public class OleDbConnection
	{
		#region Connection
		private string source;
		private char separator = ',';

		public OleDbConnection(string connectionString)
		{
			source = Regex.Match(connectionString, "Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
			if (connectionString.ToUpper().IndexOf("FMT=TABDELIMITED") > -1)
				separator = '\t';
		}

		public void Open()
		{
			if (!File.Exists(source) && !Directory.Exists(source))
				throw new FileNotFoundException("Could not find file '" + source + "'.");
		}

		public void Close()
		{
		}

		/// <summary>
		/// Tables lists the tables of an .mdb; Columns the columns of the table named by the third
		/// restriction. Other restrictions are not applied.
		/// </summary>
		public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
		{
			DataTable t = new DataTable();
			if (schema == OleDbSchemaGuid.Tables)
			{
				t.Columns.Add("TABLE_NAME");
				foreach (string name in Run("mdb-tables", "-1", source).Split('\n'))
					if (name.Length > 0)
						t.Rows.Add(new object[] { name });
				return t;
			}
			t.Columns.Add("COLUMN_NAME");
			foreach (DataColumn c in Read((string)restrictions[2]).Columns)
				t.Rows.Add(new object[] { c.ColumnName });
			return t;
		}
		#endregion

		#region Reading
		/// <summary>
		/// The whole table as strings, named by its first line.
		/// </summary>
		internal DataTable Read(string table)
		{
			string text;
			if (File.Exists(source))
				text = Run("mdb-export", "-b strip", source, table);
			else
				text = File.ReadAllText(Path.Combine(source, table));
			ArrayList rows = Parse(text, File.Exists(source) ? ',' : separator);
			DataTable t = new DataTable();
			if (rows.Count == 0)
				throw new InvalidOperationException("Table '" + table + "' has no column names.");
			foreach (string name in (string[])rows[0])
				t.Columns.Add(name.Trim());
			for (int i = 1; i < rows.Count; i++)
			{
				string[] cells = (string[])rows[i];
				DataRow r = t.NewRow();
				for (int j = 0; j < cells.Length && j < t.Columns.Count; j++)
					r[j] = cells[j];
				t.Rows.Add(r);
			}
			return t;
		}

		/// <summary>
		/// Rows of cells; a cell in double quotes may hold the separator, line breaks and "".
		/// Empty lines are skipped.
		/// </summary>
		private static ArrayList Parse(string text, char sep)
		{
			ArrayList rows = new ArrayList();
			ArrayList row = new ArrayList();
			StringBuilder cell = new StringBuilder();
			bool quoted = false;
			text += "\n";
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted && c == '"' && i + 1 < text.Length && text[i + 1] == '"')
					cell.Append(text[++i]);
				else if (c == '"')
					quoted = !quoted;
				else if (quoted || (c != sep && c != '\n' && c != '\r'))
					cell.Append(c);
				else if (c != '\r')
				{
					row.Add(cell.ToString());
					cell.Length = 0;
					if (c == '\n' && (row.Count > 1 || ((string)row[0]).Length > 0))
						rows.Add(row.ToArray(typeof(string)));
					if (c == '\n')
						row = new ArrayList();
				}
			}
			return rows;
		}

		private static string Run(string program, params string[] args)
		{
			ProcessStartInfo psi = new ProcessStartInfo(program, args[0]);
			for (int i = 1; i < args.Length; i++)
				psi.Arguments += " \"" + args[i] + "\"";
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.StandardOutputEncoding = Encoding.UTF8;
			Process p = Process.Start(psi);
			string output = p.StandardOutput.ReadToEnd();
			string error = p.StandardError.ReadToEnd();
			p.WaitForExit();
			if (p.ExitCode != 0)
				throw new InvalidOperationException(program + ": " + error);
			return output;
		}
		#endregion
	}

	public class OleDbCommand
	{
		internal string CommandText;
		internal OleDbConnection Connection;

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			CommandText = cmdText;
			Connection = connection;
		}
	}

	public class OleDbDataAdapter
	{
		private OleDbCommand command;

		public OleDbDataAdapter(OleDbCommand selectCommand)
		{
			command = selectCommand;
		}

		/// <summary>
		/// SELECT col, [col], ... FROM table | [table], into a table named "Table".
		/// </summary>
		public int Fill(DataSet dataSet)
		{
			Match m = Regex.Match(command.CommandText, @"^\s*select\s+(.+?)\s+from\s+(.+?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!m.Success)
				throw new InvalidOperationException("Syntax error in query: " + command.CommandText);
			ArrayList names = Names(m.Groups[1].Value);
			DataTable all = command.Connection.Read((string)Names(m.Groups[2].Value)[0]);
			DataTable t = all.DefaultView.ToTable("Table", false, (string[])names.ToArray(typeof(string)));
			dataSet.Tables.Add(t);
			return t.Rows.Count;
		}

		private static ArrayList Names(string list)
		{
			ArrayList names = new ArrayList();
			foreach (Match m in Regex.Matches(list, @"\[((?:[^\]]|\]\])*)\]|[^,\s\[]+"))
				names.Add(m.Groups[1].Success ? m.Groups[1].Value.Replace("]]", "]") : m.Value);
			return names;
		}
	}
}

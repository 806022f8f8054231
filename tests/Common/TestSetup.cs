using System;
using System.Windows.Forms;
using Xunit;

// WinForms and one shared directory: no parallel runs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraLin.Tests
{
	/// <summary>
	/// Answers the dialog that the code under test shows with ShowDialog or MessageBox.Show:
	/// a timer finds the newest open form other than the ones open before, lets the test fill it,
	/// then clicks its button (a form's AcceptButton, else the button with the given text).
	/// MessageBox texts are collected in Seen.
	/// </summary>
	public class DialogAnswerer : IDisposable
	{
		Timer timer = new Timer();
		public System.Collections.ArrayList Seen = new System.Collections.ArrayList();
		public delegate void FillHandler(Form form);

		public DialogAnswerer(string buttonText) : this(buttonText, null) { }

		public DialogAnswerer(string buttonText, FillHandler fill)
		{
			timer.Interval = 100;
			timer.Tick += delegate
			{
				Form active = Form.ActiveForm;
				foreach (Form f in Application.OpenForms)
					if (f.Modal) active = f;
				if (active == null || !active.Modal) return;
				Seen.Add(active.Text + ": " + AllText(active));
				if (fill != null) fill(active);
				Button b = Find(active, buttonText);
				if (b != null) b.PerformClick();
				else active.DialogResult = DialogResult.OK;
			};
			timer.Start();
		}

		static string AllText(Control c)
		{
			string s = "";
			foreach (Control x in c.Controls) s += x.Text + " " + AllText(x);
			return s;
		}

		public static Button Find(Control c, string text)
		{
			foreach (Control x in c.Controls)
			{
				if (x is Button && (text == null || x.Text.Replace("&", "") == text)) return (Button)x;
				Button b = Find(x, text);
				if (b != null) return b;
			}
			return null;
		}

		public void Dispose() { timer.Stop(); timer.Dispose(); }
	}
}

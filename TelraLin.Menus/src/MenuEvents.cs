using System;
using System.Windows.Forms;

namespace TelraLin.Menus
{
	#region Delegates
	public delegate void ViewChangedHandler(object sender, ViewChangeEventArgs e);
	public delegate void ObjectAlteredHandler(object sender, ObjectAlteredEventArgs e);
	public delegate void ServicesClickedHandler(object sender, ServicesClickEventArgs e);
	public delegate void HistoryClickedHandler(object sender, HistoryClickEventArgs e);
	public delegate void RefreshClickedHandler(object sender, EventArgs e);
	#endregion

	#region Event Arguments
	/// <summary>
	/// WhichView is 0 for a change of list style and 1 for a change of Advanced Features.
	/// </summary>
	public class ViewChangeEventArgs : EventArgs
	{
		private View ViewType_;
		private bool AdvancedView_;
		private int WhichView_;

		public ViewChangeEventArgs(View ViewType, bool AdvancedView, int WhichView)
		{
			ViewType_ = ViewType;
			AdvancedView_ = AdvancedView;
			WhichView_ = WhichView;
		}

		public View ViewType
		{
			get{ return ViewType_; }
		}
		public bool AdvancedView
		{
			get{ return AdvancedView_; }
		}
		public int WhichView
		{
			get{ return WhichView_; }
		}
	}

	/// <summary>
	/// The control the change was made from and the path of the object to reload.
	/// </summary>
	public class ObjectAlteredEventArgs : EventArgs
	{
		private Control SourceControl_;
		private string Path_;

		public ObjectAlteredEventArgs(Control SourceControl, string Path)
		{
			SourceControl_ = SourceControl;
			Path_ = Path;
		}

		public Control SourceControl
		{
			get{ return SourceControl_; }
		}
		public string Path
		{
			get{ return Path_; }
		}
	}

	/// <summary>
	/// The cn of the computer whose services are to be shown.
	/// </summary>
	public class ServicesClickEventArgs : EventArgs
	{
		private string Computer_;

		public ServicesClickEventArgs(string Computer)
		{
			Computer_ = Computer;
		}

		public string Computer
		{
			get{ return Computer_; }
		}
	}
	#endregion
}

namespace TELRALIN.SupTools
{
	public delegate void LicenseClickedHandler(object sender, EventArgs e);
	public delegate void ActivateClickedHander(object sender, EventArgs e);
}

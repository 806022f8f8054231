/*
 * Lets the user pick a target container from a tree and moves the entries passed to the
 * constructor into it. RootEntry must be set before the form loads, since the Load handler builds
 * the root node from it. AdvView should be set by then too, since FillNode reads it for every
 * level. Each node's Tag holds an LDAP path. Children are fetched one level at a time, with a
 * blank placeholder child standing in until a node is first expanded.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.DirectoryServices;

namespace TelraLin.Menus
{
	/// <summary>
	/// Shows the containers under RootEntry (advanced-only ones only with AdvView); OK moves every
	/// entry it was given into the chosen one.
	/// </summary>
	public class MoveDialog : System.Windows.Forms.Form
	{
		#region Member Variables
		private ArrayList Entries_;
		private DirectoryEntry RootEntry_;
		private bool AdvView_ = false;
		private System.Windows.Forms.Label lblMove;
		private System.Windows.Forms.TreeView treeContainers;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Constructors/Destructors
		public MoveDialog(ArrayList entries)
		{
			InitializeComponent();
			Entries_ = entries;
		}
		#endregion

		#region Properties
		public DirectoryEntry RootEntry
		{
			get{ return RootEntry_; }
			set{ RootEntry_ = value; }
		}
		public bool AdvView
		{
			get{ return AdvView_; }
			set{ AdvView_ = value; }
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblMove = new System.Windows.Forms.Label();
			this.treeContainers = new System.Windows.Forms.TreeView();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMove
			// 
			this.lblMove.Location = new System.Drawing.Point(8, 8);
			this.lblMove.Name = "lblMove";
			this.lblMove.Size = new System.Drawing.Size(304, 16);
			this.lblMove.Text = "Move object into container:";
			// 
			// treeContainers
			// 
			this.treeContainers.HideSelection = false;
			this.treeContainers.Location = new System.Drawing.Point(8, 28);
			this.treeContainers.Name = "treeContainers";
			this.treeContainers.Size = new System.Drawing.Size(304, 240);
			this.treeContainers.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeContainers_BeforeExpand);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(156, 280);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(237, 280);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// MoveDialog
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 312);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lblMove, this.treeContainers, this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MoveDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Move";
			this.Load += new System.EventHandler(this.MoveDialog_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Services
		private void MoveDialog_Load(object sender, System.EventArgs e)
		{
			TreeNode root = new TreeNode(RootEntry_.Properties["name"].Value.ToString());
			root.Tag = RootEntry_.Path;
			treeContainers.Nodes.Add(root);
			FillNode(root);
			root.Expand();
		}

		//  Children are read when a node is first expanded; until then it holds one empty node.
		private void treeContainers_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// The placeholder is the only child with a null Tag, so this test is true only before
			// a node's first expand. Later expands keep the children already loaded.
			if ( e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null )
			{
				e.Node.Nodes.Clear();
				FillNode(e.Node);
			}
		}

		private void FillNode(TreeNode node)
		{
			DirectorySearcher ds = new DirectorySearcher();
			ds.SearchRoot = new DirectoryEntry(node.Tag.ToString(), null, null, AuthenticationTypes.Secure);
			ds.SearchScope = System.DirectoryServices.SearchScope.OneLevel;
			string filter = "(|(objectClass=container)(objectClass=organizationalUnit)(objectClass=builtinDomain)(objectClass=lostAndFound))";
			if ( AdvView_ == false )
			{
				// Without advanced view, containers marked showInAdvancedViewOnly are left out by
				// ANDing a NOT term onto the class filter.
				filter = "(&" + filter + "(!(showInAdvancedViewOnly=TRUE)))";
			}
			ds.Filter = filter;
			foreach ( SearchResult sr in ds.FindAll() )
			{
				DirectoryEntry child = sr.GetDirectoryEntry();
				TreeNode childNode = new TreeNode(child.Properties["name"].Value.ToString());
				childNode.Tag = child.Path;
				// Every child gets a placeholder, so it shows an expand sign even if it turns out
				// to hold no containers.
				childNode.Nodes.Add("");
				node.Nodes.Add(childNode);
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if ( treeContainers.SelectedNode == null )
			{
				return;
			}
			try
			{
				DirectoryEntry target = new DirectoryEntry(treeContainers.SelectedNode.Tag.ToString(), null, null, AuthenticationTypes.Secure);
				foreach ( DirectoryEntry entry in Entries_ )
				{
					// Entries are moved one at a time. If one fails, those before it stay moved
					// and the error is shown without setting OK.
					entry.MoveTo(target);
				}
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "Could not move the object(s) for the following reason:\n" + ex.Message, "Move Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
	}
}

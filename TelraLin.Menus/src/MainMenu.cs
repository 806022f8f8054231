/*
 * Builds the main menu bar with File, Tools, View and Help menus and turns their clicks into
 * events or opened tool windows. The View menu comes from a TreeContextMenu, and its ViewChanged
 * event is raised again from this menu. The Tools menu has no items until toolsMenu_Popup runs.
 * That call stores the selected directory object in mainEntry, and each computer action reads that
 * object's cn and the domain derived from its distinguished name. The activation and registration
 * checks read values through the Kernel32 environment-variable binding and the registry.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;
using TELRALIN.SupTools;
using WinRadar;

namespace TelraLin.Menus
{
	public class MainMenu : System.Windows.Forms.MainMenu
	{
		#region Delegates/Events
			public event LicenseClickedHandler LicenseClicked;
			/// <summary>
			/// Raises LicenseClicked with this menu as sender, and does nothing when there are no
			/// subscribers; LicKey_Click calls it.
			/// </summary>
			protected virtual void OnLicenseClicked(EventArgs e) 
			{
				if (LicenseClicked != null) 
				{
					LicenseClicked(this, e);
				}
			}

			public event ActivateClickedHander ActivateClicked;
			protected virtual void OnActivateClicked(EventArgs e) 
			{
				if (ActivateClicked != null) 
				{
					ActivateClicked(this, e);
				}
			}

			/// <summary>
			/// Write-only. Exit_Click casts the stored control to Form, so it must be set to the
			/// hosting form before File &gt; Exit is used, or the cast fails.
			/// </summary>
			public System.Windows.Forms.Control SourceControl
			{
				set{ SourceControl_ = value; }
			}
			private System.Windows.Forms.Control SourceControl_;

			public event ViewChangedHandler ViewChanged;
			protected virtual void OnViewChanged(ViewChangeEventArgs e) 
			{
				if (ViewChanged != null) 
				{
					ViewChanged(this, e);
				}
			}
		#endregion

		#region Member Variables
			private System.Windows.Forms.MenuItem toolsMenu = new System.Windows.Forms.MenuItem();
			private System.Windows.Forms.MenuItem helpMenu = new System.Windows.Forms.MenuItem();
			private TreeContextMenu contextMenu = null;
			/// <summary>
			/// Holds the directory object chosen at the last toolsMenu_Popup; every computer action
			/// reads its cn, and GetDomain reads its distinguishedName. It is replaced only when
			/// the focused list or tree has a usable selection, so otherwise it keeps its earlier
			/// value.
			/// </summary>
			private DirectoryEntry mainEntry;
		#endregion

		#region Constructors/Destructors
			/// <summary>
			/// Inserts the four top-level menus at fixed positions 0 to 3, as File, Tools, View and
			/// Help; Tools starts empty and is filled by toolsMenu_Popup.
			/// </summary>
			public MainMenu()
			{
				contextMenu = new TreeContextMenu();
				contextMenu.ViewChanged += new ViewChangedHandler(contextMenu_ViewChanged);

				//  Add File menu
				System.Windows.Forms.MenuItem fileMenu;
				fileMenu = new System.Windows.Forms.MenuItem("File");
				fileMenu.MenuItems.Add("Exit", new System.EventHandler(this.Exit_Click));
				MenuItems.Add(0,fileMenu);
				
				//  Add Tools menu
				toolsMenu = new System.Windows.Forms.MenuItem("Tools");
				MenuItems.Add(1,toolsMenu);

				//  Add (mostly view) context menu
				System.Windows.Forms.MenuItem viewMenu = contextMenu.ReturnViewMenu();
				MenuItems.Add(2,viewMenu);
				
				//  Add Help menu
				helpMenu.Text = "Help";
				helpMenu.MenuItems.Add("About", new System.EventHandler(this.About_Click));
				helpMenu.MenuItems.Add("-");
				helpMenu.MenuItems.Add("Help", new System.EventHandler(this.Help_Click));
				MenuItems.Add(3,helpMenu);
			}
		#endregion

		#region Properties
			/// <summary>
			/// Write-only. toolsMenu_Popup dereferences both adView_ and adTree_, so both must be
			/// assigned before it runs.
			/// </summary>
			public ListView adView
			{
				set{ adView_ = value; }
			}
			private ListView adView_ = null;
			public TreeView adTree
			{
				set{ adTree_ = value; }
			}
			private TreeView adTree_ = null;
		#endregion

		#region Services
		
			//  If one of the view menus is chosen, fire off the viewChanged event.
			private void contextMenu_ViewChanged(object sender, ViewChangeEventArgs e)
			{
				// Builds new arguments from the three values, so listeners see this menu rather
				// than the context menu as sender.
				OnViewChanged(new ViewChangeEventArgs(e.ViewType,e.AdvancedView,e.WhichView));
			}

			//  Basically closes the parent form, which also has its closed event
			//  fired off.
			private void Exit_Click(object sender, System.EventArgs e)
			{
				Form parentForm = (Form)SourceControl_;
				parentForm.Close();
			}

			private void ChangeDom_Click(object sender, System.EventArgs e)
			{
			}

			private void About_Click(object sender, System.EventArgs e)
			{
				WinRadar.HelpAboutForm helpAbout = new WinRadar.HelpAboutForm();
				helpAbout.Show();
			}

			/// <summary>
			/// Rebuilds the Tools menu from scratch each time, so items never pile up. The two bulk
			/// tools are always enabled. The nine per-computer actions are enabled only when the
			/// focused view's selection resolves to an object whose schema class is computer, and
			/// the list view counts only with exactly one selected item. Tag values are used as
			/// directory paths and bound with the current user's credentials.
			/// </summary>
			public void toolsMenu_Popup()
			{
				//  Clears the menu items before refreshing them
				toolsMenu.MenuItems.Clear();

				bool IsAComp = false;
				if ( adView_.Focused )
				{
					if(adView_.SelectedItems.Count == 1)
					{
					        mainEntry = new DirectoryEntry(adView_.SelectedItems[0].Tag.ToString(), null, null, AuthenticationTypes.Secure );
						if ( mainEntry.SchemaClassName == "computer" )
						{
							IsAComp = true;
						}
					}
				}
				// Checked after the list view, so if both report focus the tree's node wins for
				// mainEntry. A tree with no selected node leaves the computer actions disabled.
				if ( adTree_.Focused && adTree_.SelectedNode != null )
				{
					mainEntry = new DirectoryEntry(adTree_.SelectedNode.Tag.ToString(), null, null, AuthenticationTypes.Secure );
					if ( mainEntry.SchemaClassName == "computer" )
					{
						IsAComp = true;
					}
				}
				System.Windows.Forms.MenuItem Exp = new System.Windows.Forms.MenuItem("Advanced Export",new System.EventHandler(this.AdvExport_Click));
				toolsMenu.MenuItems.Add(Exp);
				System.Windows.Forms.MenuItem BUU = new System.Windows.Forms.MenuItem("Bulk User Update",new System.EventHandler(this.BulkUser_Click));
				toolsMenu.MenuItems.Add(BUU);
				toolsMenu.MenuItems.Add("-");
				System.Windows.Forms.MenuItem ShutDown = new System.Windows.Forms.MenuItem("Shutdown",new System.EventHandler(this.ShutDown_Click));
				ShutDown.Enabled = IsAComp;
				toolsMenu.MenuItems.Add(ShutDown);
				System.Windows.Forms.MenuItem WOL = new System.Windows.Forms.MenuItem("Wake On Lan",new System.EventHandler(this.WOL_Click));
				WOL.Enabled = IsAComp;
				toolsMenu.MenuItems.Add(WOL);
				System.Windows.Forms.MenuItem LOU = new System.Windows.Forms.MenuItem("Show Logged On User",new System.EventHandler(this.LoggedOnUser_Click));
				LOU.Enabled = IsAComp;
				toolsMenu.MenuItems.Add(LOU);
				System.Windows.Forms.MenuItem LU = new System.Windows.Forms.MenuItem("Log Off User",new System.EventHandler(this.LogOffUser_Click));
				LU.Enabled = IsAComp;
				toolsMenu.MenuItems.Add(LU);
				System.Windows.Forms.MenuItem Lock = new System.Windows.Forms.MenuItem("Lock",new System.EventHandler(this.Lock_Click));
				Lock.Enabled = IsAComp;
				toolsMenu.MenuItems.Add(Lock);
				System.Windows.Forms.MenuItem HF = new System.Windows.Forms.MenuItem("Show SP/Hotfixes",new System.EventHandler(this.Hotfixes_Click));
				HF.Enabled = IsAComp;
				toolsMenu.MenuItems.Add(HF);
				System.Windows.Forms.MenuItem MP = new System.Windows.Forms.MenuItem("Manage Printers",new System.EventHandler(this.Printer_Click));
				MP.Enabled = IsAComp;
				toolsMenu.MenuItems.Add(MP);
				System.Windows.Forms.MenuItem MPr = new System.Windows.Forms.MenuItem("Manage Processes",new System.EventHandler(this.Process_Click));
				MPr.Enabled = IsAComp;
				toolsMenu.MenuItems.Add(MPr);
				System.Windows.Forms.MenuItem IP = new System.Windows.Forms.MenuItem("Network Card Info",new System.EventHandler(this.IPInfo_Click));
				IP.Enabled = IsAComp;
				toolsMenu.MenuItems.Add(IP);
			}

			private void Help_Click(object sender, System.EventArgs e)
			{
				// Starts Internet Explorer through its COM automation interface, shows it and
				// navigates to a fixed address; the same empty-string object is passed by
				// reference for all four optional Navigate arguments.
				SHDocVw.InternetExplorer IE = new SHDocVw.InternetExplorerClass();
				SHDocVw.IWebBrowserApp WBApp;
                        	WBApp = IE;
                        	WBApp.Visible = true;
                        	if (!(WBApp == null))
                	        {
                                	object o = "";
                                	String TargetURL = "http://www.vendor.example/";
                                	WBApp.Navigate(TargetURL, ref o, ref o, ref o, ref o);
                        	}
			}

			private void ActKey_Click(object sender, System.EventArgs e)
			{
				OnActivateClicked(new EventArgs());
			}

			private void LicKey_Click(object sender, System.EventArgs e)
			{
				OnLicenseClicked(new EventArgs());
			}

			private void AdvExport_Click(object sender, System.EventArgs e)
			{
				explib.Export AdvExport = new explib.Export();
				AdvExport.Show();
			}

			private void BulkUser_Click(object sender, System.EventArgs e)
			{
				// Passes null to StartUserUpdate, so no directory selection is handed to the bulk
				// update.
				userlib.UpdateUsersForm BulkUsUp = new userlib.UpdateUsersForm();
				BulkUsUp.StartUserUpdate(null);
			}

			private void Hotfixes_Click(object sender, System.EventArgs e)
			{
				// Each computer action passes the selected object's cn as the machine name, the
				// WMI namespace root\cimv2, and the domain from GetDomain. These items are enabled
				// only when the popup found a computer selection.
				HotFixForm HotFix = new HotFixForm(mainEntry.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
				HotFix.Show();
			}

			private void IPInfo_Click(object sender, System.EventArgs e)
			{
				IPInfoForm IPStuff = new IPInfoForm(mainEntry.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
				IPStuff.Show();
			}

			private void Process_Click(object sender, System.EventArgs e)
			{
				ProcTermForm PList = new ProcTermForm(mainEntry.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
				PList.Show();
			}

			private void Printer_Click(object sender, System.EventArgs e)
			{
				RemotePrintForm RPrint = new RemotePrintForm (mainEntry.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
				RPrint.Show();
			}

			private void Lock_Click(object sender, System.EventArgs e)
			{
				LockWSClass LockWS = new LockWSClass(mainEntry.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain());
				LockWS.LockDesktop();
			}

			private void LoggedOnUser_Click(object sender, System.EventArgs e)
			{
				CurrentUserForm CurUser = new CurrentUserForm(mainEntry.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain()); 
				CurUser.Show();
			}

			private void WOL_Click(object sender, System.EventArgs e)
			{
				// Passes only the cn, with an empty string and three nulls for the other
				// arguments; no domain is used here.
				WOL MagicPackage = new WOL(mainEntry.Properties["cn"].Value.ToString(), "", null, null, null);
				MagicPackage.execute();
			}

			private void ShutDown_Click(object sender, System.EventArgs e)
			{
				// Takes the cn and domain but no WMI namespace.
				ShutdownForm ShutDownComp = new ShutdownForm(mainEntry.Properties["cn"].Value.ToString(), GetDomain());
				ShutDownComp.Show();
			}

			private void LogOffUser_Click(object sender, System.EventArgs e)
			{
				LogoffUser LogOff = new LogoffUser();
				// Also passes the form that contains this menu, from GetForm.
				LogOff.LogOffNow(mainEntry.Properties["cn"].Value.ToString(), "\\root\\cimv2", GetDomain(), this.GetForm());
			}

			private string GetDomain()
			{
				// Joins the DC components of the distinguished name with dots, e.g.
				// "CN=PC1,OU=Lab,DC=corp,DC=local" gives "corp.local".
				string dn = mainEntry.Properties["distinguishedName"].Value.ToString();
				// Cutting from the first DC= drops the CN and OU parts before the Replace calls.
				// IndexOf returns -1 when there is no DC= component, and Substring then throws, so
				// the name must contain one.
				return dn.Substring(dn.IndexOf("DC=")).Replace(",DC=",".").Replace("DC=","");
			}

			/// <summary>
			/// A days-left value of -1 leads on to the registry check, and any other number returns
			/// false; Int32.Parse throws if the variable's text is not an integer. The registry
			/// value is ASCII text split on semicolons, and fields 2 and 3 decide the result. With
			/// both filled, a second variable check must return 1. With field 2 only, it returns
			/// false. With both empty, it returns true. With field 3 only, it falls through to the
			/// final return, which is true there.
			/// </summary>
			private bool IsActivated()
			{
				bool ActivationStatus = false;
				System.Text.StringBuilder buf1 = new System.Text.StringBuilder(500);

				Kernel32.GetEnvironmentVariable("WLRegDaysLeft", buf1, 500);
				if ( Int32.Parse(buf1.ToString()) == -1 ) 
				{
					ActivationStatus = true;
				}
				else
				{
					ActivationStatus = false;
				}

				if ( ActivationStatus == true )
				{
					Microsoft.Win32.RegistryKey RegKey;
					RegKey = Microsoft.Win32.Registry.LocalMachine;
					RegKey = RegKey.OpenSubKey(@"Software\TELDARA Software\WinRadar_v2\",false);
					System.Text.ASCIIEncoding AE = new System.Text.ASCIIEncoding();
					byte[] val = (byte[])RegKey.GetValue("RegInfo");
					string RegInfo = AE.GetString(val);
					// The value needs at least four fields, or reading RegSplit[3] throws.
					string[] RegSplit = RegInfo.Split(";".ToCharArray());

					if ( RegSplit[2] != "" && RegSplit[3] != "" )               //  Has user and key
					{
						System.Text.StringBuilder buf2 = new System.Text.StringBuilder(500);
						buf2.Append(",,,"+RegSplit[3].ToString());
						Kernel32.GetEnvironmentVariable("WLRegSmartKeyCheck", buf2, 500);
						if ( Int32.Parse(buf2.ToString()) == 1 ) 
						{
							return true;
						}
						else
						{
							return false;
						}                                       
					}
					else if ( RegSplit[2].Length > 0 && RegSplit[3].Length <= 0)      //  Has Name, NO KEY
					{
						return false;
					}
					else if ( RegSplit[2] == "" && RegSplit[3] == "" )     //  evaluation
					{
						return true;
					}
				}
				else
				{
					return false;
				}
				return ActivationStatus;
			}

			/// <summary>
			/// Returns true only when the variable's text parses to 1; Int32.Parse throws on empty
			/// or non-numeric text.
			/// </summary>
			private bool IsRegistered()
			{
				System.Text.StringBuilder buf = new System.Text.StringBuilder(500);

				Kernel32.GetEnvironmentVariable("WLGetRegStatus", buf, 500);
				if ( Int32.Parse(buf.ToString()) == 1 ) 
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		#endregion
	}
}

/*
 * Main window of a mobile app-catalogue client. It fetches groups, devices and app lists from a
 * server as strings of fields separated by "?=" and shows them in a Sense list under a menu. Every
 * network call runs on a worker thread. Workers fill the shared Cache list and then call
 * ThreadPostback with a mode string; on the UI thread that turns the cached objects into menu
 * items or list rows and empties Cache. Click handlers hand a request to GetApps the same way,
 * pushing four values into Cache before starting the thread. Stage records whether groups, apps or
 * search results are showing, and Back, device changes and GetApps all depend on it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.IO;


namespace WMClient
{
	/// <summary>
	/// Zusammenfassung für Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private StedySoft.SenseSDK.SenseHeaderControl senseHeaderControl1;
		private StedySoft.SenseSDK.SenseListControl senseListCtrl;

		/// <summary>
		/// Zero-based page of the current app list; GetApps asks the server for ten apps starting
		/// at Page*10.
		/// </summary>
		private int Page;
		/// <summary>
		/// Holds "Groups", "Apps" or "Search"; GetApps queries search when it is "Search", and Back
		/// and device changes do nothing while it is "Groups".
		/// </summary>
		private string Stage = "";
		
		/// <summary>
		/// Title and id of the group or search text last opened, reused when a device change or the
		/// More button reloads the list.
		/// </summary>
		private string Group ="";
		private string GroupID="";

		private bool DebugMode;

		/// <summary>
		/// App ids in list order, rebuilt by each non-paging app load.
		/// </summary>
		private ArrayList IDs=new ArrayList();
		/// <summary>
		/// Group ids indexed by the number stored in each group row's Name, so Group_OnClick can
		/// map a row back to its id.
		/// </summary>
		private ArrayList GIDs=new ArrayList();
		/// <summary>
		/// Handoff list between workers and the UI thread: it holds device names, list rows, or the
		/// four GetApps arguments, and is emptied by whichever side consumes it.
		/// </summary>
		private ArrayList Cache=new ArrayList();
		/// <summary>
		/// Flat token list read by ThreadUpdateAvail: "update" followed by a size, or "message"
		/// followed by count, user and password.
		/// </summary>
		private ArrayList MessageCache=new ArrayList();

		private DataClass DC=new DataClass();
		// Under Mono, InvokeRequired says false while Load runs (the ad is shown from it), so the
		// postbacks compare threads with the one that made the form; ThreadPostback waits till it is
		// done, since the devices and then the groups pass through the same Cache.
		private Thread UiThread=Thread.CurrentThread;
		
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItemDevice;
		private System.Windows.Forms.MenuItem menuItemBack;
		private System.Windows.Forms.MenuItem menuItemSettings;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItemFavorites;
		private System.Windows.Forms.MenuItem menuItemSearch;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.MenuItem menuItemClose;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Form1()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			// Debug logging is switched on once here and checked before every DebugLog call in
			// this form.
			DebugMode=DC.DebugApp();
			if (DebugMode)
			{
				DC.DebugLog("L39 Init app");
			}
				 
			senseHeaderControl1.Text="Loading...";
			if (DebugMode) {DC.DebugLog("Form1_Load() Startup thread init");}
			// Network work starts before the ad dialog below, so loading continues while the
			// dialog blocks Load.
			Thread T=new Thread(new ThreadStart(this.Startup));
			T.Start();
			// ShowAd with an empty argument returns the stored day; when that differs from today's
			// day of month, today is stored and the ad shows, so it appears at most once per day.
			if (DC.ShowAd("")!=System.DateTime.Now.Day.ToString())
			{
				DC.ShowAd(System.DateTime.Now.Day.ToString());
				FormAd Ad=new FormAd();
				Ad.ShowDialog();
			}
		}
		
		#region UiThread

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Rows are cleared while the window still exists and the control is disposed only
			// after Closed.
			senseListCtrl.Clear();
		}

		private void Form1_Closed(object sender, System.EventArgs e)
		{
			senseListCtrl.Dispose();
		}

		private void ThreadPostback(object S)
		{
			if (Thread.CurrentThread!=UiThread)
			{
				try
				{
					// The argument array is unpacked into S on the UI thread, and EndInvoke keeps
					// this worker blocked until the UI has drained Cache.
					this.EndInvoke(this.BeginInvoke(new WaitCallback(this.ThreadPostback),new object[] { S }));
				}
				catch (InvalidOperationException) {} // the window is closed
				return;
			}
			string Mode=S.ToString();
			// Each cached device name becomes a submenu item under Device; repeated calls append
			// rather than replace.
			if (Mode=="devices")
			{
				for (int i=0; i<Cache.Count; i++)
				{
					MenuItem Item=new MenuItem();
					Item.Text=Cache[i].ToString();
					Item.Click+=new EventHandler(Device_OnClick);
					menuItemDevice.MenuItems.Add(Item);
				}
				Cache.Clear();
			}
			else if (Mode.StartsWith("header:"))
			{
				// Drops the seven-character "header:" prefix, so "header:Favorites" shows
				// "Favorites".
				Mode=Mode.Remove(0,7);
				senseHeaderControl1.Text=Mode;
			}
			else if (Mode.Contains("apps"))
			{
			
				// Strips "apps" so the suffix picks the variant: "appsgroups" disables Back,
				// "appsmore" keeps the current rows and only removes the old More button, plain
				// "apps" clears the list first.
				Mode=Mode.Remove(0,4);
				if (Mode.Contains("groups"))
				{
					menuItemBack.Enabled=false;
				}
				else
				{
					menuItemBack.Enabled=true;
				}
				
				if (!Mode.Contains("more"))
				{
					senseListCtrl.Clear();
				}
				else
				{
					senseListCtrl.RemoveItem("More");
				}
				// Rows are added in Cache order, and the loop stops at the first entry that is
				// neither row type.
				for (int i=0; i<Cache.Count; i++)
				{
					if (Cache[i] is SensePanelItem)
					{
						senseListCtrl.AddItem(Cache[i] as SensePanelItem);
					}
					else if (Cache[i] is SensePanelButtonItem)
					{
						senseListCtrl.AddItem(Cache[i] as SensePanelButtonItem);
					}
					else
					{
						break;
					}
				}
				Cache.Clear();
			}
		}

		private void ThreadUpdateAvail(object S)
		{
			if (Thread.CurrentThread!=UiThread)
			{
				try
				{
					// Unlike ThreadPostback this does not wait, so the worker may go on while the
					// dialogs show.
					this.BeginInvoke(new WaitCallback(this.ThreadUpdateAvail),new object[] { S });
				}
				catch (InvalidOperationException) {} // the window is closed
				return;
			}
			
			for (int i=0; i<MessageCache.Count; i++)
			{
				try
				{
					// Entries are scanned one by one, so the operands after a keyword are also
					// visited but match neither branch.
					if (MessageCache[i].ToString()=="update")
					{
						FormDownload FD;
						if (SenseAPIs.SenseMessageBox.Show("Update available! ("+MessageCache[i+1].ToString()+
							"kb)\n\rPress yes to update now.",
							"Update available",SenseMessageBoxButtons.YesNo)==DialogResult.Yes)
						{
							int Size=0;
							try
							{
								// The size stays 0 when the text is not an integer, and the
								// download dialog still opens.
								Size=System.Convert.ToInt32(MessageCache[i+1].ToString());
							}
							catch
							{
							}

							FD=new FormDownload("001","xdaupdate",Size,true);
							FD.ShowDialog();
						}
					}
					else if (MessageCache[i].ToString()=="message")
					{
						if (SenseAPIs.SenseMessageBox.Show("You've got "+MessageCache[i+1].ToString()+
							" unread messages\r\nDo you want to read them now ?","Info",
							SenseMessageBoxButtons.YesNo)==DialogResult.Yes)
						{
							// Opens the private-message page through the server's redirect action,
							// passing the stored login as B and C.
							Process.Start(DataClass.HTTP+"A=doredirect&B="+MessageCache[i+2].ToString()+"&C="+MessageCache[i+3].ToString()+"&D=Browse/pm.aspx","");
						}
					}
				}
				catch (Exception ex)
				{
					if (DebugMode) {DC.DebugLog("Threadupdateavail() error:"+ex.Message);}
					MessageBox.Show("Error while displaying message "+ex.Message,"Error");
				}
			}
			MessageCache.Clear();
		}

		#endregion

		#region Startup
		private void Startup()
		{
			// On the first start only, leftover .tmp files are removed from the cache folder and
			// the flag is then cleared.
			if (DC.IsFirstStart())
			{
				ThreadPostback("header:Clearing Cache...");

				// GetDirectoryName on a path ending in a separator returns the folder itself, e.g.
				// "X\\cache\\" gives "X\\cache".
				string path=System.IO.Path.GetDirectoryName(DataClass.ApplicationStartupDir+"\\cache\\");
				if (System.IO.Directory.Exists(path))
				{
					DirectoryInfo di= new DirectoryInfo(path);
					FileInfo[] rgFiles=di.GetFiles("*.tmp");

					foreach(FileInfo fi in rgFiles) 
					{ 
						fi.Delete(); 
					}

					if (DebugMode) {DC.DebugLog("Startup() First run: cache cleared");}
				}

				DC.IsFirstStart(false);
			}

			CheckUpdate();
			CheckMessages();
			// Update and message prompts are queued by the two checks above and shown together
			// here.
			ThreadUpdateAvail("");
			string RespDL=GetFavUpdates();

			// Devices must be posted before groups or updates are built, since both go through
			// Cache and ThreadPostback waits for the UI to empty it.
			GetDevices();

			// A non-empty reply means favourites have updates; those are listed instead of the
			// group view.
			if (RespDL=="")
			{
				GetGroups();
			}
			else
			{
				ThreadPostback("header:Getting updates...");
				ShowFavUpdate(RespDL);
			}
		}

		private void CheckUpdate()
		{
			if (DebugMode) {DC.DebugLog("CheckUpdate() Init");}

			ThreadPostback("header:Checking for updates...");

			string DownloadDir=DC.GetDownloadDir();
			// A leftover update package from an earlier download is deleted on every start.
			if (File.Exists(DownloadDir+"xdaupdate.cab"))
			{
				File.Delete(DownloadDir+"xdaupdate.cab");
			}

			Version MyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			
			string Resp=DC.DownloadString("A=getappprofile&b=001");

			if (Resp!="error")
			{
				Regex splitter=new Regex(@"\?\=");
				string[] Split= splitter.Split(Resp);

				// Field 4 of the app profile is compared as text with the running assembly
				// version; any difference queues an update with field 13 as its size in kb.
				if (Split[4]!=MyVersion.ToString())
				{
					MessageCache.Add("update");
					MessageCache.Add(Split[13]);
					return;
				}
			}
		}

		private string GetFavUpdates()
		{
			try
			{
				// Registry.GetValue returns null for a missing value, so ToString throws and the
				// catch stores "True" and returns empty.
				string AutoFavCheck=Microsoft.Win32.Registry.GetValue(DataClass.RegistryPath,"FavUpdate",null).ToString();
				if (AutoFavCheck==null || AutoFavCheck=="True")
				{
					string[] Login=DC.GetLogin(true);
					if (Login[0]!=null && Login[1]!=null)
					{
						string RespDL=DC.DownloadString("A=checkfavoriteupdate&B="+Login[0]
							+"&C="+Login[1]);
						// Returns the raw reply only when it is neither "error" nor "False"; every
						// other path returns "".
						if (RespDL!="error" && RespDL!="False")
						{
							return RespDL;
						}
						return "";
					}
					return "";
				}
				return "";
			}
			catch
			{
				Microsoft.Win32.Registry.SetValue(DataClass.RegistryPath,"FavUpdate","True");
				return "";
			}
		}

		private void GetDevices()
		{
			ThreadPostback("header:Getting devices...");

			if (DebugMode) {DC.DebugLog("GetDevices() init");}
			
			string Resp=DC.DownloadString("Do=getdevices");

			if (Resp!="error")
			{
				Regex splitter=new Regex(@"\?\=");
				string[] Split= splitter.Split(Resp);

				// The last split element is skipped, e.g. "A?=B?=" splits to A, B and an empty
				// string, and only A and B are cached.
				for (int i=0; i<Split.Length-1; i++)
				{
					Cache.Add(Split[i]);
				}
				ThreadPostback("devices");
			}

		}

		private void CheckMessages()
		{
			string[] Login=DC.GetLogin(true);
			// Only the user name is checked before both name and password are sent.
			if (Login[0]!=null)
			{
				string RespDCount=DC.DownloadString("A=getmessagecount&B="+Login[0]
					+"&C="+Login[1]);

				if (RespDCount!="error")
				{
					Regex splitter=new Regex(@"\?\=");
					string[] Split= splitter.Split(RespDCount);

					// A count of "0" queues nothing; otherwise four tokens are queued in the order
					// ThreadUpdateAvail reads them.
					if (Split[0]!="0")
					{
						MessageCache.Add("message");
						MessageCache.Add(Split[0]);
						MessageCache.Add(Login[0]);
						MessageCache.Add(Login[1]);
					}
				}
			
			}
		}
		private void GetGroups()
		{
			Stage="Groups";

			if (DebugMode) {DC.DebugLog("GetGroups() init special groups");}

			ThreadPostback("header:Getting groups...");

			IDs.Clear();
			GIDs.Clear();

			// special groups
			string Resp=DC.DownloadString("Do=getspecialgroups&b=0&c=100");

			if (Resp!="error")
			{
				Regex splitter=new Regex(@"\?\=");
				string[] Split= splitter.Split(Resp);
				if (DebugMode) {DC.DebugLog("GetGroups() regex.split");}

				int Count=0;
				// Special groups come in threes: id, title, image address; the running Count
				// becomes the row Name and the index into GIDs.
				for (int i=0; i<Split.Length-1; i=i+3)
				{
					SensePanelItem Item=new SensePanelItem();
					GIDs.Add(Split[i]);
					Item.Name=Count.ToString();
					Item.ButtonAnimation=true;

					int SizeX=Item.Height;
					Item.Thumbnail=DC.GetImage(Split[i+2],Split[i+1],SizeX,SizeX);
					Item.PrimaryText=Split[i+1];
					Item.OnClick+=new SensePanelItem.ClickEventHandler(this.Group_OnClick);

					Cache.Add(Item);
					if (DebugMode) {DC.DebugLog("GetGroups() Cache add:"+Item.PrimaryText);}
					Count++;
				}

				if (DebugMode) {DC.DebugLog("GetGroups() init groups");}

				Resp=DC.DownloadString("Do=getgroups&b=0&c=100");

				Split= splitter.Split(Resp);

				// Ordinary groups come in threes too, but the first field serves as both id and
				// title, the second is the image and the third the app count.
				for (int i=0; i<Split.Length-1; i=i+3)
				{
					SensePanelItem Item=new SensePanelItem();
					GIDs.Add(Split[i]);
					Item.Name=Count.ToString();
					Item.ButtonAnimation=true;

					int SizeX=Item.Height;
					Item.Thumbnail=DC.GetImage(Split[i+1],Split[i],SizeX,SizeX);
					Item.PrimaryText=Split[i];
					Item.SecondaryText=Split[i+2]+" apps";
					Item.OnClick+=new SensePanelItem.ClickEventHandler(this.Group_OnClick);

					Cache.Add(Item);
					if (DebugMode) {DC.DebugLog("GetGroups() Cache add:"+Item.PrimaryText);}
					Count++;
				}

				// A one-pixel row named "space" ends the list.
				SensePanelItem ItemSep=new SensePanelItem();
				ItemSep.Name="space";
				ItemSep.Height=1;
				Cache.Add(ItemSep);

				// "appsgroups" makes the UI clear the list and disable Back, and the header then
				// returns to the main title.
				ThreadPostback("appsgroups");
				ThreadPostback("header:XDA Market");

			}
		}
		#endregion

		#region GetApps
		private void GetApps()
		{
			ThreadPostback("header:Getting apps...");

			try
			{
				if (DebugMode) {DC.DebugLog("GetApps() init");}

				// Arguments arrive in Cache in the order pushed by the click handlers: title,
				// group id or search text, device, more-flag.
				string groupId=Cache[1].ToString();
				string Title=Cache[0].ToString();
				string DeviceId=Cache[2].ToString();
				bool ShowMore=(bool)Cache[3];
				Cache.Clear();
                
				// A fresh load resets paging and the id list; a More request keeps both so rows
				// are appended.
				if (!ShowMore)
				{
					IDs.Clear();
					Page=0;
				}

				string Resp="";

				if (Stage=="Search")
				{
					// Search text is escaped and sent as S; Page*10 is the offset, e.g. Page 2
					// asks for apps 20 to 29.
					Resp=DC.DownloadString("A=doappsearch&S="+Uri.EscapeDataString(groupId)+"&D="+DeviceId+"&In="+(Page*10)+"&C=10");
				}
				else
				{
					Stage="Apps";
					Resp=DC.DownloadString("Do=getapplist&G="+groupId+"&D="+DeviceId+"&In="+(Page*10)+"&C=10");
				}

				if (Resp!="error")
				{
					if (DebugMode) {DC.DebugLog("GetApps() Stage:"+Stage);}

					Regex splitter=new Regex(@"\?\=");
					string[] Split= splitter.Split(Resp);

					if (DebugMode)
					{
						DC.DebugLog("GetApps() regex.split-count"+Split.Length);
						for (int i=0; i<Split.Length-1; i++)
						{
							DC.DebugLog("GetApps() S["+i+"]:"+Split[i]);
						}
					}

					int count=0;
					// Each app takes seven fields: id at 0, name at 1, date at 3 and rating at 6.
					for (int i=0; i<Split.Length-1; i=i+7)
					{
						IDs.Add(Split[i]);

						SensePanelItem Item=new SensePanelItem();
						Item.Name=Split[i];
						Item.ButtonAnimation=true;
						int Size=Item.Height;
						
						Item.ShowSeparator = true;
						Item.PrimaryTextAlignment = SenseAPIs.SenseFont.PanelTextAlignment.Center;
						Item.PrimaryTextLineHeight = SenseAPIs.SenseFont.PanelTextLineHeight.DoubleSpace;
						Item.PrimaryText = Split[i+1];
						Item.SecondaryTextAlignment = SenseAPIs.SenseFont.PanelTextAlignment.Center;

						DateTime Date=DC.ConvertDate(Split[i+3]);
						Item.SecondaryText="Rating:"+Split[i+6]+" Date:"+ Date.ToShortDateString();

						// The icon address is built from the app id, which also names the row so
						// AppClick_OnClick can open it.
						Item.Thumbnail=DC.GetImage(DataClass.HTTP+"A=getappicon&B="+Split[i],Split[i],Size,Size);

						Item.OnClick+=new SensePanelItem.ClickEventHandler(this.AppClick_OnClick);

						Cache.Add(Item);
						if (DebugMode) {DC.DebugLog("GetApps() Cache add:"+Item.PrimaryText);}
						count++;
					}

					// A full page of ten apps is taken as a sign that more exist, so a More button
					// is added; a shorter page ends the list.
					if (count>=10)
					{
						SensePanelButtonItem More=new SensePanelButtonItem();
						More.Name="More";
						More.Text="10 more apps";
						More.ShowSeparator=true;
						More.OnClick+=new SensePanelButtonItem.ClickEventHandler(this.ButtonMore_OnClick);
						Cache.Add(More);
						if (DebugMode) {DC.DebugLog("GetApps() Cache add:"+More.Text);}
					}
					if (ShowMore)
					{
						ThreadPostback("appsmore");
					}
					else
					{
						ThreadPostback("apps");
					}

					ThreadPostback("header:"+Title);
					
				}
			}
			catch (Exception ex)
			{
				if (DebugMode) {DC.DebugLog("GetApps() error:"+ex.Message);}
				// Any failure, including a Cache without the four expected arguments, ends in a
				// message box here.
				MessageBox.Show(ex.Message,"error");
			}
		}

		private void GetFavorites()
		{
			Stage="Apps";
			ThreadPostback("header:Getting favorites...");

			string[] Login=DC.GetLogin(true);

			if (Login[0]!=null)
			{
				string Resp=DC.DownloadString("Do=getfavorite&U="+Login[0]+
					"&P="+Login[1]);
				
				if (Resp!="error")
				{
					IDs.Clear();

					Regex splitter=new Regex(@"\?\=");
					string[] Split= splitter.Split(Resp);

					if (DebugMode)
					{
						DC.DebugLog("GetFavorites() regex.split-count"+Split.Length);
						for (int i=0; i<Split.Length-1; i++)
						{
							DC.DebugLog("GetFavorites() S["+i+"]:"+Split[i]);
						}
					}

					for (int i=0; i<Split.Length-1; i=i+7)
					{
						IDs.Add(Split[i]);

						SensePanelItem Item=new SensePanelItem();
						Item.Name=Split[i];
						Item.ButtonAnimation=true;
						int Size=Item.Height;
						
						Item.ShowSeparator = true;
						Item.PrimaryTextAlignment = SenseAPIs.SenseFont.PanelTextAlignment.Center;
						Item.PrimaryTextLineHeight = SenseAPIs.SenseFont.PanelTextLineHeight.DoubleSpace;
						Item.PrimaryText = Split[i+1];
						Item.SecondaryTextAlignment = SenseAPIs.SenseFont.PanelTextAlignment.Center;

						DateTime Date;
						try
						{
							// When the date text cannot be parsed, a fixed fallback date is shown
							// instead.
							Date=Convert.ToDateTime(Split[i+3]);
						}
						catch
						{
							Date=Convert.ToDateTime("01.01.1999 1:11:11");
						}
						Item.SecondaryText="Rating:"+Split[i+6]+" Date:"+ Date.ToShortDateString();

						Item.Thumbnail=DC.GetImage(DataClass.HTTP+"A=getappicon&B="+Split[i],Split[i],Size,Size);

						Item.OnClick+=new SensePanelItem.ClickEventHandler(this.AppClick_OnClick);

						Cache.Add(Item);
					}
				}
				// These postbacks run even when the reply was "error", so the list is then cleared
				// with an empty Cache.
				ThreadPostback("header:Favorites");
				ThreadPostback("apps");
			}
			else
			{
				SenseAPIs.SenseMessageBox.Show("Please login first\n\rMenu-Settings","Error",SenseMessageBoxButtons.OK);
			}
		}

		private void ShowFavUpdate(string RespDl)
		{
			IDs.Clear();

			Stage="Apps";
			ThreadPostback("header:Updates available");

			Regex splitter=new Regex(@"\?\=");
			string[] Split= splitter.Split(RespDl);

			if (DebugMode)
			{
				DC.DebugLog("ShowFavUpdate() regex.split-count"+Split.Length);
				for (int i=0; i<Split.Length-1; i++)
				{
					DC.DebugLog("ShowFavUpdate() S["+i+"]:"+Split[i]);
				}
			}

			int count=0;

			for (int i=0; i<Split.Length-1; i=i+7)
			{
				IDs.Add(Split[i]);

				SensePanelItem Item=new SensePanelItem();
				Item.Name=Split[i];
				Item.ButtonAnimation=true;
				int Size=Item.Height;
						
				Item.ShowSeparator = true;
				Item.PrimaryTextAlignment = SenseAPIs.SenseFont.PanelTextAlignment.Center;
				Item.PrimaryTextLineHeight = SenseAPIs.SenseFont.PanelTextLineHeight.DoubleSpace;
				Item.PrimaryText = Split[i+1];
				Item.SecondaryTextAlignment = SenseAPIs.SenseFont.PanelTextAlignment.Center;

				DateTime Date=DC.ConvertDate(Split[i+3]);
				Item.SecondaryText="Rating:"+Split[i+6]+" Date:"+ Date.ToShortDateString();

				// IDs was cleared above, so IDs[count] is the same id as Split[i].
				Item.Thumbnail=DC.GetImage(DataClass.HTTP+"A=getappicon&B="+IDs[count],Split[i],Size,Size);

				Item.OnClick+=new SensePanelItem.ClickEventHandler(this.AppClick_OnClick);

				Cache.Add(Item);
				count++;
			}

			// A last button lets the user turn off the favourite-update prompt on the server.
			SensePanelButtonItem NoRemind=new SensePanelButtonItem();
			NoRemind.Name="noremind";
			NoRemind.OnClick+=new SensePanelButtonItem.ClickEventHandler(this.Reminder_OnClick);
			NoRemind.Text="Do not remind me again";
			Cache.Add(NoRemind);

			ThreadPostback("apps");
		}

		private void Reminder_OnClick(object Sender)
		{
			string[] Login=DC.GetLogin(true);
			string Resp=DC.DownloadString("A=dofavoriteupdate&B="+Login[0]
					+"&c="+Login[1]);
			// The button is removed only when the server answers "True".
			if (Resp=="True")
			{
				senseListCtrl.RemoveItem("noremind");
			}
		}

		#endregion

		#region Clickevents

		private void ButtonMore_OnClick(object Sender)
		{
			// The button text doubles as a busy flag: while it reads "Loading...", a second tap
			// only shows a warning.
			if ((Sender as SensePanelButtonItem).Text!="Loading...")
			{
				Page++;
				// Queues the four GetApps arguments with the more-flag true, so the next ten apps
				// are appended.
				Cache.Add(Group);
				Cache.Add(this.GroupID);
				Cache.Add(this.GetSelDevice());
				Cache.Add(true);
				Thread T=new Thread(new ThreadStart(this.GetApps));
				if (Sender is SensePanelButtonItem)
				{
					(Sender as SensePanelButtonItem).Text="Loading...";
				}
				T.Start();
			}
			else
			{
				SenseAPIs.SenseMessageBox.Show("Slow down! Your device is already working on that","Whoops",SenseMessageBoxButtons.OK);
			}
			
		}

		private void Device_OnClick(object sender, System.EventArgs e)
		{
			if (sender is MenuItem)
			{
				string DeviceId=(sender as MenuItem).Text;
				bool isSel=false;
				// Tapping the checked device unchecks it and clears the filter; tapping another
				// checks it and unchecks the rest.
				foreach (MenuItem SubItem in menuItemDevice.MenuItems)
				{
					if (SubItem.Text==DeviceId && !SubItem.Checked)
					{
						SubItem.Checked=true;
					}
					else if (SubItem.Text==DeviceId)
					{
						isSel=true;
						SubItem.Checked=false;
					}
					else
					{
						SubItem.Checked=false;
					}
				}
				if (isSel)
				{
					DeviceId="";
				}

				// Device changes reload only an app list; in the group view the new choice applies
				// to the next group opened.
				if (Stage!="Groups") // only update when in app listing
				{
					Cache.Add(Group);
					Cache.Add(GroupID);
					Cache.Add(DeviceId);
					Cache.Add(false);
					Thread T=new Thread(new ThreadStart(this.GetApps));
					T.Start();
				}
			}
		}

		private void Group_OnClick(object Sender)
		{
			if (Sender is SensePanelItem)
			{
				// The header text acts as the busy flag, since GetApps shows "Getting apps..."
				// while it runs.
				if (senseHeaderControl1.Text!="Getting apps...")
				{
					Group=(Sender as SensePanelItem).PrimaryText;
					// The row Name holds the position assigned in GetGroups, which indexes GIDs.
					int Index=System.Convert.ToInt16((Sender as SensePanelItem).Name);
					(Sender as SensePanelItem).PrimaryText="Loading...";
					GroupID=GIDs[Index].ToString();
					Cache.Add(Group);
					Cache.Add(GroupID);
					Cache.Add(this.GetSelDevice());
					Cache.Add(false);
					Thread T=new Thread(new ThreadStart(this.GetApps));
					T.Start();
				}
				else
				{
					SenseAPIs.SenseMessageBox.Show("Slow down! Your device is already working on that","Whoops",SenseMessageBoxButtons.OK);
				}
			}
		}

		private void AppClick_OnClick(object Sender)
		{
			if (Sender is SensePanelItem)
			{
				string AppId=(Sender as SensePanelItem).Name;
				FormApp FA=new FormApp(AppId);
				FA.ShowDialog();
			}
		}

		private string GetSelDevice()
		{
			// Returns the first checked device, or "" when none is checked.
			foreach (MenuItem SubItem in menuItemDevice.MenuItems)
			{
				if (SubItem.Checked)
				{
					return SubItem.Text;
				}
			}
			return "";
		}

		#endregion

		#region Menuitems
		private void menuItemBack_Click(object sender, System.EventArgs e)
		{
			// Reloads the groups unless they are already showing.
			if (Stage!="Groups")
			{
				Thread T=new Thread(new ThreadStart(this.GetGroups));
				T.Start();
			}
		}

		private void menuItemFavorites_Click(object sender, System.EventArgs e)
		{
			Thread T=new Thread(new ThreadStart(this.GetFavorites));
			T.Start();
		}

		private void menuItemSettings_Click(object sender, System.EventArgs e)
		{
			FormSettings FS=new FormSettings();
			FS.ShowDialog();
		}

		private void menuItemSearch_Click(object sender, System.EventArgs e)
		{
			FormSearch FS=new FormSearch();
			FS.Postback+=new SearchPostbackEvent(Search_Postback);
			FS.ShowDialog();
		}

		private void Search_Postback(object sender,SearchEventArgs e)
		{
			// Stage "Search" makes GetApps run a search; the search text is carried as GroupID and
			// shown in the header with a prefix.
			Stage="Search";

			GroupID=e.SearchStringRespond;
			Group="Search - "+GroupID;

			Cache.Add(Group);
			Cache.Add(GroupID);
			Cache.Add(this.GetSelDevice());
			Cache.Add(false);
			Thread T=new Thread(new ThreadStart(this.GetApps));
			T.Start();

		}

		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			// Shows the running assembly version in the about box.
			Version MyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

			SenseAPIs.SenseMessageBox.Show("Version:"+MyVersion.ToString()+
				" Thanks to:\r\nHostHelper: Server hosting, ListBuilder: Sense SDK, DeskCoder: Pc-client","About",
				SenseMessageBoxButtons.OK);
		}

		private void menuItemClose_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}
		#endregion

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only on an explicit Dispose, not from the finalizer
			// path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemBack = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItemFavorites = new System.Windows.Forms.MenuItem();
			this.menuItemSearch = new System.Windows.Forms.MenuItem();
			this.menuItemDevice = new System.Windows.Forms.MenuItem();
			this.menuItemSettings = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.menuItemClose = new System.Windows.Forms.MenuItem();
			this.senseHeaderControl1 = new StedySoft.SenseSDK.SenseHeaderControl();
			this.senseListCtrl = new StedySoft.SenseSDK.SenseListControl();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemBack);
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			// 
			// menuItemBack
			// 
			this.menuItemBack.Enabled = false;
			this.menuItemBack.Text = "Back";
			this.menuItemBack.Click += new System.EventHandler(this.menuItemBack_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.menuItem2);
			this.menuItem1.MenuItems.Add(this.menuItemDevice);
			this.menuItem1.MenuItems.Add(this.menuItemSettings);
			this.menuItem1.MenuItems.Add(this.menuItemAbout);
			this.menuItem1.MenuItems.Add(this.menuItemClose);
			this.menuItem1.Text = "Menu";
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.menuItemFavorites);
			this.menuItem2.MenuItems.Add(this.menuItemSearch);
			this.menuItem2.Text = "Apps";
			// 
			// menuItemFavorites
			// 
			this.menuItemFavorites.Text = "Favorites";
			this.menuItemFavorites.Click += new System.EventHandler(this.menuItemFavorites_Click);
			// 
			// menuItemSearch
			// 
			this.menuItemSearch.Text = "Search";
			this.menuItemSearch.Click += new System.EventHandler(this.menuItemSearch_Click);
			// 
			// menuItemDevice
			// 
			this.menuItemDevice.Text = "Device";
			// 
			// menuItemSettings
			// 
			this.menuItemSettings.Text = "Settings";
			this.menuItemSettings.Click += new System.EventHandler(this.menuItemSettings_Click);
			// 
			// menuItemAbout
			// 
			this.menuItemAbout.Text = "About";
			this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
			// 
			// menuItemClose
			// 
			this.menuItemClose.Text = "Close";
			this.menuItemClose.Click += new System.EventHandler(this.menuItemClose_Click);
			// 
			// senseHeaderControl1
			// 
			this.senseHeaderControl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.senseHeaderControl1.Location = new System.Drawing.Point(0, 0);
			this.senseHeaderControl1.Name = "senseHeaderControl1";
			this.senseHeaderControl1.Size = new System.Drawing.Size(240, 25);
			this.senseHeaderControl1.TabIndex = 1;
			this.senseHeaderControl1.Text = "XDA Market";
			// 
			// senseListCtrl
			// 
			this.senseListCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.senseListCtrl.FocusedItem = null;
			this.senseListCtrl.IsSecondaryScrollType = false;
			this.senseListCtrl.Location = new System.Drawing.Point(0, 25);
			this.senseListCtrl.MinimumMovement = 15;
			this.senseListCtrl.Name = "senseListCtrl";
			this.senseListCtrl.ShowScrollIndicator = true;
			this.senseListCtrl.Size = new System.Drawing.Size(240, 243);
			this.senseListCtrl.Springback = 0.35F;
			this.senseListCtrl.TabIndex = 3;
			this.senseListCtrl.ThreadSleep = 100;
			this.senseListCtrl.TopIndex = 0;
			this.senseListCtrl.Velocity = 0.9F;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.senseListCtrl);
			this.Controls.Add(this.senseHeaderControl1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "XDA Market";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Closed += new System.EventHandler(this.Form1_Closed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.ResumeLayout(false);

		}
		#endregion
	}
}

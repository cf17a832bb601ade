/*
 * Settings screen that loads its fields from the registry values DataClass also reads, and writes
 * them back on Apply. On load it shows cache statistics, the stored login and the stored options.
 * Apply checks a non-empty username with the server through DataClass.DownloadString, then saves
 * the favorite-update flag, the download folder and the debug flag. The form closes only when both
 * the login check and the folder check passed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using StedySoft.SenseSDK.DrawingCE;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace WMClient
{
	public class FormSettings : Form
	{
		// Fields
		private bool DebugChecked;
		private IContainer components;
		private StedySoft.SenseSDK.SenseTextboxControl senseTextboxUserName;
		private StedySoft.SenseSDK.SenseTextboxControl senseTextboxPassword;
		private StedySoft.SenseSDK.SenseCheckboxControl senseCheckboxControl1;
		private StedySoft.SenseSDK.SenseButtonControl senseButtonClearCache;
		private StedySoft.SenseSDK.SenseButtonControl senseButtonApply;
		private StedySoft.SenseSDK.SenseTextboxControl senseTextboxDlDir;
		private Label label1;
		private Label label2;
		private Label label3;
		private Label labelCacheInfo;
		private StedySoft.SenseSDK.SenseHeaderControl senseHeaderControl1;
		private MainMenu mainMenu1;
		private MenuItem menuItemBack;

		private StedySoft.SenseSDK.SenseCheckboxControl senseCheckboxDebug;
		/// <summary>
		/// Created with the form, so its debug flag reflects the registry at that moment.
		/// </summary>
		private DataClass DC = new DataClass();

        // Methods
		public FormSettings()
		{
            this.InitializeComponent();
		}

        private void FormSettings_Load(object sender, EventArgs e)
        {
            GetCacheSize();
            GetLogin();
            GetSettings();
        }

        private void GetSettings()
        {
            //prevent older versions from crashing
            try
            {
                // A missing FavUpdate value makes ToString throw, and the catch leaves the
                // checkbox at its designer default, unchecked.
                string Val = Registry.GetValue(DataClass.RegistryPath, "FavUpdate", null).ToString();
                if (Val != null)
                {
                    if (Convert.ToBoolean(Val))
                    {
                        this.senseCheckboxControl1.Status = StedySoft.SenseSDK.ItemStatus.Checked;
                    }
                    else
                    {
                        this.senseCheckboxControl1.Status = StedySoft.SenseSDK.ItemStatus.Unchecked;
                    }
                }
                else
                {
                    this.senseCheckboxControl1.Status = StedySoft.SenseSDK.ItemStatus.Unchecked;
                }
            }
            catch { }

            try
            {
                string Val = Registry.GetValue(DataClass.RegistryPath, "DLDir", null).ToString();
                if (Val == null)
                {
                    Registry.SetValue(DataClass.RegistryPath, "DLDir", DC.GetDownloadDir());
                    Val = DC.GetDownloadDir();
                    Directory.CreateDirectory(Val);
                }
                this.senseTextboxDlDir.Text = Val;
            }
            catch
            {
                // A missing DLDir value throws on ToString and lands here: the default folder from
                // GetDownloadDir is written back to the registry, shown and created.
                Registry.SetValue(DataClass.RegistryPath, "DLDir", DC.GetDownloadDir());
                string Val = DC.GetDownloadDir();
                this.senseTextboxDlDir.Text = Val;
                Directory.CreateDirectory(Val);
            }

            // When debug is already on, the warning in senseCheckboxDebug_Click is suppressed.
            if (DC.DebugApp())
            {
                DebugChecked = true;
                this.senseCheckboxDebug.Status = StedySoft.SenseSDK.ItemStatus.Checked;
            }
            else
            {
                DebugChecked = false;
                this.senseCheckboxDebug.Status = StedySoft.SenseSDK.ItemStatus.Unchecked;
            }
        }

        /// <summary>
        /// Fills the fields only when a username is stored; the password comes back decrypted, not
        /// hashed.
        /// </summary>
        private void GetLogin()
        {
            string[] UserData = DC.GetLogin(false);
            if (UserData[0] != null)
            {
                this.senseTextboxUserName.Text = UserData[0];
                this.senseTextboxPassword.Text = UserData[1];
            }
        }

        /// <summary>
        /// Sizes are shown in whole kilobytes, so 3 files totalling 5000 bytes show "Cache: 3
        /// Files, 4 kb". A missing folder or any I/O error shows "Cache: error".
        /// </summary>
        private void GetCacheSize()
        {
            try
            {
                string sDir = Path.GetDirectoryName(DataClass.ApplicationStartupDir + "\\cache\\");
                DirectoryInfo d = new DirectoryInfo(sDir);
                FileInfo[] Files = d.GetFiles("*.tmp");
                long totSize = 0;
                int FileCount = 0;
                foreach (FileInfo file in Files)
                {
                    totSize += file.Length;
                    FileCount++;
                }
                totSize = totSize / 1024;
                this.labelCacheInfo.Text = "Cache: " + FileCount + " Files, " + totSize + " kb";
            }
            catch
            {
                this.labelCacheInfo.Text = "Cache: error";
            }
        }

        /// <summary>
        /// Stores the password encrypted with the current user's DPAPI scope and Base64-encoded,
        /// the form DataClass.GetLogin decodes. Empty fields store empty values, which GetLogin
        /// reads back as no login.
        /// </summary>
        private void SaveLogin()
        {
            Registry.SetValue(DataClass.RegistryPath, "ulogin", this.senseTextboxUserName.Text);
            Registry.SetValue(DataClass.RegistryPath, "plogin", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(this.senseTextboxPassword.Text), null, DataProtectionScope.CurrentUser)));
        }

        /// <summary>
        /// An exception stops the loop, so the reported count is only the files deleted before it;
        /// the label is refreshed either way.
        /// </summary>
        private void senseButtonClearCache_Click(object sender, EventArgs e)
        {
            int FileCount = 0;
            try
            {
                string sDir = Path.GetDirectoryName(DataClass.ApplicationStartupDir + "\\cache\\");
                DirectoryInfo d = new DirectoryInfo(sDir);
                FileInfo[] Files = d.GetFiles("*.tmp");
                foreach (FileInfo file in Files)
                {
                    file.Delete();
                    FileCount++;
                }
            }
            catch { }
            GetCacheSize();
            StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show("Cache cleaned" + "\n\r" + FileCount + " files deleted.", "Info", StedySoft.SenseSDK.SenseMessageBoxButtons.OK);
        }

        /// <summary>
        /// Each setting is saved on its own: a failed login check or an invalid folder still lets
        /// the other values and the debug flag be written, but keeps the form open.
        /// </summary>
        private void senseButtonApply_Click(object sender, EventArgs e)
        {
            bool AllOk = true;

            if (this.senseTextboxUserName.Text != "")
            {
                // The password goes in the C parameter, which DownloadString masks before debug
                // logging.
                string Response = DC.DownloadString("A=checklogin&B=" + Uri.EscapeDataString(this.senseTextboxUserName.Text) + "&C=" + Uri.EscapeDataString(this.senseTextboxPassword.Text));
                // Any reply containing "true" in any letter case counts as valid. DownloadString's
                // "error" result fails this test, so network errors also report an invalid login.
                if (Response.ToLower().Contains("true"))
                {
                    SaveLogin();
                }
                else
                {
                    AllOk = false;
                    StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show("Login is invalid" + "\n\rResponse:" + Response, "Info", StedySoft.SenseSDK.SenseMessageBoxButtons.OK);
                }
            }
            else
            {
                SaveLogin();
            }

            if (this.senseCheckboxControl1.Status == StedySoft.SenseSDK.ItemStatus.Checked)
            {
                // Stored as "True" or "False" so GetSettings can read it back with
                // Convert.ToBoolean.
                Registry.SetValue(DataClass.RegistryPath, "FavUpdate", "True");
            }
            else
            {
                Registry.SetValue(DataClass.RegistryPath, "FavUpdate", "False");
            }

            // Only an existing folder is saved; nothing is created here.
            if (Directory.Exists(this.senseTextboxDlDir.Text))
            {
                Registry.SetValue(DataClass.RegistryPath, "DLDir", this.senseTextboxDlDir.Text);
            }
            else
            {
                AllOk = false;
                StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show("Directory is not valid", "Error", StedySoft.SenseSDK.SenseMessageBoxButtons.OK);
            }

            if (this.senseCheckboxDebug.Status == StedySoft.SenseSDK.ItemStatus.Checked)
            {
                DC.DebugApp(true);
            }
            else
            {
                DC.DebugApp(false);
            }

            if (AllOk)
            {
                StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show("Everything saved :)", "Info", StedySoft.SenseSDK.SenseMessageBoxButtons.OK);
                this.Close();
            }

        }

        private void menuItemBack_Click(object sender, EventArgs e)
        {
            this.Close();
        }


        private void senseCheckboxDebug_Click(object sender, EventArgs e)
        {
            if (DebugChecked == false & this.senseCheckboxDebug.Status == StedySoft.SenseSDK.ItemStatus.Unchecked)
            {
                DebugChecked = true;
                StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show("Only check this if you realy need it!!", "Warning", StedySoft.SenseSDK.SenseMessageBoxButtons.OK);
            }
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
            base.Dispose(disposing);
		}


		/// <summary>
		/// Creates and places the controls and wires the click and Load handlers; values are filled
		/// in only when Load fires.
		/// </summary>
		private void InitializeComponent()
		{
			this.senseTextboxUserName = new StedySoft.SenseSDK.SenseTextboxControl();
			this.senseTextboxPassword = new StedySoft.SenseSDK.SenseTextboxControl();
			this.senseCheckboxControl1 = new StedySoft.SenseSDK.SenseCheckboxControl();
			this.senseButtonClearCache = new StedySoft.SenseSDK.SenseButtonControl();
			this.senseButtonApply = new StedySoft.SenseSDK.SenseButtonControl();
			this.senseTextboxDlDir = new StedySoft.SenseSDK.SenseTextboxControl();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.labelCacheInfo = new System.Windows.Forms.Label();
			this.senseHeaderControl1 = new StedySoft.SenseSDK.SenseHeaderControl();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemBack = new System.Windows.Forms.MenuItem();
			this.senseCheckboxDebug = new StedySoft.SenseSDK.SenseCheckboxControl();
			this.SuspendLayout();
			// 
			// senseTextboxUserName
			// 
			this.senseTextboxUserName.AcceptsReturn = false;
			this.senseTextboxUserName.AcceptsTab = false;
			this.senseTextboxUserName.HideSelection = true;
			this.senseTextboxUserName.Location = new System.Drawing.Point(77, 43);
			this.senseTextboxUserName.MaxLength = 32767;
			this.senseTextboxUserName.Multiline = false;
			this.senseTextboxUserName.Name = "senseTextboxUserName";
			this.senseTextboxUserName.PasswordChar = '\0';
			this.senseTextboxUserName.ReadOnly = false;
			this.senseTextboxUserName.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.senseTextboxUserName.Size = new System.Drawing.Size(148, 26);
			this.senseTextboxUserName.TabIndex = 1;
			this.senseTextboxUserName.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			this.senseTextboxUserName.WordWrap = false;
			// 
			// senseTextboxPassword
			// 
			this.senseTextboxPassword.AcceptsReturn = false;
			this.senseTextboxPassword.AcceptsTab = false;
			this.senseTextboxPassword.HideSelection = true;
			this.senseTextboxPassword.Location = new System.Drawing.Point(77, 74);
			this.senseTextboxPassword.MaxLength = 32767;
			this.senseTextboxPassword.Multiline = false;
			this.senseTextboxPassword.Name = "senseTextboxPassword";
			this.senseTextboxPassword.PasswordChar = '*';
			this.senseTextboxPassword.ReadOnly = false;
			this.senseTextboxPassword.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.senseTextboxPassword.Size = new System.Drawing.Size(148, 26);
			this.senseTextboxPassword.TabIndex = 3;
			this.senseTextboxPassword.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			this.senseTextboxPassword.WordWrap = false;
			// 
			// senseCheckboxControl1
			// 
			this.senseCheckboxControl1.Location = new System.Drawing.Point(25, 130);
			this.senseCheckboxControl1.Name = "senseCheckboxControl1";
			this.senseCheckboxControl1.Size = new System.Drawing.Size(192, 19);
			this.senseCheckboxControl1.Status = StedySoft.SenseSDK.ItemStatus.Unchecked;
			this.senseCheckboxControl1.TabIndex = 5;
			this.senseCheckboxControl1.Text = "Check for favorite updates";
			// 
			// senseButtonClearCache
			// 
			this.senseButtonClearCache.Location = new System.Drawing.Point(82, 178);
			this.senseButtonClearCache.Name = "senseButtonClearCache";
			this.senseButtonClearCache.Size = new System.Drawing.Size(79, 28);
			this.senseButtonClearCache.TabIndex = 6;
			this.senseButtonClearCache.Text = "Clear Cache";
			this.senseButtonClearCache.Click += new System.EventHandler(this.senseButtonClearCache_Click);
			// 
			// senseButtonApply
			// 
			this.senseButtonApply.Location = new System.Drawing.Point(104, 254);
			this.senseButtonApply.Name = "senseButtonApply";
			this.senseButtonApply.Size = new System.Drawing.Size(113, 28);
			this.senseButtonApply.TabIndex = 8;
			this.senseButtonApply.Text = "Apply";
			this.senseButtonApply.Click += new System.EventHandler(this.senseButtonApply_Click);
			// 
			// senseTextboxDlDir
			// 
			this.senseTextboxDlDir.AcceptsReturn = false;
			this.senseTextboxDlDir.AcceptsTab = false;
			this.senseTextboxDlDir.HideSelection = true;
			this.senseTextboxDlDir.Location = new System.Drawing.Point(82, 213);
			this.senseTextboxDlDir.MaxLength = 32767;
			this.senseTextboxDlDir.Multiline = false;
			this.senseTextboxDlDir.Name = "senseTextboxDlDir";
			this.senseTextboxDlDir.PasswordChar = '\0';
			this.senseTextboxDlDir.ReadOnly = false;
			this.senseTextboxDlDir.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.senseTextboxDlDir.Size = new System.Drawing.Size(143, 26);
			this.senseTextboxDlDir.TabIndex = 10;
			this.senseTextboxDlDir.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			this.senseTextboxDlDir.WordWrap = false;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(67, 20);
			this.label1.Text = "Username:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(67, 20);
			this.label2.Text = "Password:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(0, 219);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 20);
			this.label3.Text = "Download to:";
			// 
			// labelCacheInfo
			// 
			this.labelCacheInfo.Location = new System.Drawing.Point(50, 152);
			this.labelCacheInfo.Name = "labelCacheInfo";
			this.labelCacheInfo.Size = new System.Drawing.Size(147, 20);
			this.labelCacheInfo.Text = "Download to:";
			// 
			// senseHeaderControl1
			// 
			this.senseHeaderControl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.senseHeaderControl1.Location = new System.Drawing.Point(0, 0);
			this.senseHeaderControl1.Name = "senseHeaderControl1";
			this.senseHeaderControl1.Size = new System.Drawing.Size(257, 25);
			this.senseHeaderControl1.TabIndex = 11;
			this.senseHeaderControl1.Text = "Settings";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItemBack);
			// 
			// menuItemBack
			// 
			this.menuItemBack.Text = "Back";
			this.menuItemBack.Click += new System.EventHandler(this.menuItemBack_Click);
			// 
			// senseCheckboxDebug
			// 
			this.senseCheckboxDebug.Location = new System.Drawing.Point(4, 254);
			this.senseCheckboxDebug.Name = "senseCheckboxDebug";
			this.senseCheckboxDebug.Size = new System.Drawing.Size(72, 19);
			this.senseCheckboxDebug.Status = StedySoft.SenseSDK.ItemStatus.Unchecked;
			this.senseCheckboxDebug.TabIndex = 16;
			this.senseCheckboxDebug.Text = "Debug";
			this.senseCheckboxDebug.Click += new System.EventHandler(this.senseCheckboxDebug_Click);
			// 
			// FormSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(257, 285);
			this.Controls.Add(this.senseCheckboxDebug);
			this.Controls.Add(this.senseHeaderControl1);
			this.Controls.Add(this.labelCacheInfo);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.senseTextboxDlDir);
			this.Controls.Add(this.senseButtonApply);
			this.Controls.Add(this.senseButtonClearCache);
			this.Controls.Add(this.senseCheckboxControl1);
			this.Controls.Add(this.senseTextboxPassword);
			this.Controls.Add(this.senseTextboxUserName);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "FormSettings";
			this.Text = "Settings";
			this.Load += new System.EventHandler(this.FormSettings_Load);
			this.ResumeLayout(false);
		}
	}
}

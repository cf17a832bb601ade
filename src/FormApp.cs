/*
 * Shows one app's profile. Load puts placeholders in place and starts a worker thread that
 * downloads the profile, splits it into fields, and collects them in Cache along with the icon and
 * a favorite state. The worker then posts ThreadPostback to the GUI thread, which fills the
 * labels, lays out the buttons by the description's height and empties Cache. Cache is filled only
 * by that worker and read only after its post, so the two never touch it at the same time. The
 * buttons open the download, comments and screenshot dialogs with the fetched size and screenshot
 * count, and the favorite menu toggles through a worker thread whose result ThreadFavPostback
 * posts back.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;


namespace WMClient
{
    public class FormApp : Form
    {
        /// <summary>
        /// Size in kb from field 13, shown in the info label and passed to FormDownload; it stays 0
        /// until the profile is shown.
        /// </summary>
        private int FSize = 0;
        /// <summary>
        /// Number of screenshots from field 11, passed to FormScreen.
        /// </summary>
        private int ScreenCount = 0;
        private string AppID = "";
        private string AppName = "";
        /// <summary>
        /// Raw website field; the Website click adds a scheme to it in place.
        /// </summary>
        private string Website = "";

        private System.ComponentModel.IContainer components;


        private StedySoft.SenseSDK.SenseHeaderControl senseHeaderControl1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelDesc;
        private System.Windows.Forms.Label labelInfo;
        private StedySoft.SenseSDK.SenseButtonControl senseButtonDownload;
        private StedySoft.SenseSDK.SenseButtonControl senseButtonComments;
        private StedySoft.SenseSDK.SenseButtonControl senseButtonWebsite;
        private StedySoft.SenseSDK.SenseButtonControl senseButtonScreenshot;
        private MainMenu mainMenu1;
        private MenuItem menuItemBack;
        private MenuItem menuItem1;
        private MenuItem menuItemAddFav;

        private DataClass DC = new DataClass();
        /// <summary>
        /// Holds the profile by position: split fields at 0 to 13, the icon Bitmap at 14, and
        /// "add", "rem" or "dis" at 15, which is the layout ThreadPostback reads.
        /// </summary>
        private System.Collections.ArrayList Cache = new System.Collections.ArrayList();

        public FormApp ( string AppID )
        {
            InitializeComponent();
            this.AppID = AppID;
        }

        private void FormApp_Load ( object sender, EventArgs e )
        {
            labelDesc.Text = "Loading...";
            labelInfo.Text = "Loading...";
            senseHeaderControl1.Text = "Loading...";

            pictureBox1.Image = WMClient.Properties.Resources.i_none;

            // The download runs off the GUI thread so the form can show its placeholders first;
            // the thread is never joined.
            Thread T = new Thread ( new ThreadStart ( ShowDetails ) );
            T.Start();

            panel1.AutoScrollPosition = new Point ( 1, 1 );
        }

        private void FormApp_Closing ( object sender, System.ComponentModel.CancelEventArgs e )
        {
        }

        private void FormApp_Closed ( object sender, EventArgs e )
        {
        }

        private void ShowDetails()
        {
            // Any reply but the exact string "error" is parsed; on "error" nothing is posted and
            // the placeholders stay.
            string S = DC.DownloadString ( "Do=getappprofile&ID=" + AppID );
            if ( S != "error" )
            {
                Regex r = new Regex ( "\\?\\=" );
                string[] sSplit = r.Split ( S );

                // The piece after the last separator is dropped: a reply with 14 "?=" separators
                // gives 15 pieces and keeps the first 14 at indexes 0 to 13, so the icon lands at
                // 14.
                for ( int i = 0; i < sSplit.Length - 1; i++ )
                    this.Cache.Add ( sSplit[i] );

                Cache.Add ( DC.GetImage ( DataClass.HTTP + "A=getappicon&B=" + AppID, AppID, 0, 0 ) );

                // A non-empty first entry counts as logged in, and the first two entries go into
                // the favorite query.
                string[] sLogin = DC.GetLogin ( true );
                if ( sLogin[0] != null && sLogin[0] != "" )
                {
                    string sFav = DC.DownloadString ( "A=checkfavoriteapp&B=" + sLogin[0] + "&C=" + sLogin[1] + "&D=" + AppID );
                    if ( sFav == "True" )
                        Cache.Add ( "rem" );
                    else
                        Cache.Add ( "add" );
                }
                else
                {
                    // Not logged in: for this state ThreadPostback disables the favorite menu
                    // item.
                    Cache.Add ( "dis" );
                }

                // Mono runs Load while the form's handle is being made, when InvokeRequired can still
                // say false on this thread: post to the form's thread directly.
                try
                {
                    this.BeginInvoke ( new System.Threading.WaitCallback ( ThreadPostback ), new object[] { "" } );
                }
                catch ( InvalidOperationException ) { } // the form is closed
            }
        }

        private void ThreadPostback ( object S )
        {
            if ( this.InvokeRequired ) // coming from a working thread
            {
                // Call us on the GUI thread and return.
                this.BeginInvoke ( new System.Threading.WaitCallback ( ThreadPostback ), new object[] { S } );
                return;
            }

            try
            {
                // Fewer than 16 cached entries, a non-numeric size or count, or a non-Bitmap at 14
                // throws here or below and ends in the message box, leaving the later fields
                // unset.
                FSize = System.Convert.ToInt32 ( Cache[13] );
                senseHeaderControl1.Text = Cache[0].ToString();
                AppName = Cache[0].ToString();
                pictureBox1.Image = ( Bitmap ) Cache[14];

                // change date
                DateTime TD = DC.ConvertDate ( Cache[2].ToString() );

                labelInfo.Text = "Uploader:" + Cache[3] +
                    " Version:" + Cache[4] + Environment.NewLine +
                    "Last Update:" + TD.ToShortDateString() +
                    " Device:" + Cache[7] + Environment.NewLine +
                    "Downloads:" + Cache[9] +
                    " Rating:" + Cache[10] +
                    " Size:" + FSize.ToString() + "kb";
                labelDesc.Text = Cache[5] + Environment.NewLine;

                // Website
                Website = Cache[12].ToString();
                // Sites shorter than seven characters, including an empty field, hide the button,
                // so the click handler only ever sees longer values.
                if ( Website.Length < 7 )
                {
                    senseButtonWebsite.Visible = false;
                }

                // Screenshot
                ScreenCount = System.Convert.ToInt32 ( Cache[11] );
                // A count of zero or less hides the button, so FormScreen is only opened with a
                // positive count.
                if ( ScreenCount <= 0 )
                {
                    senseButtonScreenshot.Visible = false;
                }

                if ( Cache[6].ToString() != "" )
                    labelDesc.Text += "Requirements:" + Environment.NewLine + Cache[6];

                // The label grows to the measured height of its full text, including the
                // requirements appended just above, so this must come after that append.
                int nHeight = System.Convert.ToInt32 ( DC.GetTextHeight ( labelDesc.Width, labelDesc.Text, labelDesc.Font ) );
                labelDesc.Size = new System.Drawing.Size ( labelDesc.Size.Width, nHeight );

                // Resize
                int Height = senseButtonScreenshot.Location.Y - senseButtonComments.Location.Y;
                // Height was taken before any button moves as the gap between the two rows (256
                // minus 228 from the designer, so 28). The first row goes to the label's bottom
                // and the second one gap below; for example, a label at 0 with height 300 puts the
                // rows at 300 and 328.
                senseButtonComments.Location = new Point ( senseButtonComments.Location.X, labelDesc.Location.Y + labelDesc.Height );
                senseButtonDownload.Location = new Point ( senseButtonDownload.Location.X, labelDesc.Location.Y + labelDesc.Height );
                senseButtonScreenshot.Location = new Point ( senseButtonScreenshot.Location.X, ( labelDesc.Location.Y + labelDesc.Height ) + Height );
                senseButtonWebsite.Location = new Point ( senseButtonWebsite.Location.X, ( labelDesc.Location.Y + labelDesc.Height ) + Height );

                // Any other state, that is "dis", leaves the item disabled for the life of this
                // form.
                if ( Cache[15].ToString() == "add" )
                    menuItemAddFav.Text = "Add favorite";
                else if ( Cache[15].ToString() == "rem" )
                    menuItemAddFav.Text = "Remove favorite";
                else
                    menuItemAddFav.Enabled = false;

                // Emptied only after a successful show; on an exception the entries stay.
                Cache.Clear();
            }
            catch ( Exception Ex )
            {
                MessageBox.Show ( "error in ThreadPostback:" + Ex.Message, "Error" );
            }
        }

        private void senseButtonDownload_Click ( object sender, EventArgs e )
        {
            // Only the "Add favorite" state prompts; the favorite request runs on its own thread,
            // so the download dialog opens without waiting for its answer.
            if ( this.menuItemAddFav.Text == "Add favorite" )
            {
                if ( SenseAPIs.SenseMessageBox.Show ( "Add this app to favorites before downloading?", "Info", SenseMessageBoxButtons.YesNo )
                    == DialogResult.Yes )
                {
                    menuItemAddFav_Click ( this, new EventArgs() );
                }
            }
            
            // FSize is still 0 if the profile has not been shown yet.
            FormDownload F = new FormDownload ( AppID, AppName, FSize, false );
            F.ShowDialog();
        }

        private void senseButtonComments_Click ( object sender, EventArgs e )
        {
            FormComments F = new FormComments ( AppID );
            F.ShowDialog();
        }

        private void senseButtonWebsite_Click ( object sender, EventArgs e )
        {
            if ( SenseAPIs.SenseMessageBox.Show ( "This will open your browser, continue?", "Info", SenseMessageBoxButtons.YesNo )
                    == DialogResult.Yes )
            {
                if ( !Website.StartsWith ( "http://" ) && !Website.StartsWith ( "https://" ) )
                    Website = "http://" + Website;
                Process.Start ( Website, "" );
            }

        }

        private void senseButtonScreenshot_Click ( object sender, EventArgs e )
        {
            // show Screenshot form
            FormScreen F = new FormScreen ( AppID, ScreenCount );
            F.ShowDialog();
        }

        private void menuItemAddFav_Click ( object sender, EventArgs e )
        {
            // The menu text is the state: it changes only when the server answers "True", so after
            // a failed request another click repeats the same request.
            if ( this.menuItemAddFav.Text == "Remove favorite" )
            {
                Thread T = new Thread ( new ThreadStart ( this.RemFav ) );
                T.Start();
            }
            else
            {
                Thread T = new Thread ( new ThreadStart ( this.AddFav ) );
                T.Start();
            }
        }

        private void AddFav()
        {
            string[] sLogin = DC.GetLogin ( true );
            string sResp = DC.DownloadString ( "A=setfavorite&B=" + sLogin[0] + "&C=" + sLogin[1] + "&D=" + AppID );
            // Any other reply leaves the menu as it was, with no message.
            if ( sResp == "True" )
                ThreadFavPostback ( "rem" );
        }

        private void RemFav()
        {
            string[] sLogin = DC.GetLogin ( true );
            string sResp = DC.DownloadString ( "A=delfavorite&B=" + sLogin[0] + "&C=" + sLogin[1] + "&D=" + AppID );
            if ( sResp == "True" )
                ThreadFavPostback ( "add" );
        }

        private void ThreadFavPostback ( object S )
        {
            if ( this.InvokeRequired ) // coming from a working thread
            {
                // Call us on the GUI thread and return.
                this.BeginInvoke ( new System.Threading.WaitCallback ( ThreadFavPostback ), new object[] { S } );
                return;
            }

            // Values other than "add" and "rem" change nothing.
            if ( S.ToString() == "add" )
                menuItemAddFav.Text = "Add favorite";
            else if ( S.ToString() == "rem" )
                menuItemAddFav.Text = "Remove favorite";
        }

        private void menuItemBack_Click ( object sender, EventArgs e )
        {
            this.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose ( bool disposing )
        {
            if ( disposing )
                if ( components != null ) components.Dispose();

            base.Dispose ( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.senseHeaderControl1 = new StedySoft.SenseSDK.SenseHeaderControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.senseButtonWebsite = new StedySoft.SenseSDK.SenseButtonControl();
            this.senseButtonScreenshot = new StedySoft.SenseSDK.SenseButtonControl();
            this.senseButtonComments = new StedySoft.SenseSDK.SenseButtonControl();
            this.senseButtonDownload = new StedySoft.SenseSDK.SenseButtonControl();
            this.labelDesc = new System.Windows.Forms.Label();
            this.labelInfo = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemBack = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemAddFav = new System.Windows.Forms.MenuItem();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // senseHeaderControl1
            // 
            this.senseHeaderControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.senseHeaderControl1.Location = new System.Drawing.Point(0, 0);
            this.senseHeaderControl1.Name = "senseHeaderControl1";
            this.senseHeaderControl1.Size = new System.Drawing.Size(240, 25);
            this.senseHeaderControl1.TabIndex = 2;
            this.senseHeaderControl1.Text = "DALRATIA Market";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(4, 31);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(40, 40);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoScroll = true;
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(230)), ((System.Byte)(230)));
            this.panel1.Controls.Add(this.senseButtonWebsite);
            this.panel1.Controls.Add(this.senseButtonScreenshot);
            this.panel1.Controls.Add(this.senseButtonComments);
            this.panel1.Controls.Add(this.senseButtonDownload);
            this.panel1.Controls.Add(this.labelDesc);
            this.panel1.Location = new System.Drawing.Point(4, 113);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(236, 152);
            // 
            // senseButtonWebsite
            // 
            this.senseButtonWebsite.Location = new System.Drawing.Point(3, 256);
            this.senseButtonWebsite.Name = "senseButtonWebsite";
            this.senseButtonWebsite.Size = new System.Drawing.Size(94, 28);
            this.senseButtonWebsite.TabIndex = 13;
            this.senseButtonWebsite.Text = "Website";
            this.senseButtonWebsite.Click += new System.EventHandler(this.senseButtonWebsite_Click);
            // 
            // senseButtonScreenshot
            // 
            this.senseButtonScreenshot.Location = new System.Drawing.Point(116, 256);
            this.senseButtonScreenshot.Name = "senseButtonScreenshot";
            this.senseButtonScreenshot.Size = new System.Drawing.Size(104, 28);
            this.senseButtonScreenshot.TabIndex = 12;
            this.senseButtonScreenshot.Text = "Screenshot";
            this.senseButtonScreenshot.Click += new System.EventHandler(this.senseButtonScreenshot_Click);
            // 
            // senseButtonComments
            // 
            this.senseButtonComments.Location = new System.Drawing.Point(116, 228);
            this.senseButtonComments.Name = "senseButtonComments";
            this.senseButtonComments.Size = new System.Drawing.Size(104, 28);
            this.senseButtonComments.TabIndex = 10;
            this.senseButtonComments.Text = "Comments";
            this.senseButtonComments.Click += new System.EventHandler(this.senseButtonComments_Click);
            // 
            // senseButtonDownload
            // 
            this.senseButtonDownload.Location = new System.Drawing.Point(3, 228);
            this.senseButtonDownload.Name = "senseButtonDownload";
            this.senseButtonDownload.Size = new System.Drawing.Size(94, 28);
            this.senseButtonDownload.TabIndex = 9;
            this.senseButtonDownload.Text = "Download";
            this.senseButtonDownload.Click += new System.EventHandler(this.senseButtonDownload_Click);
            // 
            // labelDesc
            // 
            this.labelDesc.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.labelDesc.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelDesc.Location = new System.Drawing.Point(3, 0);
            this.labelDesc.Name = "labelDesc";
            this.labelDesc.Size = new System.Drawing.Size(217, 225);
            this.labelDesc.Text = "label2";
            // 
            // labelInfo
            // 
            this.labelInfo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labelInfo.Location = new System.Drawing.Point(64, 31);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(173, 75);
            this.labelInfo.Text = "label1";
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemBack);
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // menuItemBack
            // 
            this.menuItemBack.Text = "Back";
            this.menuItemBack.Click += new System.EventHandler(this.menuItemBack_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.MenuItems.Add(this.menuItemAddFav);
            this.menuItem1.Text = "More";
            // 
            // menuItemAddFav
            // 
            this.menuItemAddFav.Text = "Add favorite";
            this.menuItemAddFav.Click += new System.EventHandler(this.menuItemAddFav_Click);
            // 
            // FormApp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(230)), ((System.Byte)(230)));
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.senseHeaderControl1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "FormApp";
            this.Text = "DALRATIA Market";
            this.Load += new System.EventHandler(this.FormApp_Load);
            this.Closed += new System.EventHandler(this.FormApp_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormApp_Closing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}

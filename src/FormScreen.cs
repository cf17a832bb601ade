/*
 * Pages through an app's screenshots one at a time: Index picks the screenshot, a worker thread
 * downloads it, and ThreadPostback swaps it into the picture box on the GUI thread. Both menu
 * items are disabled from the start of each fetch until its image is shown, so Index cannot change
 * while a fetch that reads it is running. CheckButtons then re-enables them according to position.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using System.Threading;

namespace WMClient
{
    public class FormScreen : Form
    {
        /// <summary>
        /// Screenshot count from the caller; valid indexes run from 0 to Count minus 1.
        /// </summary>
        private int Count;
        /// <summary>
        /// Starts at 0 and moves by one per menu click; the worker reads it when it builds the
        /// request.
        /// </summary>
        private int Index;
        private string AppID = "";
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private StedySoft.SenseSDK.SenseHeaderControl senseHeaderControl1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private MenuItem menuItemBack;
        private DataClass DC = new DataClass();
        private MenuItem menuItemNext;

        public FormScreen ( string AppID, int Count )
        {
            InitializeComponent();
            this.AppID = AppID;
            this.Count = Count;
        }

        private void FormScreen_Load ( object sender, EventArgs e )
        {
            // These settings are overwritten by the disable below; they take effect again when
            // ThreadPostback calls CheckButtons.
            this.CheckButtons();
            senseHeaderControl1.Text = "Loading...";
            menuItemNext.Enabled = menuItemBack.Enabled = false; // till the screenshot is shown
            Thread T = new Thread ( new ThreadStart ( this.GetImage ) );
            T.Start();
        }

        private void GetImage()
        {
            // Index goes into the query as C and, joined with the app ID, into the second
            // argument, e.g. app "42" at index 1 gives "42S1".
            Bitmap B = DC.GetImage ( DataClass.HTTP + "A=getappscreenshot&B=" + AppID + "&C=" + Index, AppID + "S" + Index.ToString(), 0, 0 );

            // Posted as in FormApp.ShowDetails: under Mono, InvokeRequired can say false while Load runs.
            try
            {
                this.BeginInvoke ( new System.Threading.WaitCallback ( this.ThreadPostback ), new object[] { B } );
            }
            catch ( InvalidOperationException ) { } // the form is closed
        }

        private void ThreadPostback ( object S )
        {
            if ( this.InvokeRequired ) // coming from a working thread
            {
                // Call us on the GUI thread and return.
                this.BeginInvoke ( new System.Threading.WaitCallback ( this.ThreadPostback ), new object[] { S } );
                return;
            }

            // The previous screenshot is disposed before it is replaced, so only one fetched
            // Bitmap is held at a time.
            if ( pictureBox1.Image != null )
                pictureBox1.Image.Dispose();
            pictureBox1.Image = ( Bitmap ) S;
            this.CheckButtons();
            senseHeaderControl1.Text = "Screenshot";
        }

        private void CheckButtons()
        {
            // With Count 3, index 0 disables only back, index 1 enables both, and index 2 disables
            // only next; with Count 1 both stay disabled.
            if ( Index + 1 == Count )
                menuItemNext.Enabled = false;
            else
                menuItemNext.Enabled = true;

            if ( Index == 0 )
                menuItemBack.Enabled = false;
            else
                menuItemBack.Enabled = true;
        }

        private void pictureBox1_Click ( object sender, EventArgs e )
        {
            // Each click toggles between stretched to the box and shown at the image's own size.
            if ( pictureBox1.SizeMode == PictureBoxSizeMode.StretchImage )
                pictureBox1.SizeMode = PictureBoxSizeMode.Normal;
            else
                pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
        }

        private void menuItemNext_Click ( object sender, EventArgs e )
        {
            // Incremented before the thread starts, so the worker fetches the new index.
            Index++;

            senseHeaderControl1.Text = "Loading...";
            menuItemNext.Enabled = menuItemBack.Enabled = false; // till the screenshot is shown
            Thread T = new Thread ( new ThreadStart ( this.GetImage ) );
            T.Start();

        }

        private void menuItemBack_Click ( object sender, EventArgs e )
        {
            Index--;

            senseHeaderControl1.Text = "Loading...";
            menuItemNext.Enabled = menuItemBack.Enabled = false; // till the screenshot is shown
            Thread T = new Thread ( new ThreadStart ( this.GetImage ) );
            T.Start();
        }

        protected override void Dispose ( bool disposing )
        {
            if( disposing )
                if (components != null) components.Dispose();

            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemBack = new System.Windows.Forms.MenuItem();
            this.menuItemNext = new System.Windows.Forms.MenuItem();
            this.senseHeaderControl1 = new StedySoft.SenseSDK.SenseHeaderControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemBack);
            this.mainMenu1.MenuItems.Add(this.menuItemNext);
            // 
            // menuItemBack
            // 
            this.menuItemBack.Text = "<--";
            this.menuItemBack.Click += new System.EventHandler(this.menuItemBack_Click);
            // 
            // menuItemNext
            // 
            this.menuItemNext.Text = "-->";
            this.menuItemNext.Click += new System.EventHandler(this.menuItemNext_Click);
            // 
            // senseHeaderControl1
            // 
            this.senseHeaderControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.senseHeaderControl1.Location = new System.Drawing.Point(0, 0);
            this.senseHeaderControl1.Name = "senseHeaderControl1";
            this.senseHeaderControl1.Size = new System.Drawing.Size(240, 25);
            this.senseHeaderControl1.TabIndex = 3;
            this.senseHeaderControl1.Text = "Screenshot";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Location = new System.Drawing.Point(3, 31);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(234, 234);
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // FormScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.senseHeaderControl1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "FormScreen";
            this.Text = "DALRATIA Market";
            this.Load += new System.EventHandler(this.FormScreen_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

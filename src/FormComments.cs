/*
 * Shows an app's comments page by page in a touch list, fetching each page on a worker thread. The
 * worker turns the server's reply into list items and stores them in Cache. It then posts
 * ThreadPostback to the UI thread, which moves the items into the list and empties Cache. Page and
 * More carry state between fetches: the first fetch adds a "Post new comment" button, and a full
 * page of ten ends with a "More" button that raises Page and starts the next fetch.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace WMClient
{
    public class FormComments : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private StedySoft.SenseSDK.SenseHeaderControl senseHeaderControl1;
        private StedySoft.SenseSDK.SenseListControl senseListCtrl;
        string AppID="";
        DataClass DC = new DataClass();
        /// <summary>
        /// Zero-based page index; each page holds 10 comments, so the server offset is Page*10.
        /// </summary>
        int Page=0;
        /// <summary>
        /// Set once the first page has loaded, so later fetches skip the Post button.
        /// </summary>
        bool More;
        /// <summary>
        /// Read on the UI thread in Load, together with SenseListFont, so the worker can measure
        /// comment text without touching the control.
        /// </summary>
        int SenseListWidth;
        /// <summary>
        /// Items built by the worker and waiting to be added on the UI thread; ThreadPostback
        /// empties it after each batch.
        /// </summary>
        ArrayList Cache=new ArrayList();
        Font SenseListFont;

        public FormComments(string AppID)
        {
            InitializeComponent();
            this.AppID=AppID;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.senseHeaderControl1 = new StedySoft.SenseSDK.SenseHeaderControl();
            this.senseListCtrl = new StedySoft.SenseSDK.SenseListControl();
            this.SuspendLayout();
            // 
            // senseHeaderControl1
            // 
            this.senseHeaderControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.senseHeaderControl1.Location = new System.Drawing.Point(0, 0);
            this.senseHeaderControl1.Name = "senseHeaderControl1";
            this.senseHeaderControl1.Size = new System.Drawing.Size(240, 25);
            this.senseHeaderControl1.TabIndex = 5;
            this.senseHeaderControl1.Text = "Comments";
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
            this.senseListCtrl.Size = new System.Drawing.Size(240, 269);
            this.senseListCtrl.Springback = 0.35F;
            this.senseListCtrl.TabIndex = 6;
            this.senseListCtrl.ThreadSleep = 100;
            this.senseListCtrl.TopIndex = 0;
            this.senseListCtrl.Velocity = 0.9F;
            // 
            // FormComments
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.senseListCtrl);
            this.Controls.Add(this.senseHeaderControl1);
            this.MinimizeBox = false;
            this.Name = "FormComments";
            this.Text = "XDA Market";
            this.Load += new System.EventHandler(this.FormComments_Load);
            this.Closed += new System.EventHandler(this.FormComments_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormComments_Closing);
            this.ResumeLayout(false);

        }
        #endregion

        private void FormComments_Load(object sender, System.EventArgs e)
        {
            senseHeaderControl1.Text="Loading...";
            SenseListFont=senseListCtrl.Font;
            SenseListWidth=senseListCtrl.Width;

            // The download runs off the UI thread, and its results come back through
            // ThreadPostback.
            Thread thread1 = new Thread(new ThreadStart(GetComments));
            thread1.Start();
        }

        private void GetComments()
        {
            if(More == false)
            {
                SensePanelButtonItem ButtonItem=new SensePanelButtonItem();
                ButtonItem.Name="Post";
                ButtonItem.Text="Post new comment";
                ButtonItem.OnClick+=new SensePanelButtonItem.ClickEventHandler (Post_OnClick);
                Cache.Add(ButtonItem);
            }

            // Asks for 10 comments starting at Page*10, so Page 2 asks for offset 20.
            string Resp=DC.DownloadString("Do=getcomments"+"&b="+AppID+"&c="+(Page*10)+"&d=10");
            Regex splitter=new Regex(@"\?\=");
            
            // The reply is one flat list split on the marker "?=", and every comment takes five
            // consecutive fields.
            string[] result =splitter.Split(Resp);
            int Count=0;
            // Steps 5 fields per comment: field 0 is the name, 1 the primary text, 2 the comment
            // body and 3 the star count, while field 4 is not read. Each comment becomes two rows,
            // a header and a body.
            for (int i=0;i<result.Length-1;i+=5)
			{
                SensePanelItem Item=new SensePanelItem();
                Item.Name=result[i];
                Item.ButtonAnimation=false;
                Item.ShowSeparator=false;
                Item.PrimaryTextAlignment=SenseFont.PanelTextAlignment.Center;
                Item.PrimaryTextLineHeight=SenseFont.PanelTextLineHeight.Half;
                Item.SecondaryTextAlignment=SenseFont.PanelTextAlignment.Center;
                Item.PrimaryText=result[i+1];
                Item.SecondaryText=result[i]+": "+result[i+3]+" stars";
                Cache.Add(Item);
                // COMMENT
                int Height= Convert.ToInt32(DC.GetTextHeight(SenseListWidth, result[i + 2], SenseListFont));

                Item=new SensePanelItem();

                // Only bodies longer than 150 characters get the measured height; shorter ones
                // keep the item's default height.
                if(result[i+2].Length > 150)
                {
                    Item.Height=Height;
                }
                // Appending the field index keeps the body row's name distinct from its header
                // row, which uses the bare name.
                Item.Name=result[i]+i;
                Item.ButtonAnimation=false;
                Item.ShowSeparator=true;
                Item.SecondaryTextAlignment=SenseFont.PanelTextAlignment.Center;
                Item.SecondaryText=result[i+2];
                Cache.Add(Item);
                Count++;
            }

            // Exactly ten comments means there may be another page; a shorter page ends the list
            // without a More button.
            if(Count == 10)
            {
                SensePanelButtonItem ButtonItem=new SensePanelButtonItem();
                ButtonItem.Name="More";
                ButtonItem.Text="More";
                ButtonItem.OnClick+=new SensePanelButtonItem.ClickEventHandler (ButtonMore_OnClick);
                Cache.Add(ButtonItem);
            }

            // Posted as in FormApp.ShowDetails: under Mono, InvokeRequired can say false while Load runs.
            try
            {
                this.BeginInvoke(new WaitCallback(ThreadPostback), new object[] { null });
            }
            catch(InvalidOperationException) { } // the form is closed
        }

        private void ThreadPostback(object S)
        {
            if(this.InvokeRequired)
            {
                this.BeginInvoke(new WaitCallback(ThreadPostback), new object[] { S });
                return;
            }

            // Drops any More button still in the list, so the new batch goes below the existing
            // rows.
            senseListCtrl.RemoveItem("More");
            for (int i=0;i<Cache.Count ;i++)
			{
                if(Cache[i] is SensePanelItem)
                {
                    senseListCtrl.AddItem(Cache[i] as SensePanelItem);
                }
                else  if(Cache[i] is SensePanelButtonItem)
                {
                    senseListCtrl.AddItem(Cache[i] as SensePanelButtonItem);
                }
            }
            // Cleared here on the UI thread after adding, so the next worker fetch starts with an
            // empty batch.
            Cache.Clear();

            senseHeaderControl1.Text="Comments";
        }

        private void Post_OnClick(object Sender)
        {
            // Opens the post form modally and closes this form once it returns.
            FormPostComment FPD=new FormPostComment(AppID);
            FPD.ShowDialog();
            this.Close();
        }

        private void ButtonMore_OnClick(object Sender)
        {
            // The button leaves the list at once; the next page and, if it is full, a new More
            // button are appended by ThreadPostback.
            senseListCtrl.RemoveItem("More");
            Page=Page+1;
            More=true;

            Thread thread1 = new Thread(new ThreadStart(GetComments));
            thread1.Start();
        }

        private void FormComments_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Empties the list before closing; the control itself is disposed afterwards in
            // Closed.
            senseListCtrl.Clear();
        }

        private void FormComments_Closed(object sender, System.EventArgs e)
        {
            senseListCtrl.Dispose();
        }
    }
}

/*
 * Lets a logged-in user rate an app and post a headline and comment for it. The app id from the
 * constructor is kept in a field and used both in the request and in the follow-up form. Post
 * checks the stored login and the rating, then sends one query string through
 * DataClass.DownloadString. On a "True" reply it opens FormComments for the same app and closes
 * itself. Cancel just closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using StedySoft.SenseSDK;

namespace WMClient
{
	public class FormPostComment : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;
        private SenseHeaderControl senseHeaderControl1;
        private SenseTextboxControl senseTextboxComment;
        private SenseTextboxControl senseTextboxHeadline;
        private SenseNumericControl senseNumericRating;
        private SenseButtonControl senseButtonPost;
        private SenseButtonControl senseButtonCancel;
        private Label label1;
        private Label label2;
        private Label label3;
        private MainMenu mainMenu1;
         protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#region " Код, автоматически созданный конструктором форм Windows "

		private void InitializeComponent()
		{
            this.senseHeaderControl1 = new StedySoft.SenseSDK.SenseHeaderControl();
            this.senseTextboxComment = new StedySoft.SenseSDK.SenseTextboxControl();
            this.senseTextboxHeadline = new StedySoft.SenseSDK.SenseTextboxControl();
            this.senseNumericRating = new StedySoft.SenseSDK.SenseNumericControl();
            this.senseButtonPost = new StedySoft.SenseSDK.SenseButtonControl();
            this.senseButtonCancel = new StedySoft.SenseSDK.SenseButtonControl();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.SuspendLayout();
            //
            // senseHeaderControl1
            //
            this.senseHeaderControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.senseHeaderControl1.Location = new System.Drawing.Point(0, 0);
            this.senseHeaderControl1.Name = "senseHeaderControl1";
            this.senseHeaderControl1.Size = new System.Drawing.Size(240, 25);
            this.senseHeaderControl1.TabIndex = 2;
            this.senseHeaderControl1.Text = "Post new comment";
            //
            // senseTextboxComment
            //
            this.senseTextboxComment.AcceptsReturn = false;
            this.senseTextboxComment.AcceptsTab = false;
            this.senseTextboxComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.senseTextboxComment.HideSelection = true;
            this.senseTextboxComment.Location = new System.Drawing.Point(3, 126);
            this.senseTextboxComment.MaxLength = 32767;
            this.senseTextboxComment.Multiline = true;
            this.senseTextboxComment.Name = "senseTextboxComment";
            this.senseTextboxComment.PasswordChar = '\0';
            this.senseTextboxComment.ReadOnly = false;
            this.senseTextboxComment.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.senseTextboxComment.Size = new System.Drawing.Size(234, 105);
            this.senseTextboxComment.TabIndex = 7;
            this.senseTextboxComment.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            this.senseTextboxComment.WordWrap = false;
            //
            // senseTextboxHeadline
            //
            this.senseTextboxHeadline.AcceptsReturn = false;
            this.senseTextboxHeadline.AcceptsTab = false;
            this.senseTextboxHeadline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.senseTextboxHeadline.HideSelection = true;
            this.senseTextboxHeadline.Location = new System.Drawing.Point(77, 72);
            this.senseTextboxHeadline.MaxLength = 32767;
            this.senseTextboxHeadline.Multiline = false;
            this.senseTextboxHeadline.Name = "senseTextboxHeadline";
            this.senseTextboxHeadline.PasswordChar = '\0';
            this.senseTextboxHeadline.ReadOnly = false;
            this.senseTextboxHeadline.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.senseTextboxHeadline.Size = new System.Drawing.Size(160, 26);
            this.senseTextboxHeadline.TabIndex = 5;
            this.senseTextboxHeadline.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            this.senseTextboxHeadline.WordWrap = false;
            //
            // senseNumericRating
            //
            this.senseNumericRating.Location = new System.Drawing.Point(48, 31);
            this.senseNumericRating.Maximum = 6;
            this.senseNumericRating.Minimum = 0;
            this.senseNumericRating.Name = "senseNumericRating";
            this.senseNumericRating.Size = new System.Drawing.Size(39, 35);
            this.senseNumericRating.TabIndex = 10;
            this.senseNumericRating.Text = "senseNumericControl1";
            this.senseNumericRating.Value = 0;
            //
            // senseButtonPost
            //
            this.senseButtonPost.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.senseButtonPost.Location = new System.Drawing.Point(153, 237);
            this.senseButtonPost.Name = "senseButtonPost";
            this.senseButtonPost.Size = new System.Drawing.Size(84, 28);
            this.senseButtonPost.TabIndex = 11;
            this.senseButtonPost.Text = "Post";
            this.senseButtonPost.Click += new System.EventHandler(this.senseButtonPost_Click);
            //
            // senseButtonCancel
            //
            this.senseButtonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.senseButtonCancel.Location = new System.Drawing.Point(3, 237);
            this.senseButtonCancel.Name = "senseButtonCancel";
            this.senseButtonCancel.Size = new System.Drawing.Size(84, 28);
            this.senseButtonCancel.TabIndex = 12;
            this.senseButtonCancel.Text = "Cancel";
            this.senseButtonCancel.Click += new System.EventHandler(this.senseButtonCancel_Click);
            //
            // label1
            //
            this.label1.Location = new System.Drawing.Point(3, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(39, 23);
            this.label1.Text = "Stars:";
            //
            // label2
            //
            this.label2.Location = new System.Drawing.Point(3, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 23);
            this.label2.Text = "Headline:";
            //
            // label3
            //
            this.label3.Location = new System.Drawing.Point(3, 106);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(68, 17);
            this.label3.Text = "Comment:";
            //
            // FormPostComment
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.senseButtonCancel);
            this.Controls.Add(this.senseButtonPost);
            this.Controls.Add(this.senseNumericRating);
            this.Controls.Add(this.senseTextboxComment);
            this.Controls.Add(this.senseTextboxHeadline);
            this.Controls.Add(this.senseHeaderControl1);
            this.Menu = this.mainMenu1;
            this.Name = "FormPostComment";
            this.Text = "DALRATIA Market";
            this.Load += new System.EventHandler(this.FormPostComment_Load);
            this.ResumeLayout(false);

        }

		#endregion
		#region Form code
		#region Constructor
		private string AppID="";
		public FormPostComment(string AppID)
		{
			InitializeComponent();
			this.AppID=AppID;
		}	
		
		#endregion
		private void FormPostComment_Load(object sender, System.EventArgs e)
		{
			
		}

		private void senseButtonCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void senseButtonPost_Click(object sender, System.EventArgs e)
		{
			DataClass dc=new DataClass();
			string[] login=dc.GetLogin(true);
			// A null first element of the GetLogin result counts as not logged in; otherwise
			// elements 0 and 1 are sent as C and D.
			if (login[0]==null)
			{
				SenseMessageBox.Show("You have to login first","Error",SenseMessageBoxButtons.OK);
				return;
			}
			// The control allows 0 to 6, so rejecting 0 leaves 1 to 6 as the ratings that are
			// sent.
			if (this.senseNumericRating.Value==0)
			{
				SenseMessageBox.Show("Rating can't be 0","Error",SenseMessageBoxButtons.OK);
				return;
			}
			// Only the comment and headline text pass through Uri.EscapeDataString, so an & or =
			// typed in them stays inside its value instead of splitting the query.
			string result=dc.DownloadString("A=setcomment&B="+this.AppID+"&C="+login[0]+"&D="+login[1]+"&E="+this.senseNumericRating.Value+"&F="+Uri.EscapeDataString(this.senseTextboxComment.Text)+"&G="+Uri.EscapeDataString(this.senseTextboxHeadline.Text)+"&H=mobile");
			// Any reply other than exactly "True" leaves the form open with no message.
			if (result=="True")
			{
				FormComments frmComments=new FormComments(this.AppID);
				frmComments.ShowDialog();
				// ShowDialog blocks, so this form closes only after the comments dialog is
				// dismissed.
				this.Close();
			}
		}

		#endregion		
	}
}

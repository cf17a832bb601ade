// Stand-in for the ad dialog: ads are not rebuilt here. It shows a header and a blank placeholder
// where the ad would be, and closes from its menu.
using System;
using System.Windows.Forms;
using StedySoft.SenseSDK;

namespace WMClient
{
    public class FormAd : Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem menuItemClose;
        private SenseHeaderControl senseHeaderControl1;
        private PictureBox pictureBoxAd;

        public FormAd()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The picture box is added before the top-docked header because Windows Forms docks the
        /// last-added control first. The header therefore takes its 25 pixels at the top, and the
        /// picture box fills the rest of the 240 by 268 client area.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.menuItemClose = new MenuItem();
            this.senseHeaderControl1 = new SenseHeaderControl();
            this.pictureBoxAd = new PictureBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemClose);
            // 
            // menuItemClose
            // 
            this.menuItemClose.Text = "Close";
            this.menuItemClose.Click += new EventHandler(this.menuItemClose_Click);
            // 
            // senseHeaderControl1
            // 
            this.senseHeaderControl1.Dock = DockStyle.Top;
            this.senseHeaderControl1.Location = new System.Drawing.Point(0, 0);
            this.senseHeaderControl1.Name = "senseHeaderControl1";
            this.senseHeaderControl1.Size = new System.Drawing.Size(240, 25);
            this.senseHeaderControl1.Text = "Advertisement";
            // 
            // pictureBoxAd
            // 
            this.pictureBoxAd.Dock = DockStyle.Fill;
            this.pictureBoxAd.Name = "pictureBoxAd";
            // 
            // FormAd
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.pictureBoxAd);
            this.Controls.Add(this.senseHeaderControl1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "FormAd";
            this.Text = "Advertisement";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// This menu item is the form's only handler, so closing the dialog from the menu always
        /// goes through here.
        /// </summary>
        private void menuItemClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}

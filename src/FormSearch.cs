/*
 * Search dialog: the user types text into a single-line box and taps the Search button, which
 * raises Postback with a SearchEventArgs carrying that text and then closes the form.
 */
using System;
using System.Windows.Forms;
using StedySoft.SenseSDK;

namespace WMClient
{
    public class FormSearch : Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private SenseButtonControl senseButtonSearch;
        private SenseTextboxControl senseTextboxString;
        private SenseHeaderControl senseHeaderControl1;

        public event SearchPostbackEvent Postback;

        public FormSearch()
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

        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.senseButtonSearch = new SenseButtonControl();
            this.senseTextboxString = new SenseTextboxControl();
            this.senseHeaderControl1 = new SenseHeaderControl();
            this.SuspendLayout();
            // 
            // senseButtonSearch
            // 
            this.senseButtonSearch.Location = new System.Drawing.Point(58, 102);
            this.senseButtonSearch.Name = "senseButtonSearch";
            this.senseButtonSearch.Size = new System.Drawing.Size(116, 28);
            this.senseButtonSearch.TabIndex = 7;
            this.senseButtonSearch.Text = "Search";
            this.senseButtonSearch.Click += new EventHandler(this.senseButtonSearch_Click);
            // 
            // senseTextboxString
            // 
            this.senseTextboxString.AcceptsReturn = false;
            this.senseTextboxString.AcceptsTab = false;
            this.senseTextboxString.HideSelection = true;
            this.senseTextboxString.Location = new System.Drawing.Point(3, 41);
            this.senseTextboxString.MaxLength = 32767;
            this.senseTextboxString.Multiline = false;
            this.senseTextboxString.Name = "senseTextboxString";
            this.senseTextboxString.PasswordChar = '\0';
            this.senseTextboxString.ReadOnly = false;
            this.senseTextboxString.ScrollBars = ScrollBars.None;
            this.senseTextboxString.Size = new System.Drawing.Size(234, 26);
            this.senseTextboxString.TabIndex = 8;
            this.senseTextboxString.TextAlign = HorizontalAlignment.Left;
            this.senseTextboxString.WordWrap = false;
            // 
            // senseHeaderControl1
            // 
            this.senseHeaderControl1.Dock = DockStyle.Top;
            this.senseHeaderControl1.Location = new System.Drawing.Point(0, 0);
            this.senseHeaderControl1.Name = "senseHeaderControl1";
            this.senseHeaderControl1.Size = new System.Drawing.Size(240, 25);
            this.senseHeaderControl1.TabIndex = 9;
            this.senseHeaderControl1.Text = "Search";
            // 
            // FormSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.senseHeaderControl1);
            this.Controls.Add(this.senseTextboxString);
            this.Controls.Add(this.senseButtonSearch);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "FormSearch";
            this.Text = "XDA Market";
            this.ResumeLayout(false);
        }

        private void senseButtonSearch_Click(object sender, EventArgs e)
        {
            // Postback is raised before Close, so handlers receive the typed text while this form
            // is still open.
            Postback(this, new SearchEventArgs(senseTextboxString.Text));
            Close();
        }
    }
}

/*
 * Downloads an app's cab file into the download directory with a progress bar, a speed readout and
 * a cancel button, then offers to install it. Load starts a worker thread running DownloadFile and
 * a 250 ms timer. The worker writes the stream to disk and updates Prozent, bytesTotal and
 * SizeNow, which the timer reads to redraw progress and speed. Cancel only clears DL, which the
 * worker checks between reads. When the worker ends, DLFinished runs on the UI thread and either
 * installs the file, reports it missing, or deletes a cancelled or failed download, then closes
 * the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Net;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace WMClient
{
    public class FormDownload : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Timer timerDownload;
        private System.ComponentModel.IContainer components;
        private StedySoft.SenseSDK.SenseHeaderControl senseHeaderControl1;
        private StedySoft.SenseSDK.SenseTrackbarControl senseTrackbarControl1;
        private System.Windows.Forms.Label labelStatus;
        private StedySoft.SenseSDK.SenseButtonControl senseButtonCancel;
        DataClass DC = new DataClass();
        /// <summary>
        /// Progress from 0 to 100, written by the worker and read by the timer; 100 stops the
        /// timer.
        /// </summary>
        int Prozent;
        /// <summary>
        /// Size passed by the caller, shown unchanged after the slash in the status label.
        /// </summary>
        int FSize = 0;
        int bytesTotal;
        string AppName = "";
        string AppID = "";
        string UserName="";
        /// <summary>
        /// Cleared by Cancel or by a download error; the worker stops reading and DLFinished
        /// deletes the partial file.
        /// </summary>
        bool DL = true;
        bool IsUpdate = false;
        /// <summary>
        /// Bytes read since the timer's last sample; the worker adds to it and the timer swaps it
        /// to zero with Interlocked, so no bytes are lost between them.
        /// </summary>
        int SizeNow = 0;
        int Speed1;
        int Speed2;
        int Speed;
        /// <summary>
        /// Alternates between 0 and 1, so each speed reading is built from two 250 ms samples.
        /// </summary>
        int Tick = 0;

        public FormDownload(string AppID,string  AppName,Int32  Size,bool IsUpdate)
        {
            //
            // Erforderlich für die Windows Form-Designerunterstützung
            //
            InitializeComponent();
            this.AppID=AppID;
            FSize=Size;
            this.AppName=AppName;
            this.IsUpdate=IsUpdate;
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
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.timerDownload = new System.Windows.Forms.Timer();
            this.senseHeaderControl1 = new StedySoft.SenseSDK.SenseHeaderControl();
            this.senseTrackbarControl1 = new StedySoft.SenseSDK.SenseTrackbarControl();
            this.labelStatus = new System.Windows.Forms.Label();
            this.senseButtonCancel = new StedySoft.SenseSDK.SenseButtonControl();
            this.SuspendLayout();
            // 
            // timerDownload
            // 
            this.timerDownload.Interval = 250;
            this.timerDownload.Tick += new System.EventHandler(this.timerDownload_Tick);
            // 
            // senseHeaderControl1
            // 
            this.senseHeaderControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.senseHeaderControl1.Location = new System.Drawing.Point(0, 0);
            this.senseHeaderControl1.Name = "senseHeaderControl1";
            this.senseHeaderControl1.Size = new System.Drawing.Size(240, 25);
            this.senseHeaderControl1.TabIndex = 2;
            this.senseHeaderControl1.Text = "XDA Market";
            // 
            // senseTrackbarControl1
            // 
            this.senseTrackbarControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.senseTrackbarControl1.Location = new System.Drawing.Point(19, 31);
            this.senseTrackbarControl1.Name = "senseTrackbarControl1";
            this.senseTrackbarControl1.Size = new System.Drawing.Size(203, 16);
            this.senseTrackbarControl1.TabIndex = 3;
            this.senseTrackbarControl1.Value = 0;
            // 
            // labelStatus
            // 
            this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelStatus.Location = new System.Drawing.Point(19, 50);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(203, 41);
            this.labelStatus.Text = "50% @ 25kb/s";
            // 
            // senseButtonCancel
            // 
            this.senseButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.senseButtonCancel.Location = new System.Drawing.Point(19, 79);
            this.senseButtonCancel.Name = "senseButtonCancel";
            this.senseButtonCancel.Size = new System.Drawing.Size(200, 28);
            this.senseButtonCancel.TabIndex = 5;
            this.senseButtonCancel.Text = "Cancel";
            this.senseButtonCancel.Click += new System.EventHandler(this.senseButtonCancel_Click);
            // 
            // FormDownload
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.senseButtonCancel);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.senseTrackbarControl1);
            this.Controls.Add(this.senseHeaderControl1);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "FormDownload";
            this.Text = "XDA Market";
            this.Load += new System.EventHandler(this.FormDownload_Load);
            this.ResumeLayout(false);

        }
        #endregion
        private void FormDownload_Load(object sender, System.EventArgs e)
        {
            senseHeaderControl1.Text = "Downloading...";
            
            if(!Directory.Exists(DC.GetDownloadDir()))
                Directory.CreateDirectory(DC.GetDownloadDir());

            Cursor.Current=Cursors.WaitCursor;

            // The first entry from GetLogin is sent as the U parameter of the download URL.
            UserName=DC.GetLogin(false)[0];
            
            Thread thread1 = new Thread(new ThreadStart(DownloadFile));
            timerDownload.Enabled = true;
            thread1.Start();
        }
        private void DownloadFile()
        {
            Prozent = 0;
            string FileName = DC.GetDownloadDir() + AppName + ".cab";
                       
            Int32 bytesSize = 0;
            string Site = DataClass.HTTP + "A=getappdownload&B=" + AppID + "&U=" + UserName + "&Pl=mobile";
            
            FileStream _FileStream = null;
            try
            {
                HttpWebRequest _HttpWebRequest;
                HttpWebResponse _HttpWebResponse;
             
                _HttpWebRequest = (HttpWebRequest)WebRequest.Create(Site);
                _HttpWebResponse =(HttpWebResponse)_HttpWebRequest.GetResponse();

                Stream _Stream = _HttpWebResponse.GetResponseStream();
              
                _FileStream = new FileStream(FileName, FileMode.Create);
                
                // Reads up to 512 KB (524288 bytes) per call.
                byte[] downBuffer = new byte[524288];

                int gesamtlaenge = (int)_HttpWebResponse.ContentLength;

                // Stops when ContentLength bytes have arrived, on Cancel, or when Read returns 0.
                // If the server sends no length, ContentLength is -1 and only the last two end the
                // loop.
                while (gesamtlaenge != bytesTotal && DL)
                {
                    bytesSize = _Stream.Read(downBuffer, 0, downBuffer.Length);
                    if (bytesSize == 0)
                        break;
                    bytesTotal = bytesTotal + bytesSize;
                    Interlocked.Add(ref SizeNow, bytesSize);
                    _FileStream.Write(downBuffer, 0, bytesSize);
                    // Percent is computed only for lengths of at least 100. The long cast keeps
                    // bytesTotal*100 from overflowing int above about 21 MB; for example, 524288
                    // of 2097152 bytes gives 25.
                    if (gesamtlaenge / 100 > 0)
                        Prozent = (int)((long)bytesTotal * 100 / gesamtlaenge);
                }
            
                _Stream.Flush();
                _Stream.Close();
                _FileStream.Flush();
                _FileStream.Close();
            }
            catch (Exception e)
            {
                if (_FileStream != null)
                    _FileStream.Close();
                DL = false; // as Cancel: the part is deleted
                MessageBox.Show(e.Message, "Error while connecting");
            }

            // Anything under 1 KB counts as no file: the file is removed, and the empty name tells
            // DLFinished to report it unavailable or, after a cancel, to skip the delete.
            if (bytesTotal < 1024)
            {
                File.Delete(FileName);
                FileName = "";
            }

            // Forces 100 so the timer stops even when the loop ended early.
            Prozent = 100;
            DLFinished(FileName);
        }

        private void DLFinished(object R)
        {
            // Called from the worker, so it reposts itself to the UI thread before touching any
            // controls.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new WaitCallback(DLFinished), new object[] { R });
                return;
            }

            Cursor.Current=Cursors.Default;
            if (DL == true)
            {
                if (R.ToString() != "")
                {
                    if (!IsUpdate)
                    {
                        if(SenseMessageBox.Show("Do you want to install this app now?", "Download finished", SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // Opens the cab with Process.Start; the 4 s sleep holds the UI thread
                            // before asking whether to delete the file.
                            Process.Start(DC.GetDownloadDir() + AppName + ".cab", "");
                            Thread.Sleep(4000);
                            if(SenseMessageBox.Show("Do you want to delete cab file now?", "", SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                File.Delete(DC.GetDownloadDir() + AppName + ".cab");
                            }
                        }
                    }
                    else  
                    {
                        // For an update, the cab is launched and the app exits straight away
                        // without asking.
                        DC.IsFirstStart(true);
                        Thread.Sleep(100);
                        Process.Start(DC.GetDownloadDir() + AppName + ".cab", "");
                        Application.Exit();
                    }
                }
                else SenseMessageBox.Show("File not available\n\rMaybe download is disabled by admin", "Error", SenseMessageBoxButtons.OK);
            }
            else
            {
                // Cancelled or failed: removes whatever was written, and an empty name from the
                // under-1 KB case fails the Exists check.
                if (File.Exists(R.ToString()))
                {
                    File.Delete(R.ToString());
                }
            }
            Close();
        }

        private void timerDownload_Tick(object sender, System.EventArgs e)
        {
            senseTrackbarControl1.Value = Prozent;

            // For example, 30000 and then 34000 bytes over two ticks give (30000+34000)*2/1024 =
            // 125 kb/s, because the two samples cover half a second.
            if(Tick == 0)
            {
                Speed1 = Interlocked.Exchange(ref SizeNow, 0);
                Tick++;
            }
            else
            {
                Speed2 = Interlocked.Exchange(ref SizeNow, 0);
                Speed = (Speed1 + Speed2)*2/1024;
                Tick=0;
            }

            labelStatus.Text = (bytesTotal/1024) + "/" + FSize +" kb @ "+ Speed + " kb/s";
             
            if(Prozent == 100)
            {
                timerDownload.Enabled = false;
            }
        }

        private void senseButtonCancel_Click(object sender, System.EventArgs e)
        {
            // Only sets the flag; the worker finishes its current Read, leaves the loop and goes
            // through DLFinished, which deletes the file and closes the form.
            DL = false;
        }
    }
}

/*
 * A modal progress dialog with a status label, a progress bar and a cancel button. Status,
 * IncrementProgress and SetProgress may be called from worker threads: each checks InvokeRequired
 * and, if needed, re-enters itself on the UI thread through Control.Invoke, which blocks the
 * caller until the update is done. Cancel asks for confirmation, then stops the worker threads
 * held by Program before closing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MapMaker
{
    public class frmProgress : Form
    {
        #region Windows Form Designer generated code

        private IContainer components;
        private ProgressBar pbaProgress;
        private Label lblStatus;
        public Button btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pbaProgress = new ProgressBar();
            this.lblStatus = new Label();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // pbaProgress
            // 
            this.pbaProgress.Location = new System.Drawing.Point(12, 32);
            this.pbaProgress.Name = "pbaProgress";
            this.pbaProgress.Size = new System.Drawing.Size(394, 23);
            this.pbaProgress.TabIndex = 0;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 9);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(72, 13);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.Text = "[Status Label]";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(167, 61);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(84, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(418, 93);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pbaProgress);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "frmProgress";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Progress";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private enum ProgressType
        {
            MapDownload,
            GPSFS
        }

        private delegate void setProgressDelegate(int progress);
        private delegate void setStatusDelegate(string message);

        /// <summary>
        /// LowerBound and UpperBound map straight to the bar's Minimum and Maximum, so they should
        /// be set before any values are reported.
        /// </summary>
        public int LowerBound
        {
            get { return pbaProgress.Minimum; }
            set { pbaProgress.Minimum = value; }
        }

        public int UpperBound
        {
            get { return pbaProgress.Maximum; }
            set { pbaProgress.Maximum = value; }
        }

        public int ProgressStep
        {
            get { return pbaProgress.Step; }
            set { pbaProgress.Step = value; }
        }

        public string Status
        {
            set
            {
                if(this.lblStatus.InvokeRequired)
                {
                    // Invoke runs setStatus on the UI thread and waits for it to finish.
                    setStatusDelegate d = new setStatusDelegate(setStatus);
                    this.Invoke(d, new object[] { value });
                }
                else
                {
                    lblStatus.Text = value;

                }
            }
        }

        public void IncrementProgress(int step)
        {
            if (pbaProgress.InvokeRequired)
            {
                // The delegate targets this same method, so the marshalled call finds
                // InvokeRequired false and increments directly; Increment stops at Maximum rather
                // than overflowing.
                setProgressDelegate d = new setProgressDelegate(IncrementProgress);
                this.Invoke(d, new object[] { step });
            }

            else
            {
                pbaProgress.Increment(step);
            }
        }

        public void SetProgress(int value)
        {
            if (pbaProgress.InvokeRequired)
            {
                setProgressDelegate d = new setProgressDelegate(SetProgress);
                this.Invoke(d, new object[] { value });
            }

            else
            {
                // Unlike Increment, setting Value outside Minimum to Maximum throws
                // ArgumentOutOfRangeException, so callers must stay within the bounds.
                pbaProgress.Value = value;
            }
        }

        public frmProgress()
        {
            this.InitializeComponent();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show(this, "Are you sure you want to cancel this task?", "Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
    
                // Each non-null thread is aborted and then joined, so the handler waits for it to
                // end before stopping the next one and closing; answering No leaves everything
                // running.
                if (Program.WorkerThread != null)
                {
                    Program.WorkerThread.Abort();
                    Program.WorkerThread.Join();
                }
                if (Program.PrimaryDownloadWorker != null)
                {
                    Program.PrimaryDownloadWorker.Abort();
                    Program.PrimaryDownloadWorker.Join();
                }
                if (Program.SecondaryDownloadWorker != null)
                {
                    Program.SecondaryDownloadWorker.Abort();
                    Program.SecondaryDownloadWorker.Join();
                }
                this.Close();
            }

        }

        private void setStatus(string message)
        {
            lblStatus.Text = message;
        }
    }
}

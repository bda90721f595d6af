/*
 * Hosts the program's windows as MDI children. Loading this form creates and shows the map window.
 * The Directions menu reuses one directions window until it is closed, and each Export to POI
 * click opens a new export window. The public properties hand out the map, directions and progress
 * windows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MapMaker
{
    /// <summary>
    /// MDI main window. It opens the map window at start and holds the one directions window and
    /// the progress dialog that the map window creates.
    /// </summary>
    public class frmMain : Form
    {
        private MenuStrip mnuMain;
        private ToolStripMenuItem mnuDirections;
        private ToolStripMenuItem mnuExportToPOI;
        private ToolStripMenuItem mnuExit;
        /// <summary>
        /// Null until frmMain_Load runs, so MapForm returns null before the form has loaded.
        /// </summary>
        private frmMap mapForm;
        private frmDirections directionsForm;
        private frmProgress progressForm;

        private void InitializeComponent()
        {
            this.mnuMain = new MenuStrip();
            this.mnuDirections = new ToolStripMenuItem();
            this.mnuExportToPOI = new ToolStripMenuItem();
            this.mnuExit = new ToolStripMenuItem();
            this.mnuMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.Items.AddRange(new ToolStripItem[] {
            this.mnuDirections,
            this.mnuExportToPOI,
            this.mnuExit});
            this.mnuMain.Location = new Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Size = new Size(660, 24);
            this.mnuMain.TabIndex = 0;
            // 
            // mnuDirections
            // 
            this.mnuDirections.Name = "mnuDirections";
            this.mnuDirections.Text = "Directions";
            this.mnuDirections.Click += new EventHandler(this.mnuDirections_Click);
            // 
            // mnuExportToPOI
            // 
            this.mnuExportToPOI.Name = "mnuExportToPOI";
            this.mnuExportToPOI.Text = "Export to POI";
            this.mnuExportToPOI.Click += new EventHandler(this.mnuExportToPOI_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new EventHandler(this.mnuExit_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(660, 700);
            this.Controls.Add(this.mnuMain);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.mnuMain;
            this.Name = "frmMain";
            this.Text = "Map Maker";
            this.Load += new EventHandler(this.frmMain_Load);
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmMain()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the map window.
        /// </summary>
        public frmMap MapForm
        {
            get { return mapForm; }
        }

        /// <summary>
        /// Gets the directions window, making a new one when there is none or the last was closed.
        /// </summary>
        public frmDirections DirectionsForm
        {
            get
            {
                // Closing a child window shown with Show disposes it, so a closed window is
                // replaced rather than shown again.
                if (directionsForm == null || directionsForm.IsDisposed)
                {
                    directionsForm = new frmDirections();
                    directionsForm.MdiParent = this;
                }
                return directionsForm;
            }
        }

        /// <summary>
        /// Gets or sets the progress dialog of the running download.
        /// </summary>
        public frmProgress ProgressForm
        {
            get { return progressForm; }
            set { progressForm = value; }
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            mapForm = new frmMap();
            mapForm.MdiParent = this;
            mapForm.Show();
        }

        private void mnuDirections_Click(object sender, EventArgs e)
        {
            DirectionsForm.Show();
        }

        private void mnuExportToPOI_Click(object sender, EventArgs e)
        {
            // A new instance on every click, so several export windows can be open at once.
            frmExportToPOI exportForm = new frmExportToPOI();
            exportForm.MdiParent = this;
            exportForm.Show();
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            // Closing the MDI parent also closes every child window it holds.
            this.Close();
        }
    }
}

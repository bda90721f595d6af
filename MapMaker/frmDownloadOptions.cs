/*
 * Collects a map name and save folder for a tile download, and lets the user preview tiles and
 * choose zoom levels beforehand. The constructor stores the map centre pixel, level of detail and
 * map type, and the tile and zoom buttons open frmSelectTiles and frmSelectZoom around those
 * values. The tile preview is built on a BackgroundWorker while a modal frmProgress is shown, and
 * a static preview event drives its bar. Download writes the name and folder into the given tile
 * access object and closes with DialogResult.OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MapMaker.VirtualEarth;

namespace MapMaker
{
    public class frmDownloadOptions : Form
    {
        private IContainer components;
        private Label lblName;
        private Label lblFolder;
        private TextBox txtName;
        private Label lblSaveDirectory;
        private Button btnZoom;
        private Button btnTiles;
        private Button btnDownload;
        private Button btnBrowse;
        private FolderBrowserDialog dlgBrowse;
        /// <summary>
        /// Set only by a confirmed folder dialog, so it stays null until then and Download refuses
        /// to proceed.
        /// </summary>
        private string saveDirectory;
        private VirtualEarthTileAccess tileAccess;
        private int centerPixelX;
        private int centerPixelY;
        private int levelOfDetail;
        private VirtualEarthTileAccess.MapType mapType;

        /// <summary>
        /// Filled on the worker thread by getPreview and read on the UI thread after the progress
        /// dialog closes; null means no preview has been built yet or the last attempt threw.
        /// </summary>
        public Queue PreviewList;
        public bool PreviewLoaded = false;
        private frmProgress progressForm;
        private frmSelectTiles selectTile;
        private frmSelectZoom selectZoom;

        private delegate void addPreviewImageDelegate(PictureBox image);
        private delegate void previewCompleteDelegate();

        #region Windows Form Designer generated code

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
            this.lblName = new Label();
            this.lblFolder = new Label();
            this.txtName = new TextBox();
            this.lblSaveDirectory = new Label();
            this.btnZoom = new Button();
            this.btnTiles = new Button();
            this.btnDownload = new Button();
            this.btnBrowse = new Button();
            this.dlgBrowse = new FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new Point(7, 9);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(59, 13);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Map Name";
            // 
            // lblFolder
            // 
            this.lblFolder.AutoSize = true;
            this.lblFolder.Location = new Point(7, 35);
            this.lblFolder.Name = "lblFolder";
            this.lblFolder.Size = new Size(64, 13);
            this.lblFolder.TabIndex = 1;
            this.lblFolder.Text = "Save Folder";
            // 
            // txtName
            // 
            this.txtName.Location = new Point(77, 6);
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(329, 20);
            this.txtName.TabIndex = 2;
            // 
            // lblSaveDirectory
            // 
            this.lblSaveDirectory.AutoEllipsis = true;
            this.lblSaveDirectory.BorderStyle = BorderStyle.Fixed3D;
            this.lblSaveDirectory.Location = new Point(77, 35);
            this.lblSaveDirectory.Name = "lblSaveDirectory";
            this.lblSaveDirectory.Size = new Size(239, 20);
            this.lblSaveDirectory.TabIndex = 3;
            // 
            // btnZoom
            // 
            this.btnZoom.Location = new Point(213, 61);
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new Size(84, 23);
            this.btnZoom.TabIndex = 4;
            this.btnZoom.Text = "Select Zoom";
            this.btnZoom.UseVisualStyleBackColor = true;
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnTiles
            // 
            this.btnTiles.Location = new Point(77, 61);
            this.btnTiles.Name = "btnTiles";
            this.btnTiles.Size = new Size(130, 23);
            this.btnTiles.TabIndex = 5;
            this.btnTiles.Text = "Preview && Select Tiles";
            this.btnTiles.UseVisualStyleBackColor = true;
            this.btnTiles.Click += new System.EventHandler(this.btnTiles_Click);
            // 
            // btnDownload
            // 
            this.btnDownload.Location = new Point(322, 61);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new Size(84, 23);
            this.btnDownload.TabIndex = 6;
            this.btnDownload.Text = "Download";
            this.btnDownload.UseVisualStyleBackColor = true;
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new Point(322, 32);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(84, 23);
            this.btnBrowse.TabIndex = 7;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // frmDownloadOptions
            // 
            this.AcceptButton = this.btnDownload;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(414, 91);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.btnTiles);
            this.Controls.Add(this.btnZoom);
            this.Controls.Add(this.lblSaveDirectory);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblFolder);
            this.Controls.Add(this.lblName);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDownloadOptions";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Download Options";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public frmDownloadOptions(VirtualEarthTileAccess tileAccess, int centerPixelX, int centerPixelY, int levelOfDetail,
                                VirtualEarthTileAccess.MapType mapType)
        {
            this.InitializeComponent();
            this.tileAccess = tileAccess;
            this.centerPixelX = centerPixelX;
            this.centerPixelY = centerPixelY;
            this.levelOfDetail = levelOfDetail;
            this.mapType = mapType;
        }

        //Form Control Events//

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // Only an OK result replaces the folder, so cancelling the dialog keeps any earlier
            // choice.
            DialogResult result = dlgBrowse.ShowDialog(this);

            if (result == DialogResult.OK)
            {
                saveDirectory = dlgBrowse.SelectedPath;
                lblSaveDirectory.Text = dlgBrowse.SelectedPath;
            }
        }

        /// <summary>
        /// Both checks run before anything is changed, so an empty name and an empty folder are
        /// flagged red together, and the tile access object is only updated once both pass.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            bool blnError = false;
            //Check validity of fields and set flag if improper
            if (String.IsNullOrEmpty(txtName.Text))
            {
                lblName.ForeColor = Color.Red;
                blnError = true;
            }

            if (String.IsNullOrEmpty(saveDirectory))
            {
                lblFolder.ForeColor = Color.Red;
                blnError = true;
            }

            //Populate tileAccess settings and return OK dialog result to parent if no errors encountered.
            if (!blnError)
            {
                tileAccess.SaveDirectory = saveDirectory;
                tileAccess.MapName = txtName.Text;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void btnTiles_Click(object sender, EventArgs e)
        {
            // The preview is built at most once per form; later clicks go straight to tile
            // selection with the existing queue.
            if (PreviewList == null)
            {
                //Run a background worker to allow drawing of progress callbacks on form.
                BackgroundWorker worker = new BackgroundWorker();

                worker.DoWork += new DoWorkEventHandler(getPreview);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(previewComplete);
                // The event is static, so this handler is taken off again once the preview is
                // complete, before this form and its progress dialog are gone.
                VirtualEarthTileAccess.GotPreviewImage += new VirtualEarthTileAccess.GotFileHandler(TileAccess_GotPreviewImage);

                progressForm = new frmProgress();

                // Cancel is disabled here because its handler stops the Program worker threads,
                // and this BackgroundWorker is none of them.
                progressForm.btnCancel.Enabled = false;
                progressForm.LowerBound = 0;
                // The maximum is the expected preview count, so the counts reported through
                // TileAccess_GotPreviewImage fit the bar's range.
                progressForm.UpperBound = VirtualEarthTileAccess.GetTilePreviewCount(centerPixelX, centerPixelY, levelOfDetail);
                progressForm.Status = "Generating preview...";

                // The worker starts before the modal dialog opens, and ShowDialog then blocks this
                // handler until previewComplete closes the dialog.
                worker.RunWorkerAsync();

                progressForm.ShowDialog(this);
                VirtualEarthTileAccess.GotPreviewImage -= new VirtualEarthTileAccess.GotFileHandler(TileAccess_GotPreviewImage);
               
            }

            // A failed preview leaves no list, and no tiles are offered.
            if (this.PreviewList == null)
                return;

            //Spawn form and continue.
            selectTile = new frmSelectTiles(this.PreviewList);
            selectTile.Owner = this;
            selectTile.ShowDialog(this);




        }

        /// <summary>
        /// Raised on the worker thread; SetProgress moves the update onto the UI thread.
        /// </summary>
        private void TileAccess_GotPreviewImage(int numCompleted)
        {
            progressForm.SetProgress(numCompleted);
        }

        /// <summary>
        /// Runs on the UI thread once getPreview returns or throws, and closing the progress form
        /// ends the ShowDialog wait in btnTiles_Click. After an exception PreviewList stays null
        /// and only the message is shown.
        /// </summary>
        private void previewComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            progressForm.Close();
            if (e.Error != null)
                MessageBox.Show(e.Error.Message);
        }

        private void getPreview(object sender, DoWorkEventArgs e)
        {
            // Uses the shared Program.TileAccess instance, not the tileAccess field passed to the
            // constructor.
            PreviewList = Program.TileAccess.GetTilePreviewList(this.centerPixelX, this.centerPixelY, this.levelOfDetail, this.mapType, true);
        }

        /// <summary>
        /// Disposes the child dialogs, empties and drops the preview queue, then forces a
        /// collection and disposes the form. Clearing also empties the queue seen by
        /// frmSelectTiles, which was given the same reference.
        /// </summary>
        private void frmDownloadOptions_OnFormClosing(object sender, CancelEventArgs e)
        {
            if (selectTile != null)
            {
                selectTile.Dispose();
            }

            if (progressForm != null)
            {
                progressForm.Dispose();
            }

            if (PreviewList != null)
            {
                PreviewList.Clear();
            }

            PreviewList = null;

            GC.Collect();
            base.Dispose();
        }

        private void btnZoom_Click(object sender, EventArgs e)
        {
            // frmSelectZoom edits Program.TileAccess.ZoomExceptions directly, so nothing is read
            // back after it closes.
            selectZoom = new frmSelectZoom(levelOfDetail);
            selectZoom.Owner = this;
            selectZoom.ShowDialog();
        }

    }
}

namespace MapMaker
{
    partial class frmExportToPOI
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.lblPOIName = new System.Windows.Forms.Label();
            this.txtPOIName = new System.Windows.Forms.TextBox();
            this.lblFolder = new System.Windows.Forms.Label();
            this.lblSaveFolder = new System.Windows.Forms.Label();
            this.dlgBrowse = new System.Windows.Forms.FolderBrowserDialog();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPOIName
            // 
            this.lblPOIName.AutoSize = true;
            this.lblPOIName.Location = new System.Drawing.Point(12, 9);
            this.lblPOIName.Name = "lblPOIName";
            this.lblPOIName.Size = new System.Drawing.Size(56, 13);
            this.lblPOIName.TabIndex = 0;
            this.lblPOIName.Text = "POI Name";
            // 
            // txtPOIName
            // 
            this.txtPOIName.Location = new System.Drawing.Point(88, 6);
            this.txtPOIName.Name = "txtPOIName";
            this.txtPOIName.Size = new System.Drawing.Size(175, 20);
            this.txtPOIName.TabIndex = 1;
            // 
            // lblFolder
            // 
            this.lblFolder.AutoSize = true;
            this.lblFolder.Location = new System.Drawing.Point(12, 32);
            this.lblFolder.Name = "lblFolder";
            this.lblFolder.Size = new System.Drawing.Size(64, 13);
            this.lblFolder.TabIndex = 2;
            this.lblFolder.Text = "Save Folder";
            // 
            // lblSaveFolder
            // 
            this.lblSaveFolder.AutoEllipsis = true;
            this.lblSaveFolder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSaveFolder.Location = new System.Drawing.Point(88, 32);
            this.lblSaveFolder.Name = "lblSaveFolder";
            this.lblSaveFolder.Size = new System.Drawing.Size(175, 19);
            this.lblSaveFolder.TabIndex = 3;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(88, 54);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 4;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(188, 54);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // frmExportToPOI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(277, 83);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.lblSaveFolder);
            this.Controls.Add(this.lblFolder);
            this.Controls.Add(this.txtPOIName);
            this.Controls.Add(this.lblPOIName);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmExportToPOI";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Export to Point Of Interest File";
            this.Load += new System.EventHandler(this.frmExportToPOI_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblPOIName;
        private System.Windows.Forms.TextBox txtPOIName;
        private System.Windows.Forms.Label lblFolder;
        private System.Windows.Forms.Label lblSaveFolder;
        private System.Windows.Forms.FolderBrowserDialog dlgBrowse;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnSave;
    }
}

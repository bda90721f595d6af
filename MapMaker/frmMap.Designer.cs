namespace MapMaker
{
    partial class frmMap
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMap));
            this.panel1 = new System.Windows.Forms.Panel();
            this.webMapBrowser = new System.Windows.Forms.WebBrowser();
            this.tbaMapTools = new System.Windows.Forms.ToolStrip();
            this.cboViewType = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.tsbSaveMap = new System.Windows.Forms.ToolStripButton();
            this.panToolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.panel1.SuspendLayout();
            this.tbaMapTools.SuspendLayout();
            this.panToolStripContainer.ContentPanel.SuspendLayout();
            this.panToolStripContainer.TopToolStripPanel.SuspendLayout();
            this.panToolStripContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.webMapBrowser);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(634, 614);
            this.panel1.TabIndex = 0;
            // 
            // webMapBrowser
            // 
            this.webMapBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webMapBrowser.Location = new System.Drawing.Point(0, 0);
            this.webMapBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webMapBrowser.Name = "webMapBrowser";
            this.webMapBrowser.ScrollBarsEnabled = false;
            this.webMapBrowser.Size = new System.Drawing.Size(634, 614);
            this.webMapBrowser.TabIndex = 0;
            this.webMapBrowser.WebBrowserShortcutsEnabled = false;
            // 
            // tbaMapTools
            // 
            this.tbaMapTools.Dock = System.Windows.Forms.DockStyle.None;
            this.tbaMapTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cboViewType,
            this.toolStripSeparator,
            this.tsbSaveMap});
            this.tbaMapTools.Location = new System.Drawing.Point(3, 0);
            this.tbaMapTools.Name = "tbaMapTools";
            this.tbaMapTools.Size = new System.Drawing.Size(249, 25);
            this.tbaMapTools.TabIndex = 1;
            this.tbaMapTools.Text = "toolStrip1";
            // 
            // cboViewType
            // 
            this.cboViewType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboViewType.Items.AddRange(new object[] {
            "Road",
            "Aerial",
            "Hybrid"});
            this.cboViewType.Name = "cboViewType";
            this.cboViewType.Size = new System.Drawing.Size(121, 25);
            this.cboViewType.SelectedIndexChanged += new System.EventHandler(this.cboViewType_OnSelectedIndexChanged);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbSaveMap
            // 
            this.tsbSaveMap.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveMap.Image")));
            this.tsbSaveMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveMap.Name = "tsbSaveMap";
            this.tsbSaveMap.Size = new System.Drawing.Size(108, 22);
            this.tsbSaveMap.Text = "Download Map";
            this.tsbSaveMap.Click += new System.EventHandler(this.tsbSaveMap_Click);
            // 
            // panToolStripContainer
            // 
            this.panToolStripContainer.BottomToolStripPanelVisible = false;
            // 
            // panToolStripContainer.ContentPanel
            // 
            this.panToolStripContainer.ContentPanel.AutoScroll = true;
            this.panToolStripContainer.ContentPanel.Controls.Add(this.panel1);
            this.panToolStripContainer.ContentPanel.Size = new System.Drawing.Size(634, 614);
            this.panToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panToolStripContainer.LeftToolStripPanelVisible = false;
            this.panToolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.panToolStripContainer.Name = "panToolStripContainer";
            this.panToolStripContainer.RightToolStripPanelVisible = false;
            this.panToolStripContainer.Size = new System.Drawing.Size(634, 639);
            this.panToolStripContainer.TabIndex = 2;
            this.panToolStripContainer.Text = "toolStripContainer1";
            // 
            // panToolStripContainer.TopToolStripPanel
            // 
            this.panToolStripContainer.TopToolStripPanel.Controls.Add(this.tbaMapTools);
            // 
            // frmMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 639);
            this.ControlBox = false;
            this.Controls.Add(this.panToolStripContainer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMap";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Map Viewer";
            this.Load += new System.EventHandler(this.frmMap_Load);
            this.panel1.ResumeLayout(false);
            this.tbaMapTools.ResumeLayout(false);
            this.tbaMapTools.PerformLayout();
            this.panToolStripContainer.ContentPanel.ResumeLayout(false);
            this.panToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.panToolStripContainer.TopToolStripPanel.PerformLayout();
            this.panToolStripContainer.ResumeLayout(false);
            this.panToolStripContainer.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.WebBrowser webMapBrowser;
        private System.Windows.Forms.ToolStrip tbaMapTools;
        private System.Windows.Forms.ToolStripComboBox cboViewType;
        private System.Windows.Forms.ToolStripButton tsbSaveMap;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator;
        private System.Windows.Forms.ToolStripContainer panToolStripContainer;
    }
}

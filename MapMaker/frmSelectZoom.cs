/*
 * Lets the user choose which zoom levels above the current one are included, using eighteen
 * checkboxes tagged 1 to 18. Unchecked levels are kept in Program.TileAccess.ZoomExceptions, a
 * list shared with the rest of the program, which the boxes read on load and edit on every later
 * change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MapMaker
{
    public class frmSelectZoom : Form
    {
        private IContainer components = null;
        private Button btnOK;
        private CheckBox chkZoom1;
        private CheckBox chkZoom2;
        private CheckBox chkZoom3;
        private CheckBox chkZoom4;
        private CheckBox chkZoom5;
        private CheckBox chkZoom6;
        private CheckBox chkZoom7;
        private CheckBox chkZoom8;
        private CheckBox chkZoom9;
        private CheckBox chkZoom18;
        private CheckBox chkZoom10;
        private CheckBox chkZoom11;
        private CheckBox chkZoom12;
        private CheckBox chkZoom13;
        private CheckBox chkZoom14;
        private CheckBox chkZoom15;
        private CheckBox chkZoom16;
        private CheckBox chkZoom17;
        private Label lblKey;
        private int levelOfDetail;
        /// <summary>
        /// Stays false while Load sets the initial states, so those programmatic changes do not
        /// touch ZoomExceptions.
        /// </summary>
        private bool zoomLoaded = false;

        //Form initialization//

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
            this.btnOK = new Button();
            this.chkZoom1 = new CheckBox();
            this.chkZoom2 = new CheckBox();
            this.chkZoom3 = new CheckBox();
            this.chkZoom4 = new CheckBox();
            this.chkZoom5 = new CheckBox();
            this.chkZoom6 = new CheckBox();
            this.chkZoom7 = new CheckBox();
            this.chkZoom8 = new CheckBox();
            this.chkZoom9 = new CheckBox();
            this.chkZoom18 = new CheckBox();
            this.chkZoom10 = new CheckBox();
            this.chkZoom11 = new CheckBox();
            this.chkZoom12 = new CheckBox();
            this.chkZoom13 = new CheckBox();
            this.chkZoom14 = new CheckBox();
            this.chkZoom15 = new CheckBox();
            this.chkZoom16 = new CheckBox();
            this.chkZoom17 = new CheckBox();
            this.lblKey = new Label();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(23, 249);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 20;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // chkZoom1
            // 
            this.chkZoom1.AutoSize = true;
            this.chkZoom1.Location = new Point(14, 13);
            this.chkZoom1.Name = "chkZoom1";
            this.chkZoom1.Size = new Size(32, 17);
            this.chkZoom1.TabIndex = 1;
            this.chkZoom1.Tag = "1";
            this.chkZoom1.Text = "1";
            this.chkZoom1.UseVisualStyleBackColor = true;
            this.chkZoom1.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom2
            // 
            this.chkZoom2.AutoSize = true;
            this.chkZoom2.Location = new Point(13, 36);
            this.chkZoom2.Name = "chkZoom2";
            this.chkZoom2.Size = new Size(32, 17);
            this.chkZoom2.TabIndex = 2;
            this.chkZoom2.Tag = "2";
            this.chkZoom2.Text = "2";
            this.chkZoom2.UseVisualStyleBackColor = true;
            this.chkZoom2.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom3
            // 
            this.chkZoom3.AutoSize = true;
            this.chkZoom3.Location = new Point(13, 59);
            this.chkZoom3.Name = "chkZoom3";
            this.chkZoom3.Size = new Size(32, 17);
            this.chkZoom3.TabIndex = 3;
            this.chkZoom3.Tag = "3";
            this.chkZoom3.Text = "3";
            this.chkZoom3.UseVisualStyleBackColor = true;
            this.chkZoom3.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom4
            // 
            this.chkZoom4.AutoSize = true;
            this.chkZoom4.Location = new Point(13, 82);
            this.chkZoom4.Name = "chkZoom4";
            this.chkZoom4.Size = new Size(32, 17);
            this.chkZoom4.TabIndex = 4;
            this.chkZoom4.Tag = "4";
            this.chkZoom4.Text = "4";
            this.chkZoom4.UseVisualStyleBackColor = true;
            this.chkZoom4.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom5
            // 
            this.chkZoom5.AutoSize = true;
            this.chkZoom5.Location = new Point(13, 105);
            this.chkZoom5.Name = "chkZoom5";
            this.chkZoom5.Size = new Size(32, 17);
            this.chkZoom5.TabIndex = 5;
            this.chkZoom5.Tag = "5";
            this.chkZoom5.Text = "5";
            this.chkZoom5.UseVisualStyleBackColor = true;
            this.chkZoom5.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom6
            // 
            this.chkZoom6.AutoSize = true;
            this.chkZoom6.Location = new Point(13, 128);
            this.chkZoom6.Name = "chkZoom6";
            this.chkZoom6.Size = new Size(32, 17);
            this.chkZoom6.TabIndex = 6;
            this.chkZoom6.Tag = "6";
            this.chkZoom6.Text = "6";
            this.chkZoom6.UseVisualStyleBackColor = true;
            this.chkZoom6.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom7
            // 
            this.chkZoom7.AutoSize = true;
            this.chkZoom7.Location = new Point(13, 151);
            this.chkZoom7.Name = "chkZoom7";
            this.chkZoom7.Size = new Size(32, 17);
            this.chkZoom7.TabIndex = 7;
            this.chkZoom7.Tag = "7";
            this.chkZoom7.Text = "7";
            this.chkZoom7.UseVisualStyleBackColor = true;
            this.chkZoom7.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom8
            // 
            this.chkZoom8.AutoSize = true;
            this.chkZoom8.Location = new Point(14, 174);
            this.chkZoom8.Name = "chkZoom8";
            this.chkZoom8.Size = new Size(32, 17);
            this.chkZoom8.TabIndex = 8;
            this.chkZoom8.Tag = "8";
            this.chkZoom8.Text = "8";
            this.chkZoom8.UseVisualStyleBackColor = true;
            this.chkZoom8.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom9
            // 
            this.chkZoom9.AutoSize = true;
            this.chkZoom9.Location = new Point(13, 197);
            this.chkZoom9.Name = "chkZoom9";
            this.chkZoom9.Size = new Size(32, 17);
            this.chkZoom9.TabIndex = 9;
            this.chkZoom9.Tag = "9";
            this.chkZoom9.Text = "9";
            this.chkZoom9.UseVisualStyleBackColor = true;
            this.chkZoom9.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom18
            // 
            this.chkZoom18.AutoSize = true;
            this.chkZoom18.Location = new Point(72, 197);
            this.chkZoom18.Name = "chkZoom18";
            this.chkZoom18.Size = new Size(38, 17);
            this.chkZoom18.TabIndex = 10;
            this.chkZoom18.Tag = "18";
            this.chkZoom18.Text = "18";
            this.chkZoom18.UseVisualStyleBackColor = true;
            this.chkZoom18.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom10
            // 
            this.chkZoom10.AutoSize = true;
            this.chkZoom10.Location = new Point(72, 13);
            this.chkZoom10.Name = "chkZoom10";
            this.chkZoom10.Size = new Size(38, 17);
            this.chkZoom10.TabIndex = 11;
            this.chkZoom10.Tag = "10";
            this.chkZoom10.Text = "10";
            this.chkZoom10.UseVisualStyleBackColor = true;
            this.chkZoom10.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom11
            // 
            this.chkZoom11.AutoSize = true;
            this.chkZoom11.Location = new Point(72, 36);
            this.chkZoom11.Name = "chkZoom11";
            this.chkZoom11.Size = new Size(38, 17);
            this.chkZoom11.TabIndex = 12;
            this.chkZoom11.Tag = "11";
            this.chkZoom11.Text = "11";
            this.chkZoom11.UseVisualStyleBackColor = true;
            this.chkZoom11.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom12
            // 
            this.chkZoom12.AutoSize = true;
            this.chkZoom12.Location = new Point(72, 59);
            this.chkZoom12.Name = "chkZoom12";
            this.chkZoom12.Size = new Size(38, 17);
            this.chkZoom12.TabIndex = 13;
            this.chkZoom12.Tag = "12";
            this.chkZoom12.Text = "12";
            this.chkZoom12.UseVisualStyleBackColor = true;
            this.chkZoom12.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom13
            // 
            this.chkZoom13.AutoSize = true;
            this.chkZoom13.Location = new Point(72, 82);
            this.chkZoom13.Name = "chkZoom13";
            this.chkZoom13.Size = new Size(38, 17);
            this.chkZoom13.TabIndex = 14;
            this.chkZoom13.Tag = "13";
            this.chkZoom13.Text = "13";
            this.chkZoom13.UseVisualStyleBackColor = true;
            this.chkZoom13.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom14
            // 
            this.chkZoom14.AutoSize = true;
            this.chkZoom14.Location = new Point(72, 105);
            this.chkZoom14.Name = "chkZoom14";
            this.chkZoom14.Size = new Size(38, 17);
            this.chkZoom14.TabIndex = 15;
            this.chkZoom14.Tag = "14";
            this.chkZoom14.Text = "14";
            this.chkZoom14.UseVisualStyleBackColor = true;
            this.chkZoom14.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom15
            // 
            this.chkZoom15.AutoSize = true;
            this.chkZoom15.Location = new Point(72, 128);
            this.chkZoom15.Name = "chkZoom15";
            this.chkZoom15.Size = new Size(38, 17);
            this.chkZoom15.TabIndex = 16;
            this.chkZoom15.Tag = "15";
            this.chkZoom15.Text = "15";
            this.chkZoom15.UseVisualStyleBackColor = true;
            this.chkZoom15.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom16
            // 
            this.chkZoom16.AutoSize = true;
            this.chkZoom16.Location = new Point(72, 151);
            this.chkZoom16.Name = "chkZoom16";
            this.chkZoom16.Size = new Size(38, 17);
            this.chkZoom16.TabIndex = 17;
            this.chkZoom16.Tag = "16";
            this.chkZoom16.Text = "16";
            this.chkZoom16.UseVisualStyleBackColor = true;
            this.chkZoom16.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // chkZoom17
            // 
            this.chkZoom17.AutoSize = true;
            this.chkZoom17.Location = new Point(72, 174);
            this.chkZoom17.Name = "chkZoom17";
            this.chkZoom17.Size = new Size(38, 17);
            this.chkZoom17.TabIndex = 18;
            this.chkZoom17.Tag = "17";
            this.chkZoom17.Text = "17";
            this.chkZoom17.UseVisualStyleBackColor = true;
            this.chkZoom17.CheckedChanged += new System.EventHandler(this.chkZoom_CheckedChanged);
            // 
            // lblKey
            // 
            this.lblKey.Location = new Point(11, 217);
            this.lblKey.Name = "lblKey";
            this.lblKey.Size = new Size(100, 29);
            this.lblKey.TabIndex = 19;
            this.lblKey.Text = "1 = Lowest Detail 18 = Highest Detail";
            this.lblKey.TextAlign = ContentAlignment.TopCenter;
            // 
            // frmSelectZoom
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(119, 278);
            this.ControlBox = false;
            this.Controls.Add(this.lblKey);
            this.Controls.Add(this.chkZoom17);
            this.Controls.Add(this.chkZoom16);
            this.Controls.Add(this.chkZoom15);
            this.Controls.Add(this.chkZoom14);
            this.Controls.Add(this.chkZoom13);
            this.Controls.Add(this.chkZoom12);
            this.Controls.Add(this.chkZoom11);
            this.Controls.Add(this.chkZoom10);
            this.Controls.Add(this.chkZoom18);
            this.Controls.Add(this.chkZoom9);
            this.Controls.Add(this.chkZoom8);
            this.Controls.Add(this.chkZoom7);
            this.Controls.Add(this.chkZoom6);
            this.Controls.Add(this.chkZoom5);
            this.Controls.Add(this.chkZoom4);
            this.Controls.Add(this.chkZoom3);
            this.Controls.Add(this.chkZoom2);
            this.Controls.Add(this.chkZoom1);
            this.Controls.Add(this.btnOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSelectZoom";
            this.Text = "Select Zoom";
            this.Load += new System.EventHandler(this.frmSelectZoom_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public frmSelectZoom(int LevelOfDetail)
        {
            this.InitializeComponent();
            levelOfDetail = LevelOfDetail;
        }

        //Private Methods//

        private void frmSelectZoom_Load(object sender, EventArgs e)
        {
            int intZoom = 0;
            CheckBox chkBox;

            foreach (Control c in this.Controls)
            {
                // Only the zoom checkboxes carry a Tag, so the label and the OK button are skipped
                // before the cast.
                if (c.Tag != null)
                {
                    chkBox = (CheckBox)c;
                    intZoom = Int32.Parse((string)chkBox.Tag);

                    // Levels at or below the current one are locked. With levelOfDetail 12, boxes
                    // 1 to 12 are disabled, 12 is checked, 1 to 11 are unchecked, and 13 to 18 are
                    // checked unless listed in ZoomExceptions.
                    if (intZoom < (levelOfDetail + 1))
                    {
                        chkBox.Enabled = false;

                    }

                    // For whole numbers this means intZoom equals levelOfDetail, so the current
                    // level is always ticked.
                    if (intZoom >= levelOfDetail && intZoom < levelOfDetail + 1)
                    {
                        chkBox.Checked = true;
                    }
                    else if (Program.TileAccess.ZoomExceptions.Contains(intZoom) || intZoom < levelOfDetail)
                    {
                        chkBox.Checked = false;
                    }
                    else
                    {
                        chkBox.Checked = true;
                    }
                }
            }

            zoomLoaded = true;
        }

        private void chkZoom_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chkBox = (CheckBox)sender;
            int intZoom = Int32.Parse((string)chkBox.Tag);
            // Checking removes the level from ZoomExceptions and unchecking adds it; the Contains
            // tests keep each level in the list at most once.
            if (zoomLoaded)
            {
                if (chkBox.Checked && Program.TileAccess.ZoomExceptions.Contains(intZoom))
                {
                    Program.TileAccess.ZoomExceptions.Remove(intZoom);
                }

                else if (!chkBox.Checked && !Program.TileAccess.ZoomExceptions.Contains(intZoom))
                {
                    Program.TileAccess.ZoomExceptions.Add(intZoom);
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }


    }
}

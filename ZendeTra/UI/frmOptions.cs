/*
 * Options dialog with a General tab for the unit system and a GPS Settings tab for port and baud
 * rate. The constructor fills the lists from Program.SerialPorts and preselects the current
 * AppSettings values. Each selection handler then writes the change straight into AppSettings,
 * stopping Program.Gps first when the port or baud rate changes. Changes reach the file only when
 * AppSettings.Save runs.
 */
using System;
using System.Windows.Forms;

using ZendeTra.GPS;


namespace ZendeTra.UI
{
    public class frmOptions : Form
    {
        #region Private Members
        private System.ComponentModel.IContainer components;
        private TabControl tabOptions;
        private TabPage tabGenSettings;
        private TabPage tabGpsSettings;
        private Label lblPort;
        private ComboBox cboBaudRate;
        private ComboBox cboPort;
        private Label lblGpsTitle;
        private Label lblBaudRate;
        private Label lblGeneralTitle;
        private ComboBox cboUnit;
        private Label lblUnit;
        #endregion

        #region Form Tab Controls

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
            this.tabOptions = new System.Windows.Forms.TabControl();
            this.tabGenSettings = new System.Windows.Forms.TabPage();
            this.tabGpsSettings = new System.Windows.Forms.TabPage();
            this.cboBaudRate = new System.Windows.Forms.ComboBox();
            this.cboPort = new System.Windows.Forms.ComboBox();
            this.lblGpsTitle = new System.Windows.Forms.Label();
            this.lblBaudRate = new System.Windows.Forms.Label();
            this.lblPort = new System.Windows.Forms.Label();
            this.lblGeneralTitle = new System.Windows.Forms.Label();
            this.cboUnit = new System.Windows.Forms.ComboBox();
            this.lblUnit = new System.Windows.Forms.Label();
            this.tabOptions.SuspendLayout();
            this.tabGenSettings.SuspendLayout();
            this.tabGpsSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabOptions
            // 
            this.tabOptions.Controls.Add(this.tabGenSettings);
            this.tabOptions.Controls.Add(this.tabGpsSettings);
            this.tabOptions.Location = new System.Drawing.Point(0, 0);
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.SelectedIndex = 0;
            this.tabOptions.Size = new System.Drawing.Size(240, 294);
            this.tabOptions.TabIndex = 0;
            // 
            // tabGenSettings
            // 
            this.tabGenSettings.Controls.Add(this.cboUnit);
            this.tabGenSettings.Controls.Add(this.lblUnit);
            this.tabGenSettings.Controls.Add(this.lblGeneralTitle);
            this.tabGenSettings.Location = new System.Drawing.Point(0, 0);
            this.tabGenSettings.Name = "tabGenSettings";
            this.tabGenSettings.Size = new System.Drawing.Size(240, 271);
            this.tabGenSettings.Text = "General";
            // 
            // tabGpsSettings
            // 
            this.tabGpsSettings.Controls.Add(this.cboBaudRate);
            this.tabGpsSettings.Controls.Add(this.cboPort);
            this.tabGpsSettings.Controls.Add(this.lblGpsTitle);
            this.tabGpsSettings.Controls.Add(this.lblBaudRate);
            this.tabGpsSettings.Controls.Add(this.lblPort);
            this.tabGpsSettings.Location = new System.Drawing.Point(0, 0);
            this.tabGpsSettings.Name = "tabGpsSettings";
            this.tabGpsSettings.Size = new System.Drawing.Size(240, 271);
            this.tabGpsSettings.Text = "GPS Settings";
            // 
            // cboBaudRate
            // 
            this.cboBaudRate.Items.Add("2400");
            this.cboBaudRate.Items.Add("4800");
            this.cboBaudRate.Items.Add("9600");
            this.cboBaudRate.Items.Add("19200");
            this.cboBaudRate.Items.Add("38400");
            this.cboBaudRate.Items.Add("57600");
            this.cboBaudRate.Items.Add("115200");
            this.cboBaudRate.Location = new System.Drawing.Point(91, 70);
            this.cboBaudRate.Name = "cboBaudRate";
            this.cboBaudRate.Size = new System.Drawing.Size(141, 22);
            this.cboBaudRate.TabIndex = 5;
            this.cboBaudRate.SelectedIndexChanged += new System.EventHandler(this.cboBaudRate_SelectedIndexChanged);
            // 
            // cboPort
            // 
            this.cboPort.Location = new System.Drawing.Point(91, 42);
            this.cboPort.Name = "cboPort";
            this.cboPort.Size = new System.Drawing.Size(141, 22);
            this.cboPort.TabIndex = 4;
            this.cboPort.SelectedIndexChanged += new System.EventHandler(this.cboPort_SelectedIndexChanged);
            // 
            // lblGpsTitle
            // 
            this.lblGpsTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.lblGpsTitle.Location = new System.Drawing.Point(3, 4);
            this.lblGpsTitle.Name = "lblGpsTitle";
            this.lblGpsTitle.Size = new System.Drawing.Size(233, 20);
            this.lblGpsTitle.Text = "GPS Receiver Settings";
            // 
            // lblBaudRate
            // 
            this.lblBaudRate.Location = new System.Drawing.Point(3, 72);
            this.lblBaudRate.Name = "lblBaudRate";
            this.lblBaudRate.Size = new System.Drawing.Size(82, 20);
            this.lblBaudRate.Text = "Baud Rate:";
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(3, 44);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(82, 20);
            this.lblPort.Text = "COM Port:";
            // 
            // lblGeneralTitle
            // 
            this.lblGeneralTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.lblGeneralTitle.Location = new System.Drawing.Point(4, 4);
            this.lblGeneralTitle.Name = "lblGeneralTitle";
            this.lblGeneralTitle.Size = new System.Drawing.Size(233, 20);
            this.lblGeneralTitle.Text = "General Settings";
            // 
            // cboUnit
            // 
            this.cboUnit.Items.Add("English");
            this.cboUnit.Items.Add("Metric");
            this.cboUnit.Location = new System.Drawing.Point(91, 42);
            this.cboUnit.Name = "cboUnit";
            this.cboUnit.Size = new System.Drawing.Size(141, 22);
            this.cboUnit.TabIndex = 8;
            this.cboUnit.SelectedIndexChanged += new System.EventHandler(this.cboUnit_SelectedIndexChanged);
            // 
            // lblUnit
            // 
            this.lblUnit.Location = new System.Drawing.Point(3, 44);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new System.Drawing.Size(82, 20);
            this.lblUnit.Text = "Unit System:";
            // 
            // frmOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.tabOptions);
            this.MinimizeBox = false;
            this.Name = "frmOptions";
            this.tabOptions.ResumeLayout(false);
            this.tabGenSettings.ResumeLayout(false);
            this.tabGpsSettings.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Public Methods
        public frmOptions()
        {
            // InitializeComponent wires the SelectedIndexChanged handlers, so the preselections
            // below already fire them. The port and baud handlers compare with the stored value
            // first and do nothing, and the unit handler writes back the same value.
            InitializeComponent();
            this.Text = Program.Name;

            try
            {
                #region General Settings
                if(!(Program.SerialPorts == null))
                {
                    foreach (String port in Program.SerialPorts)
                    {
                        cboPort.Items.Add(port);
                        if (port == AppSettings.GpsPort)
                        {
                            cboPort.SelectedItem = port;
                        }
                    }
                }

                // A baud rate of 0 means none is stored, so the list is left without a selection.
                if (AppSettings.GpsBaudRate > 0)
                {
                    cboBaudRate.SelectedItem = AppSettings.GpsBaudRate.ToString();
                }

                if (AppSettings.UnitSystem == UnitSystem.English)
                {
                    this.cboUnit.SelectedItem = "English";
                }
                else if (AppSettings.UnitSystem == UnitSystem.Metric)
                {
                    this.cboUnit.SelectedItem = "Metric";
                }
                #endregion
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }
        #endregion

        #region Event Handlers!
        /// <summary>
        /// The enum value is used directly as the tab index, in the order the pages were added: 0
        /// is General and 1 is GPS Settings.
        /// </summary>
        public void ShowDialog(OptionsTab tab)
        {
            this.tabOptions.SelectedIndex = (int)tab;
            base.ShowDialog();
        }

        private void cboPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedItem is null when nothing is chosen; the resulting
                // NullReferenceException is caught and shown.
                if (AppSettings.GpsPort != this.cboPort.SelectedItem.ToString())
                {
                    if (Program.Gps != null)
                    {
                        // Any running GPS is stopped before the new value is stored, and this
                        // handler does not restart it.
                        Program.Gps.StopGps();
                    }

                    AppSettings.GpsPort = this.cboPort.SelectedItem.ToString();
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }

        private void cboBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The items are fixed numeric strings, so Parse succeeds for any listed choice.
                int baudRate = int.Parse(this.cboBaudRate.SelectedItem.ToString());
                if (AppSettings.GpsBaudRate != baudRate)
                {
                    if (Program.Gps != null)
                    {
                        Program.Gps.StopGps();
                    }

                    AppSettings.GpsBaudRate = baudRate;
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }

        private void cboUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Matching the lower-cased item text mirrors the strings that AppSettings stores.
                if (this.cboUnit.SelectedItem.ToString().ToLower().Equals("metric"))
                {
                    AppSettings.UnitSystem = UnitSystem.Metric;
                }
                else if (this.cboUnit.SelectedItem.ToString().ToLower().Equals("english"))
                {
                    AppSettings.UnitSystem = UnitSystem.English;
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
        }
        #endregion
    }
}

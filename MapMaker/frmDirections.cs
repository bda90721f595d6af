/*
 * Sends the start, end, unit and route type to the main window's map form and shows the result
 * when it arrives through the Route, TotalDistance and TotalTime setters. These setters format
 * their text with DistanceUnit, which reads the unit box at that moment. So the unit shown follows
 * the current choice, even if it was changed after the request was sent.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace MapMaker
{
    /// <summary>
    /// Asks the map page for a route between two addresses and shows the steps and totals it
    /// hands back. The POI export reads the route and its distance unit from here.
    /// </summary>
    public class frmDirections : Form
    {
        private Label lblStart;
        private TextBox txtStart;
        private Label lblEnd;
        private TextBox txtEnd;
        private Label lblUnit;
        private ComboBox cboUnit;
        private Label lblRouteType;
        private ComboBox cboRouteType;
        private Button btnGetDirections;
        private ListBox lstRoute;
        private Label lblTotalDistance;
        private Label lblTotalTime;

        // rows of latitude, longitude, distance or "null", and text
        ArrayList route;
        string totalDistance;
        string totalTime;

        private void InitializeComponent()
        {
            this.lblStart = new Label();
            this.txtStart = new TextBox();
            this.lblEnd = new Label();
            this.txtEnd = new TextBox();
            this.lblUnit = new Label();
            this.cboUnit = new ComboBox();
            this.lblRouteType = new Label();
            this.cboRouteType = new ComboBox();
            this.btnGetDirections = new Button();
            this.lstRoute = new ListBox();
            this.lblTotalDistance = new Label();
            this.lblTotalTime = new Label();
            this.SuspendLayout();
            // 
            // lblStart
            // 
            this.lblStart.AutoSize = true;
            this.lblStart.Location = new Point(7, 9);
            this.lblStart.Name = "lblStart";
            this.lblStart.Text = "Start";
            // 
            // txtStart
            // 
            this.txtStart.Location = new Point(77, 6);
            this.txtStart.Name = "txtStart";
            this.txtStart.Size = new Size(329, 20);
            this.txtStart.TabIndex = 0;
            // 
            // lblEnd
            // 
            this.lblEnd.AutoSize = true;
            this.lblEnd.Location = new Point(7, 35);
            this.lblEnd.Name = "lblEnd";
            this.lblEnd.Text = "End";
            // 
            // txtEnd
            // 
            this.txtEnd.Location = new Point(77, 32);
            this.txtEnd.Name = "txtEnd";
            this.txtEnd.Size = new Size(329, 20);
            this.txtEnd.TabIndex = 1;
            // 
            // lblUnit
            // 
            this.lblUnit.AutoSize = true;
            this.lblUnit.Location = new Point(7, 61);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Text = "Distance";
            // 
            // cboUnit
            // 
            this.cboUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboUnit.Items.AddRange(new object[] {
            "Miles",
            "Kilometers"});
            this.cboUnit.Location = new Point(77, 58);
            this.cboUnit.Name = "cboUnit";
            this.cboUnit.Size = new Size(100, 21);
            this.cboUnit.TabIndex = 2;
            // 
            // lblRouteType
            // 
            this.lblRouteType.AutoSize = true;
            this.lblRouteType.Location = new Point(190, 61);
            this.lblRouteType.Name = "lblRouteType";
            this.lblRouteType.Text = "Route";
            // 
            // cboRouteType
            // 
            this.cboRouteType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboRouteType.Items.AddRange(new object[] {
            "Quickest",
            "Shortest"});
            this.cboRouteType.Location = new Point(232, 58);
            this.cboRouteType.Name = "cboRouteType";
            this.cboRouteType.Size = new Size(84, 21);
            this.cboRouteType.TabIndex = 3;
            // 
            // btnGetDirections
            // 
            this.btnGetDirections.Location = new Point(322, 57);
            this.btnGetDirections.Name = "btnGetDirections";
            this.btnGetDirections.Size = new Size(84, 23);
            this.btnGetDirections.TabIndex = 4;
            this.btnGetDirections.Text = "Get Directions";
            this.btnGetDirections.UseVisualStyleBackColor = true;
            this.btnGetDirections.Click += new EventHandler(this.btnGetDirections_Click);
            // 
            // lstRoute
            // 
            this.lstRoute.Location = new Point(10, 86);
            this.lstRoute.Name = "lstRoute";
            this.lstRoute.Size = new Size(396, 212);
            this.lstRoute.TabIndex = 5;
            // 
            // lblTotalDistance
            // 
            this.lblTotalDistance.AutoSize = true;
            this.lblTotalDistance.Location = new Point(7, 304);
            this.lblTotalDistance.Name = "lblTotalDistance";
            // 
            // lblTotalTime
            // 
            this.lblTotalTime.AutoSize = true;
            this.lblTotalTime.Location = new Point(210, 304);
            this.lblTotalTime.Name = "lblTotalTime";
            // 
            // frmDirections
            // 
            this.AcceptButton = this.btnGetDirections;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(414, 326);
            this.Controls.Add(this.lblStart);
            this.Controls.Add(this.txtStart);
            this.Controls.Add(this.lblEnd);
            this.Controls.Add(this.txtEnd);
            this.Controls.Add(this.lblUnit);
            this.Controls.Add(this.cboUnit);
            this.Controls.Add(this.lblRouteType);
            this.Controls.Add(this.cboRouteType);
            this.Controls.Add(this.btnGetDirections);
            this.Controls.Add(this.lstRoute);
            this.Controls.Add(this.lblTotalDistance);
            this.Controls.Add(this.lblTotalTime);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmDirections";
            this.ShowIcon = false;
            this.Text = "Directions";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmDirections()
        {
            this.InitializeComponent();
            // Both boxes are drop-down lists, so choosing index 0 here (Miles, Quickest) keeps
            // SelectedItem from being null when the click handler calls ToString on it.
            cboUnit.SelectedIndex = 0;
            cboRouteType.SelectedIndex = 0;
        }

        /// <summary>
        /// Gets or sets the route, and lists its steps.
        /// </summary>
        public ArrayList Route
        {
            get { return route; }
            set
            {
                route = value;
                lstRoute.Items.Clear();
                // Each row needs at least four entries: index 2 is the distance and index 3 the
                // text. A null route throws here, after the field has already been set.
                foreach (string[] row in route)
                {
                    // The first step has no distance; the page sends "null" for it.
                    if (!string.IsNullOrEmpty(row[2]) && !row[2].ToLower().Equals("null"))
                        lstRoute.Items.Add(row[3] + " (" + row[2] + " " + DistanceUnit + ")");
                    else
                        lstRoute.Items.Add(row[3]);
                }
            }
        }

        /// <summary>
        /// Gets or sets the route's total distance.
        /// </summary>
        public string TotalDistance
        {
            get { return totalDistance; }
            set
            {
                totalDistance = value;
                // The unit is appended here, so the distance value is expected to arrive as a bare
                // number.
                lblTotalDistance.Text = "Total Distance: " + value + " " + DistanceUnit;
            }
        }

        /// <summary>
        /// Gets or sets the route's total time.
        /// </summary>
        public string TotalTime
        {
            get { return totalTime; }
            set
            {
                totalTime = value;
                lblTotalTime.Text = "Total Time: " + value;
            }
        }

        /// <summary>
        /// Gets the text written after a distance: "km" or "mi" after the unit chosen.
        /// </summary>
        public string DistanceUnit
        {
            // Index 0 and also -1 (nothing chosen) both give "mi"; only index 1 gives "km".
            get { return cboUnit.SelectedIndex == 1 ? "km" : "mi"; }
        }

        /// <summary>
        /// The form must be an MDI child of frmMain. Nothing is returned here; the page reports
        /// back later through the setters.
        /// </summary>
        private void btnGetDirections_Click(object sender, EventArgs e)
        {
            ((frmMain)MdiParent).MapForm.GetDirections(txtStart.Text, txtEnd.Text, cboUnit.SelectedItem.ToString(), cboRouteType.SelectedItem.ToString());
        }
    }
}

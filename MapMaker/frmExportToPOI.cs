/*
 * Writes the route held by the main form's directions window to a comma-separated waypoint file in
 * a folder the user picks. Browse stores the chosen folder in savePath, and Save checks that
 * folder and the name, turning each missing one's label red. It then writes four header lines and
 * one line per route row, each row being a string array of at least four fields. parentForm is
 * only set on Load from MdiParent, so the form must be shown as an MDI child of frmMain before
 * Save is used.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace MapMaker
{
    public partial class frmExportToPOI : Form
    {
        frmMain parentForm;

        string savePath;
        ArrayList route;
        string fileName;

        public frmExportToPOI()
        {
           InitializeComponent();
        }

        private void frmExportToPOI_Load(object sender, System.EventArgs e)
        {
            parentForm = (frmMain)MdiParent;
        }

        private void btnBrowse_Click(object sender, System.EventArgs e)
        {
            DialogResult result = dlgBrowse.ShowDialog(parentForm);

            if (result == DialogResult.OK)
            {
                savePath = dlgBrowse.SelectedPath;
                this.lblSaveFolder.Text = savePath;
            }
        }

        private void saveFile()
        {
            bool error = false;
            StreamWriter writer = null;

            try
            {
                if (string.IsNullOrEmpty(savePath)) { 
                    lblFolder.ForeColor = Color.Red;
                    error = true;
                }
                if (string.IsNullOrEmpty(txtPOIName.Text.Trim()))
                {
                    lblPOIName.ForeColor = Color.Red;
                    error = true;
                }

                if (!error)
                {
                    fileName = txtPOIName.Text;

                    // A leading underscore is forced but no extension is added, e.g. "Home" is
                    // saved as "_Home".
                    if (!fileName.StartsWith("_"))
                    {
                        fileName = "_" + fileName;
                    }

                    route = parentForm.DirectionsForm.Route;
                    string distUnit = parentForm.DirectionsForm.DistanceUnit;
                    string[] row = null;
                    string text = null;

                    // false overwrites any existing file of that name.
                    writer = new StreamWriter(Path.Combine(savePath, fileName), false);

                    writer.WriteLine("#");
                    writer.WriteLine("!WAYPOINT");
                    writer.WriteLine("#");
                    writer.WriteLine("!IMAGE:circle.png,");

                    // The first row never gets a distance. An empty route throws here; the catch
                    // shows the message and the window still closes.
                    row = (string[])route[0];
                    // Commas inside the description become semicolons so each line keeps its field
                    // count, e.g. "Left, then right" becomes "Left; then right".
                    text = row[0] + "," + row[1] + ",," + row[3].Replace(",", ";") + ",";
                    writer.WriteLine(text);

                    // write out parsed directions to file
                    for (int i = 1; i < route.Count; i++)
                    {
                        row = (string[])route[i];
                        text = row[0] + "," + row[1] + ",";

                        // The distance field is filled only when row[2] is non-empty and not the
                        // text "null". The unit is appended with no space, e.g. "0.5" and "mi"
                        // give "GO 0.5mi".
                        if (!string.IsNullOrEmpty(row[2]) && !row[2].ToLower().Equals("null"))
                        {
                            text += "GO " + row[2] + distUnit;
                        }

                        text += "," + row[3].Replace(",", ";") + ",";
                        writer.WriteLine(text);
                    }
                    MessageBox.Show(MdiParent, "Saved POI File Successfully", "Save Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Closing here also flushes any lines already written when an exception is thrown.
                if (writer != null)
                {
                    writer.Close();
                }
            }

            // Reached after a save or a caught exception; a validation failure keeps the window open
            // with its red labels.
            if (!error)
                this.Close();
        }

        private void btnSave_Click(object sender, System.EventArgs e)
        {
            saveFile();
        }
    }
}

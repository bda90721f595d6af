using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using MapMaker.VirtualEarth;

namespace MapMaker
{
    /// <summary>
    /// Shows the preview tiles where the preview placed them. A click on one drops its tile from
    /// Program.TileAccess.TilesToDownload and crosses it out; a second click takes it back. The
    /// boxes keep their marks, so opening the form again shows the same choice.
    /// </summary>
    public class frmSelectTiles : Form
    {
        private Panel panTiles;
        private Button btnOK;
        // a red cross drawn over the tiles that are dropped
        private static Bitmap droppedMark = createDroppedMark();

        private void InitializeComponent()
        {
            this.panTiles = new Panel();
            this.btnOK = new Button();
            this.SuspendLayout();
            // 
            // panTiles
            // 
            this.panTiles.AutoScroll = true;
            this.panTiles.Location = new Point(0, 0);
            this.panTiles.Name = "panTiles";
            this.panTiles.Size = new Size(580, 580);
            this.panTiles.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(248, 586);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(84, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // frmSelectTiles
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(580, 615);
            this.Controls.Add(this.panTiles);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSelectTiles";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Select Tiles";
            this.ResumeLayout(false);
        }

        public frmSelectTiles(Queue previewList)
        {
            this.InitializeComponent();

            // The queue is only read, not emptied, so the same boxes can be shown again. The
            // handler is static, so a box shown before keeps a single one.
            foreach (PictureBox pictureBox in previewList)
            {
                pictureBox.Click -= new EventHandler(pictureBox_Click);
                pictureBox.Click += new EventHandler(pictureBox_Click);
                panTiles.Controls.Add(pictureBox);
            }
        }

        private static Bitmap createDroppedMark()
        {
            Bitmap mark = new Bitmap(96, 96);
            using (Graphics g = Graphics.FromImage(mark))
            using (Pen pen = new Pen(Color.Red, 4))
            {
                g.DrawLine(pen, 0, 0, 95, 95);
                g.DrawLine(pen, 95, 0, 0, 95);
            }
            return mark;
        }

        private static void pictureBox_Click(object sender, EventArgs e)
        {
            PictureBox pictureBox = (PictureBox)sender;
            Tile tile = (Tile)pictureBox.Tag;

            if (Program.TileAccess.TilesToDownload.Contains(tile))
            {
                Program.TileAccess.TilesToDownload.Remove(tile);
                pictureBox.Image = droppedMark;
            }
            else
            {
                Program.TileAccess.TilesToDownload.Add(tile);
                pictureBox.Image = null;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}

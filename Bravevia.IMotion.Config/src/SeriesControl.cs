/*
 * Builds a clickable tile with an optional picture, a bold code label and a description label.
 * Clicks on any child are raised again as the tile's own Click, so a caller subscribes once.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Bravevia.IMotion.Config
{
    /// <summary>
    /// 系列选择块：图片、系列代码和描述；点击任何部分都作为整块的点击
    /// </summary>
    public class SeriesControl : UserControl
    {
        public SeriesControl(string code, string description, string imageFileName)
        {
            var picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            // Backslashes become the platform separator so the path resolves under the program
            // directory. A missing file leaves the picture empty.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imageFileName.Replace('\\', Path.DirectorySeparatorChar));
            if (File.Exists(path))
            {
                picture.Image = Image.FromFile(path);
            }
            var lblCode = new Label { Dock = DockStyle.Bottom, Text = code, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font, FontStyle.Bold), Height = 22 };
            var lblDescription = new Label { Dock = DockStyle.Bottom, Text = description, TextAlign = ContentAlignment.MiddleCenter, Height = 22 };
            // The Fill picture is added first, so it is docked last and takes only the space the
            // two bottom labels leave.
            Controls.Add(picture);
            Controls.Add(lblCode);
            Controls.Add(lblDescription);
            foreach (Control control in Controls)
            {
                control.Click += (s, e) => OnClick(e);
            }
            Cursor = Cursors.Hand;
            MinimumSize = new Size(120, 100);
        }
    }
}

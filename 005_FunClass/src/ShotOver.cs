using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
namespace FunClass
{
    /// <summary>The screenshot button: a picture of the launcher window as a PNG on the desktop.</summary>
    public class ShotOver
    {
        public void ShotOverDoIt()
        {
            Form form = Form.ActiveForm;
            if (form == null && Application.OpenForms.Count > 0)
            {
                form = Application.OpenForms[0];
            }
            if (form == null)
            {
                return;
            }
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(folder);
            Rectangle bounds = form.Bounds;
            using (Bitmap shot = new Bitmap(bounds.Width, bounds.Height))
            {
                using (Graphics g = Graphics.FromImage(shot))
                {
                    g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                shot.Save(Path.Combine(folder, PublicData.AppName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".png"), ImageFormat.Png);
            }
        }
    }
}

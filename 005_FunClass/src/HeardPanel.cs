using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
namespace FunClass
{
	public class HeardPanel : Panel
	{
		public static string ResourcesPath = PublicData.ResourcesPath;
		public Image MinimizeImage = Image.FromFile(Path.Combine(HeardPanel.ResourcesPath, "heard", "window_min_update.png"));
		public Image MinimizeHoverImage = Image.FromFile(Path.Combine(HeardPanel.ResourcesPath, "heard", "window_min_hover_update.png"));
		private Image shownImage;
		private Form ContForm;
		private int heightSet;
		private Rectangle minimizeRect;
		public HeardPanel(Form cForm)
		{
			base.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			base.DoubleBuffered = true;
			this.ContForm = cForm;
			this.BackColor = PublicData.HexColor("#3e77e0");
			this.Dock = DockStyle.Top;
			base.Location = new Point(0, 0);
			base.Size = new Size(165, 30);
			base.MouseUp += new MouseEventHandler(this._MouseUp);
			base.MouseMove += new MouseEventHandler(this._MouseMove);
			base.MouseLeave += new EventHandler(this._MouseLeave);
			this.shownImage = this.MinimizeImage;
		}
		public void _MouseLeave(object sender, EventArgs e)
		{
			this.shownImage = this.MinimizeImage;
			base.Refresh();
		}
		public int GetImageRect(int x, int y)
		{
			if (x > this.minimizeRect.X && x < this.minimizeRect.Right && y > this.minimizeRect.Y && y < this.minimizeRect.Bottom)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}
		private void Form_Minimize()
		{
			this.ContForm.WindowState = FormWindowState.Minimized;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			int iMinimizeX = base.Size.Width - this.shownImage.Size.Width;
			e.Graphics.DrawImage(this.shownImage, iMinimizeX, this.heightSet, this.shownImage.Size.Width, this.shownImage.Size.Height);
			this.minimizeRect = new Rectangle(iMinimizeX, this.heightSet, this.shownImage.Size.Width, this.shownImage.Size.Height);
		}
		public void _MouseUp(object sender, MouseEventArgs e)
		{
			if (this.GetImageRect(e.X, e.Y) == 1)
			{
				this.Form_Minimize();
			}
		}
		public void _MouseMove(object sender, MouseEventArgs e)
		{
			if (this.GetImageRect(e.X, e.Y) == 1)
			{
				this.shownImage = this.MinimizeHoverImage;
				base.Refresh();
			}
		}
	}
}

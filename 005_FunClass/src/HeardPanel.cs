using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
namespace FunClass
{
	public class HeardPanel : Panel
	{
		public static string ResourcesPath = PublicData.ResourcesPath;
		public Image CloseImage = Image.FromFile(Path.Combine(HeardPanel.ResourcesPath, "heard", "window_min_update.png"));
		public Image CloseOvenImage = Image.FromFile(Path.Combine(HeardPanel.ResourcesPath, "heard", "window_min_hover_update.png"));
		private Image Close;
		private Form ContForm;
		private int heightSet;
		private Rectangle closeRect;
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
			this.Close = this.CloseImage;
		}
		public void _MouseLeave(object sender, EventArgs e)
		{
			this.Close = this.CloseImage;
			base.Refresh();
		}
		public int GetImageRect(int x, int y)
		{
			int Status;
			if (x > this.closeRect.X && x < this.closeRect.Right && y > this.closeRect.Y && y < this.closeRect.Bottom)
			{
				Status = 1;
			}
			else
			{
				Status = 0;
			}
			return Status;
		}
		private void Form_Close()
		{
			this.ContForm.WindowState = FormWindowState.Minimized;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			int iCloseX = base.Size.Width - this.Close.Size.Width;
			e.Graphics.DrawImage(this.Close, iCloseX, this.heightSet, this.Close.Size.Width, this.Close.Size.Height);
			this.closeRect = new Rectangle(iCloseX, this.heightSet, this.Close.Size.Width, this.Close.Size.Height);
		}
		public void _MouseUp(object sender, MouseEventArgs e)
		{
			int ImageStatus = this.GetImageRect(e.X, e.Y);
			if (ImageStatus == 1)
			{
				this.Form_Close();
			}
		}
		public void _MouseMove(object sender, MouseEventArgs e)
		{
			int ImageStatus = this.GetImageRect(e.X, e.Y);
			if (ImageStatus == 1)
			{
				this.Close = this.CloseOvenImage;
				base.Refresh();
			}
		}
	}
}

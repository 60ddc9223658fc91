/*
 * Draws a small rounded popup at the top-right of its parent with a member-center label, a drawn
 * divider and a logout label, and removes itself from the parent 1.5 s after a background
 * countdown starts. OnPaint lays out the text and records the hit rectangles that GetImageRect
 * tests, so hit tests depend on a prior paint. Each mouse move over the panel aborts the
 * countdown, and moving outside both labels restarts it. The countdown thread is held in a static
 * field shared by all instances.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FunClass;
namespace ObraRo
{
	public class MenuPanel : Panel
	{
		private Color color_member;

		private Color color_login;

		/// <summary>
		/// Hit area of the member-center label in client coordinates, written by each OnPaint; it
		/// is empty until the first paint, so GetImageRect returns 0 before then.
		/// </summary>
		private Rectangle memberRect;

		private Rectangle logoutRect;

		private Font PageFont = new Font("新細明體", 10f, FontStyle.Regular, GraphicsUnit.Point, 136);

		/// <summary>
		/// Static, so ThStart on any instance replaces it and _MouseMove aborts whichever thread it
		/// last held.
		/// </summary>
		private static Thread th;

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				// Adds WS_EX_COMPOSITED (0x02000000), so Windows paints the panel and its children
				// with double buffering, reducing flicker from the Refresh calls on mouse moves.
				createParams.ExStyle |= 33554432;
				return createParams;
			}
		}

		public MenuPanel(int w, int h)
		{
			base.DoubleBuffered = true;
			base.Padding = new Padding(0, 0, 0, 0);
			base.Margin = new Padding(0, 0, 0, 0);
			base.Cursor = Cursors.Hand;
			// Width 121 at x = w - 123 leaves a 2 px gap to the right edge of a parent of width w;
			// h is not used.
			base.Location = new Point(w - 123, 0);
			base.Margin = new Padding(0, 0, 0, 0);
			base.Size = new Size(121, 60);
			base.ForeColor = PublicData.HexColor("#666666");
			color_member = PublicData.HexColor("#666666");
			color_login = PublicData.HexColor("#666666");
			base.MouseDown += _MouseDown;
			base.MouseMove += _MouseMove;
			ThStart();
		}

		public void RefreshDo(int w, int h)
		{
			// Re-anchors to the right edge after the parent resizes, here with a 3 px gap.
			base.Location = new Point(w - 124, 0);
			Refresh();
		}

		/// <summary>
		/// Builds a closed rounded outline clockwise from the top edge; each arc uses radius as its
		/// bounding size, so the visible corner radius is radius / 2, and the top and left edges
		/// sit one pixel outside rect.
		/// </summary>
		private GraphicsPath CreateRound(Rectangle rect, int radius)
		{
			GraphicsPath graphicsPath = new GraphicsPath();
			graphicsPath.AddLine(rect.Left + radius - 1, rect.Top - 1, rect.Right - radius, rect.Top - 1);
			graphicsPath.AddArc(rect.Right - radius, rect.Top - 1, radius, radius, 270f, 90f);
			graphicsPath.AddLine(rect.Right, rect.Top + radius, rect.Right, rect.Bottom - radius);
			graphicsPath.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0f, 90f);
			graphicsPath.AddLine(rect.Right - radius, rect.Bottom, rect.Left + radius, rect.Bottom);
			graphicsPath.AddArc(rect.Left - 1, rect.Bottom - radius, radius, radius, 90f, 90f);
			graphicsPath.AddLine(rect.Left - 1, rect.Top + radius, rect.Left - 1, rect.Bottom - radius);
			graphicsPath.AddArc(rect.Left - 1, rect.Top - 1, radius, radius, 180f, 90f);
			return graphicsPath;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Margin is zero from the constructor, so rect covers the whole 121x60 panel.
			int width = base.Width - base.Margin.Left - base.Margin.Right;
			int height = base.Height - base.Margin.Top - base.Margin.Bottom;
			Rectangle rect = new Rectangle(base.Margin.Left, base.Margin.Top, width, height);
			using (GraphicsPath path = CreateRound(rect, 8))
			using (SolidBrush fill = new SolidBrush(PublicData.HexColor("#f5f5f5")))
			{
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				e.Graphics.FillPath(fill, path);
			}
			Color borderColor = PublicData.HexColor("#959595");
			Color edgeColor = PublicData.HexColor("#f5f5f5");
			// edgeRect paints a 2 px inset band in the fill colour along the outer edge; the grey
			// border is drawn 2 px smaller, inside that band.
			Rectangle borderRect = new Rectangle(0, 0, base.ClientSize.Width - 3, base.ClientSize.Height - 3);
			Rectangle edgeRect = new Rectangle(0, 0, base.ClientSize.Width - 1, base.ClientSize.Height - 1);
			using (Pen pen = new Pen(borderColor))
			{
				using (Pen edgePen = new Pen(edgeColor, 2f))
				{
					edgePen.Alignment = PenAlignment.Inset;
					e.Graphics.DrawRectangle(edgePen, edgeRect);
					e.Graphics.DrawRectangle(pen, borderRect);
				}
			}
			int top = 0;
			using (SolidBrush memberBrush = new SolidBrush(color_member))
			{
				string text = "會員中心";
				// Measured with the control's Font but drawn with PageFont, so the hit rectangle
				// follows Font's metrics.
				Point textSize = GetTextLength(text, Font);
				top = 8;
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				e.Graphics.DrawString(text, PageFont, memberBrush, 13f, top);
				memberRect = new Rectangle(13, top, textSize.X, textSize.Y);
			}
			using (SolidBrush lineBrush = new SolidBrush(PublicData.HexColor("#959595")))
			{
				Point textSize = GetTextLength("___________________", Font);
				top += textSize.Y;
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				// Centred horizontally as (121 - width) / 2 and pulled 6 px above the advanced
				// top.
				e.Graphics.DrawString("___________________", PageFont, lineBrush, (Size.Width - textSize.X) / 2, top - 6);
			}
			using (SolidBrush logoutBrush = new SolidBrush(color_login))
			{
				string logoutText = "登出";
				Point textSize = GetTextLength(logoutText, Font);
				// Logout lands two text heights below the first label: with a 12 px height, member
				// at 8, divider at 20 (drawn at 14), logout at 32.
				top += textSize.Y;
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
				e.Graphics.DrawString(logoutText, PageFont, logoutBrush, 13f, top);
				logoutRect = new Rectangle(13, top, textSize.X, textSize.Y);
			}
		}

		/// <summary>
		/// Runs on the background thread: after 1.5 s it marshals removal from the parent onto the
		/// UI thread via BeginInvoke. Nothing is removed if the parent is null or needs no invoke;
		/// a non-Panel parent makes the cast throw, logged only when BoxForm.isDebug is set.
		/// </summary>
		public void TimeStep()
		{
			Thread.Sleep(1500);
			try
			{
				Panel panel = (Panel)base.Parent;
				if (panel != null && panel.InvokeRequired)
				{
					panel.BeginInvoke((MethodInvoker)delegate
					{
						panel.Controls.Remove(this);
					});
				}
			}
			catch (Exception ex)
			{
				if (BoxForm.isDebug)
				{
					PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ex.ToString());
				}
			}
		}

		public void ThStart()
		{
			th = new Thread(TimeStep);
			th.Start();
		}

		private void _MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			switch (GetImageRect(e.X, e.Y))
			{
			case 1:
				break;
			case 2:
				break;
			}
		}

		private void _MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			switch (GetImageRect(e.X, e.Y))
			{
			case 1:
				break;
			case 2:
				break;
			}
		}

		private void _MouseMove(object sender, MouseEventArgs e)
		{
			// Any movement aborts the pending close; only movement outside both labels starts a
			// fresh countdown.
			if (th != null)
			{
				th.Abort();
			}
			switch (GetImageRect(e.X, e.Y))
			{
			case 1:
				color_member = PublicData.HexColor("#666666");
				color_login = PublicData.HexColor("#666666");
				break;
			case 2:
				color_member = PublicData.HexColor("#666666");
				color_login = PublicData.HexColor("#666666");
				break;
			default:
				ThStart();
				color_member = PublicData.HexColor("#666666");
				color_login = PublicData.HexColor("#666666");
				break;
			}
			Refresh();
		}

		/// <summary>
		/// Returns 1 for the member label, 2 for logout, 0 otherwise; comparisons are strict, so
		/// with memberRect (13, 8, 56, 12) the point (20, 10) gives 1 but (13, 10) gives 0.
		/// </summary>
		public int GetImageRect(int x, int y)
		{
			if (x > memberRect.X && x < memberRect.Right && y > memberRect.Y && y < memberRect.Bottom)
			{
				return 1;
			}
			if (x > logoutRect.X && x < logoutRect.Right && y > logoutRect.Y && y < logoutRect.Bottom)
			{
				return 2;
			}
			return 0;
		}

		/// <summary>
		/// Callers use X as the text width and Y as its height.
		/// </summary>
		public static Point GetTextLength(string text, Font font)
		{
			return WindowsApi.GetTextLength(text, font);
		}
	}
}

/*
 * Mouse handlers that let a panel drag BoxForm.MainForm and toggle maximise on double-click. A
 * left press records the negative offset from the form's corner to the cursor, and each move while
 * the flag is set places the form at the screen cursor plus that offset until release.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObraRo
{
	internal class WindwsMove
	{
		private Point mouseOff;

		private bool leftFlag;

		private Point XOffset;

		public WindwsMove(Point OffSet)
		{
			XOffset = OffSet;
		}

		public void Panel_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Example: XOffset (200, 0) and a click at (10, 5) give (-210, -5); the cursor at
				// screen (500, 300) then puts the form at (290, 295).
				mouseOff = new Point(0 - e.X - XOffset.X, 0 - e.Y - XOffset.Y);
				leftFlag = true;
			}
		}

		public void RPanel_MouseDown(object sender, MouseEventArgs e)
		{
			// Takes the current right-panel width as the X offset before computing mouseOff.
			if (FunPanelControls.RightPanelNewWidth != XOffset.X)
			{
				XOffset.X = FunPanelControls.RightPanelNewWidth;
			}
			if (e.Button == MouseButtons.Left)
			{
				mouseOff = new Point(0 - e.X - XOffset.X, 0 - e.Y - XOffset.Y);
				leftFlag = true;
			}
		}

		public void Panel_MouseMove(object sender, MouseEventArgs e)
		{
			if (leftFlag)
			{
				Point position = Control.MousePosition;
				position.Offset(mouseOff.X, mouseOff.Y);
				BoxForm.MainForm.Location = position;
			}
		}

		public void Panel_MouseUp(object sender, MouseEventArgs e)
		{
			if (leftFlag)
			{
				leftFlag = false;
			}
		}

		public void Panel_DoubleClick(object sender, MouseEventArgs e)
		{
			// Any state other than Normal, including Minimized, returns to Normal.
			if (BoxForm.MainForm.WindowState == FormWindowState.Normal)
			{
				BoxForm.MainForm.WindowState = FormWindowState.Maximized;
			}
			else
			{
				BoxForm.MainForm.WindowState = FormWindowState.Normal;
			}
		}
	}
}

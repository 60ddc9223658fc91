/*
 * Draws four window-button glyphs in 30-pixel slots, highlights the slot under the mouse, and on a
 * left-button release over a slot raises onCallBack with that slot's code from Buttons. The owner
 * must call FormResize whenever its window state changes, because the maximise/restore glyph is
 * drawn from the cached state and not from the form itself. Hover state lives in one field and is
 * repainted only when it changes.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace FunClass.browser
{
    /// <summary>
    /// The window buttons at the right of the tab strip, left to right: full screen, minimise,
    /// maximise/restore, close. A click raises onCallBack with NumRings 4, 2, 1 or 3.
    /// </summary>
    public class ControlsPanel : Panel
    {
        public delegate void ControlsPanelEventHandler(object sender, ControlsPanelEvent e);
        public event ControlsPanelEventHandler onCallBack;

        /// <summary>
        /// Slot order, left to right: slot i covers x from i*30 to i*30+29, and its value is the
        /// code sent on click. Code 3, close, gets a red hover fill; the others get blue.
        /// </summary>
        private static readonly int[] Buttons = { 4, 2, 1, 3 };
        private const int ButtonWidth = 30;
        /// <summary>
        /// Starts as Maximized, so the restore glyph is drawn until FormResize reports another
        /// state.
        /// </summary>
        private FormWindowState state = FormWindowState.Maximized;
        /// <summary>
        /// -1 means no slot is under the mouse.
        /// </summary>
        private int hover = -1;

        public ControlsPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Dock = DockStyle.Right;
            // The width is exactly four slots, 4 * 30 = 120 pixels.
            Size = new Size(ButtonWidth * Buttons.Length, 33);
            MouseMove += (sender, e) => SetHover(ButtonAt(e.X));
            MouseLeave += (sender, e) => SetHover(-1);
            MouseUp += _MouseUp;
        }

        /// <summary>The window's state decides whether the middle button shows maximise or restore.</summary>
        public void FormResize(FormWindowState state)
        {
            this.state = state;
            Invalidate();
        }

        private int ButtonAt(int x)
        {
            // For example, x = 65 gives 65 / 30 = 2, the slot with code 1; x = 130 gives 4, which
            // is not below 4, so -1. The x >= 0 test is needed because integer division gives -5 /
            // 30 = 0, which would wrongly hit slot 0.
            return x >= 0 && x / ButtonWidth < Buttons.Length ? x / ButtonWidth : -1;
        }

        private void SetHover(int index)
        {
            // Repaints only when the slot changes, so moves within one slot cost nothing.
            if (index != hover)
            {
                hover = index;
                Invalidate();
            }
        }

        private void _MouseUp(object sender, MouseEventArgs e)
        {
            int index = ButtonAt(e.X);
            // The slot is taken from the release point, so a press on one button and a release on
            // another fires the second one. Other mouse buttons are ignored, and nothing is raised
            // when no handler is attached.
            if (e.Button == MouseButtons.Left && index >= 0 && onCallBack != null)
            {
                onCallBack(this, new ControlsPanelEvent(Buttons[index]));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(Color.White, 1.5f))
            {
                for (int i = 0; i < Buttons.Length; i++)
                {
                    if (i == hover)
                    {
                        using (Brush brush = new SolidBrush(PublicData.HexColor(Buttons[i] == 3 ? "#e04343" : "#5a8be8")))
                        {
                            e.Graphics.FillRectangle(brush, i * ButtonWidth, 0, ButtonWidth, Height);
                        }
                    }
                    // A 10x10 glyph box centred in its slot; for slot 1 at height 33 it starts at
                    // x = 30 + 10 = 40, y = 11.
                    Rectangle g = new Rectangle(i * ButtonWidth + (ButtonWidth - 10) / 2, (Height - 10) / 2, 10, 10);
                    switch (Buttons[i])
                    {
                        case 4:
                            foreach (Point c in new[] { new Point(g.Left, g.Top), new Point(g.Right, g.Top), new Point(g.Left, g.Bottom), new Point(g.Right, g.Bottom) })
                            {
                                // Each corner gets a 3-pixel L that runs along both of the
                                // corner's edges toward the box's inside.
                                int dx = c.X == g.Left ? 3 : -3, dy = c.Y == g.Top ? 3 : -3;
                                e.Graphics.DrawLines(pen, new[] { new Point(c.X + dx, c.Y), c, new Point(c.X, c.Y + dy) });
                            }
                            break;
                        case 2:
                            e.Graphics.DrawLine(pen, g.Left, g.Bottom, g.Right, g.Bottom);
                            break;
                        case 1:
                            if (state == FormWindowState.Maximized)
                            {
                                // Restore glyph: a 7x7 front square shifted down 3 pixels, with
                                // the back square's top and right edges showing above and to its
                                // right.
                                e.Graphics.DrawRectangle(pen, g.X, g.Y + 3, 7, 7);
                                e.Graphics.DrawLines(pen, new[] { new Point(g.X + 3, g.Y + 3), new Point(g.X + 3, g.Y), new Point(g.Right, g.Y), new Point(g.Right, g.Y + 7), new Point(g.X + 7, g.Y + 7) });
                            }
                            else
                            {
                                e.Graphics.DrawRectangle(pen, g);
                            }
                            break;
                        case 3:
                            e.Graphics.DrawLine(pen, g.Left, g.Top, g.Right, g.Bottom);
                            e.Graphics.DrawLine(pen, g.Right, g.Top, g.Left, g.Bottom);
                            break;
                    }
                }
            }
        }
    }
}

/*
 * Draws four tool glyphs in 30-pixel slots, highlights the slot under the mouse, and reports both
 * clicks and hover changes through onCallBack so the owner can run the tool and show or hide a
 * tip. The mute state belongs to the shared ProcessHeard: a click on the mute slot flips it
 * through Volume2 before the event is raised, and heard.mute then decides both the tip title and
 * whether the speaker glyph has a cross or a sound wave.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace FunClass.browser
{
    /// <summary>
    /// The tool buttons left of the window buttons: reload, screenshot, clear cache and mute. A
    /// click raises onCallBack with NumRings 1, 2, 3 or 4 (mute is toggled here first); pointing at
    /// a button raises 5 with its title, x and the tip's height, leaving the buttons raises 6.
    /// </summary>
    public class FunctionPanel2 : Panel
    {
        public delegate void FunctionPanelEventHandler(object sender, FunctionPanelEvent e);
        public event FunctionPanelEventHandler onCallBack;

        /// <summary>
        /// Each code equals its slot index plus one.
        /// </summary>
        private static readonly int[] Buttons = { 1, 2, 3, 4 };
        private const int ButtonWidth = 30;
        private readonly ProcessHeard heard;
        private int hover = -1;

        public FunctionPanel2(ProcessHeard heard)
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.heard = heard;
            BackColor = Color.Transparent;
            Dock = DockStyle.Left;
            Size = new Size(ButtonWidth * Buttons.Length, 33);
            MouseMove += (sender, e) => SetHover(ButtonAt(e.X));
            MouseLeave += (sender, e) => SetHover(-1);
            MouseUp += _MouseUp;
        }

        private string Title(int button)
        {
            switch (button)
            {
                case 1: return "重新整理 (F5)";
                case 2: return "截圖";
                case 3: return "清除緩存";
                // Reads heard.mute at call time, so after a click toggles it, the title sent
                // reflects the new state.
                default: return heard.mute ? "取消靜音 (F6)" : "靜音 (F6)";
            }
        }

        private int ButtonAt(int x)
        {
            // For example, x = 95 gives 95 / 30 = 3, the mute slot; x = 120 or more, or a negative
            // x, gives -1.
            return x >= 0 && x / ButtonWidth < Buttons.Length ? x / ButtonWidth : -1;
        }

        private void SetHover(int index)
        {
            // This early return stops the same hover event from repeating on every mouse move
            // within one slot.
            if (index == hover)
            {
                return;
            }
            hover = index;
            Invalidate();
            if (index >= 0)
            {
                // x is the slot's left edge in the parent's coordinates (the panel's Left plus the
                // slot offset), and Height + 18 is 51 at the usual height of 33.
                Raise(new FunctionPanelEvent(5, Title(Buttons[index]), Left + index * ButtonWidth, Height + 18));
            }
            else
            {
                // Leaving every slot sends code 6 with no title and zero position, so the owner
                // can hide the tip.
                Raise(new FunctionPanelEvent(6, null, 0, 0));
            }
        }

        private void Raise(FunctionPanelEvent e)
        {
            if (onCallBack != null)
            {
                onCallBack(this, e);
            }
        }

        private void _MouseUp(object sender, MouseEventArgs e)
        {
            int index = ButtonAt(e.X);
            // As in the window buttons, the release point picks the slot, and only the left button
            // counts.
            if (e.Button != MouseButtons.Left || index < 0)
            {
                return;
            }
            if (Buttons[index] == 4)
            {
                new Volume2().MuteSetting(heard);
                // Repaints so the speaker glyph switches between the cross and the wave.
                Invalidate();
            }
            Raise(new FunctionPanelEvent(Buttons[index], Title(Buttons[index]), Left + index * ButtonWidth, Height + 18));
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
                        using (Brush brush = new SolidBrush(PublicData.HexColor("#5a8be8")))
                        {
                            e.Graphics.FillRectangle(brush, i * ButtonWidth, 0, ButtonWidth, Height);
                        }
                    }
                    // A 12x12 glyph box centred in its slot; for slot 0 at height 33 it starts at
                    // x = 9, y = 10.
                    Rectangle g = new Rectangle(i * ButtonWidth + (ButtonWidth - 12) / 2, (Height - 12) / 2, 12, 12);
                    switch (Buttons[i])
                    {
                        case 1:
                            // GDI+ angles run clockwise from the right, so the sweep from 30° to
                            // 330° leaves a gap on the right side, where the arrowhead sits at the
                            // upper end.
                            e.Graphics.DrawArc(pen, g, 30, 300);
                            e.Graphics.DrawLines(pen, new[] { new Point(g.Right - 4, g.Y + 1), new Point(g.Right, g.Y + 3), new Point(g.Right, g.Y - 1) });
                            break;
                        case 2:
                            e.Graphics.DrawRectangle(pen, g.X, g.Y + 2, 12, 9);
                            e.Graphics.DrawEllipse(pen, g.X + 3, g.Y + 4, 6, 6);
                            break;
                        case 3:
                            e.Graphics.DrawLine(pen, g.X, g.Y + 2, g.Right, g.Y + 2);
                            e.Graphics.DrawRectangle(pen, g.X + 2, g.Y + 2, 8, 10);
                            break;
                        case 4:
                            // Speaker outline: box and cone inside the glyph's left 8 pixels,
                            // leaving room for a cross or a wave on the right.
                            e.Graphics.DrawPolygon(pen, new[] { new Point(g.X, g.Y + 4), new Point(g.X + 3, g.Y + 4), new Point(g.X + 7, g.Y), new Point(g.X + 7, g.Bottom), new Point(g.X + 3, g.Y + 8), new Point(g.X, g.Y + 8) });
                            if (heard.mute)
                            {
                                e.Graphics.DrawLine(pen, g.X + 9, g.Y + 4, g.Right, g.Y + 8);
                                e.Graphics.DrawLine(pen, g.Right, g.Y + 4, g.X + 9, g.Y + 8);
                            }
                            else
                            {
                                e.Graphics.DrawArc(pen, g.X + 4, g.Y + 2, 8, 8, -60, 120);
                            }
                            break;
                    }
                }
            }
        }
    }
}

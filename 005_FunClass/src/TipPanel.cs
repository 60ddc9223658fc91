/*
 * Paints a dark panel with its own Text in white, centred both ways over the whole client area;
 * double buffering and painting only in WM_PAINT keep it from flickering as it appears or resizes.
 */
using System.Drawing;
using System.Windows.Forms;
namespace FunClass
{
    /// <summary>The note shown for a moment on entering full screen: how to leave it.</summary>
    public class TipPanel : Panel
    {
        public TipPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = PublicData.HexColor("#333333");
            ForeColor = PublicData.HexColor("#FFFFFF");
            Text = "按 F12 退出全螢幕";
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // ResizeRedraw makes any size change repaint, so the text stays centred.
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}

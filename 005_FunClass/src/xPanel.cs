using System.Windows.Forms;
namespace FunClass
{
    /// <summary>A double-buffered panel for the tab strip and its side panels (no flicker).</summary>
    public class xPanel : Panel
    {
        public xPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            DoubleBuffered = true;
        }
    }
}

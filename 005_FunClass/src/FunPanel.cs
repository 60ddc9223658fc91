using System;
using System.Drawing;
using System.Windows.Forms;
namespace FunClass
{
    /// <summary>
    /// One tab of the tab strip: the page's icon (WebIco), its title (Text) and a close box, in the
    /// colours and close picture its owner sets for the selected or the other state. The root tab
    /// has no close box.
    /// </summary>
    public class FunPanel : Panel
    {
        public static Font PageFont = new Font("新細明體", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
        public static FunPanel SelectPage;

        public bool isRootPage;
        public Color TextGeneralColor = PublicData.HexColor("#FFFFFF");
        public Color TextselectColor = PublicData.HexColor("#333333");
        public Color GeneralColor = PublicData.HexColor("#3e77e0");
        public Color selectColor = PublicData.HexColor("#FFFFFF");
        /// <summary>The colour the title is drawn in now.</summary>
        public Color TextBackColor;
        public Color PanelBackColor;
        public Image CloseGeneralImage = CloseBox(PublicData.HexColor("#999999"));
        public Image CloseImage;
        public Image WebIco;
        private Rectangle closeRect;

        public FunPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Font = PageFont;
            TextBackColor = TextGeneralColor;
            PanelBackColor = GeneralColor;
            CloseImage = CloseGeneralImage;
        }

        /// <summary>True when (x, y) is on the close box.</summary>
        public bool GetColseRect(int x, int y)
        {
            return !isRootPage && closeRect.Contains(x, y);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            Invalidate();
            base.OnTextChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Brush back = new SolidBrush(PanelBackColor))
            {
                e.Graphics.FillRectangle(back, ClientRectangle);
            }
            int left = 6;
            if (WebIco != null)
            {
                e.Graphics.DrawImage(WebIco, left, (Height - 16) / 2, 16, 16);
                left += 20;
            }
            closeRect = Rectangle.Empty;
            int right = Width - 4;
            if (!isRootPage && CloseImage != null)
            {
                closeRect = new Rectangle(Width - CloseImage.Width - 6, (Height - CloseImage.Height) / 2, CloseImage.Width, CloseImage.Height);
                e.Graphics.DrawImage(CloseImage, closeRect);
                right = closeRect.X - 2;
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(left, 0, Math.Max(0, right - left), Height), TextBackColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            base.OnPaint(e);
        }

        /// <summary>A 10x10 cross in the given colour, the default close picture.</summary>
        private static Image CloseBox(Color color)
        {
            Bitmap image = new Bitmap(10, 10);
            using (Graphics g = Graphics.FromImage(image))
            using (Pen pen = new Pen(color, 2))
            {
                g.DrawLine(pen, 1, 1, 8, 8);
                g.DrawLine(pen, 8, 1, 1, 8);
            }
            return image;
        }
    }
}

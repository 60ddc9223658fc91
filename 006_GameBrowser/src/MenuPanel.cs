/*
 * Draws a small rounded drop-down near the top-right of its parent, holding a member-center label,
 * a divider and a logout label. It records where each label was painted so mouse coordinates can
 * be mapped to an item. A background thread removes the panel from its parent 1.5 seconds after it
 * starts. Each mouse move aborts that thread, and restarts it only when the pointer is over
 * neither label, so the panel stays while the pointer rests on a label and closes shortly after it
 * leaves. The thread field is static, so every instance shares one countdown.
 */
using FunClass;
using GameBrowser;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace GameBrowser
{
    public class MenuPanel : Panel
    {
        private Font PageFont = new Font("新細明體", 10, FontStyle.Regular, GraphicsUnit.Point, ((byte) (136)));
        private Color color_member;
        private Color color_login;

        /// <summary>
        /// Filled in by OnPaint and read by GetImageRect. Before the first paint both are empty, so
        /// every point maps to 0.
        /// </summary>
        private Rectangle memberRect;
        private Rectangle logoutRect;

        /// <summary>
        /// Shared by all MenuPanel instances: starting a countdown in one replaces the reference
        /// another would abort.
        /// </summary>
        static Thread th;

        public MenuPanel(int w, int h)
        {
            //初始化
            DoubleBuffered = true; //啟用雙緩衝作業
            Padding = new Padding(0);
            Margin = new Padding(0);
            Cursor = Cursors.Hand;
            // With width 121, the right edge lands at w - 2, leaving a two-pixel gap at the
            // parent's right side.
            Location = new Point(w - 123, 0);
            Margin = new Padding(0);
            Size = new Size(121, 60);
            ForeColor = PublicData.HexColor("#666666");


            color_member = PublicData.HexColor("#666666");
            color_login = PublicData.HexColor("#666666");

            MouseDown += _MouseDown;
            MouseMove += _MouseMove;

            // Starts the auto-close countdown at once, so the panel disappears after 1.5 seconds
            // unless the mouse moves onto a label first.
            ThStart();
        }

        public void RefreshDo(int w, int h)
        {
            // One pixel further left than the constructor, so after this call the right edge sits
            // at w - 3.
            Location = new Point(w - 124, 0);
            Refresh();
        }

        //背景位置
        private GraphicsPath CreateRound(Rectangle rect, int radius)
        {
            var path = new GraphicsPath();
            // Traces the outline clockwise from the top-left. Each arc's bounding square is radius
            // wide, so the corner radius is radius / 2, and the top and left edges are drawn one
            // pixel outside rect.
            path.AddLine(rect.Left + radius - 1, rect.Top - 1, rect.Right - radius, rect.Top - 1);
            path.AddArc(rect.Right - radius, rect.Top - 1, radius, radius, 270, 90);
            path.AddLine(rect.Right, rect.Top + radius, rect.Right, rect.Bottom - radius);
            path.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0, 90);
            path.AddLine(rect.Right - radius, rect.Bottom, rect.Left + radius, rect.Bottom);
            path.AddArc(rect.Left - 1, rect.Bottom - radius, radius, radius, 90, 90);
            path.AddLine(rect.Left - 1, rect.Top + radius, rect.Left - 1, rect.Bottom - radius);
            path.AddArc(rect.Left - 1, rect.Top - 1, radius, radius, 180, 90);
            return path;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Margin is zero from the constructor, so rect normally covers the whole panel.
            var rect_width = Width - Margin.Left - Margin.Right;
            var rect_height = Height - Margin.Top - Margin.Bottom;
            var rect = new Rectangle(Margin.Left, Margin.Top, rect_width, rect_height);
            using (var path = CreateRound(rect, 8))
            using (var backBrush = new SolidBrush(PublicData.HexColor("#f5f5f5")))
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                //物件上色
                e.Graphics.FillPath(backBrush, path);
            }

            //外框顏色                
            var borderColor = PublicData.HexColor("#959595");
            var edgeColor = PublicData.HexColor("#f5f5f5");
            //物件第一層外框大小
            var borderRect = new Rectangle(0, 0, ClientSize.Width - 3, ClientSize.Height - 3);
            //物件第二層外框大小
            var edgeRect = new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            // The 2-pixel inset edge is drawn in the background colour first. The 1-pixel grey
            // border is then drawn three pixels short of the right and bottom so it stays visible
            // inside it.
            using (var pen = new Pen(borderColor))
            using (var edgePen = new Pen(edgeColor, 2))
            {
                edgePen.Alignment = PenAlignment.Inset; //内部边框
                e.Graphics.DrawRectangle(edgePen, edgeRect);
                e.Graphics.DrawRectangle(pen, borderRect);
            }

            var top = 0;


            //會員中心            
            using (var memberBrush = new SolidBrush(color_member))
            {
                var text = "會員中心";
                // Measured with the control's Font but drawn with PageFont, so the hit rectangle
                // follows Font's metrics.
                var textSize = GetTextLength(text, Font);
                top = 8;
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(text, PageFont, memberBrush,
                    13, top);
                // Stored for GetImageRect. With top fixed at 8, this hit box always starts at (13,
                // 8).
                memberRect = new Rectangle(13, top, textSize.X, textSize.Y);
            }

            using (var lineBrush = new SolidBrush(PublicData.HexColor("#959595")))
            {
                var text = "___________________";
                var textSize = GetTextLength(text, Font);
                // The underscores are drawn 6 pixels above the new top so the rule sits close
                // under the first label. They are centred horizontally using their measured width.
                top = top + textSize.Y;
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(text, PageFont, lineBrush,
                    (Size.Width - textSize.X) / 2, top - 6);
            }


            // 登出
            using (var logoutBrush = new SolidBrush(color_login))
            {
                var text = "登出";
                var textSize = GetTextLength(text, Font);
                // If a line measures 14 pixels high, the member label is at y 8, the rule at 16
                // and logout at 36.
                top = top + textSize.Y;

                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(text, PageFont, logoutBrush,
                    13, top);
                logoutRect = new Rectangle(13, top, textSize.X, textSize.Y);
            }
        }


        public void TimeStep()
        {
            // If _MouseMove aborts the thread during this sleep, the removal below never happens.
            Thread.Sleep(1500);
            try
            {
                var BackPanel = (Panel) Parent;

                // Removal goes through BeginInvoke because this runs off the UI thread. If Parent
                // is null or not a Panel, nothing is removed.
                if (BackPanel != null && BackPanel.InvokeRequired)
                {
                    BackPanel.BeginInvoke(new MethodInvoker(() =>
                    {
                        BackPanel.Controls.Remove(this);
                    }));
                }
            }
            catch
            {
                
            }

        }

        public  void ThStart()
        {
            th = new Thread(TimeStep);
            th.Start();
        }


        private void _MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var item = GetImageRect(e.X, e.Y);
                if (item == 1)
                {
                }
            }
        }

        private void _MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var item = GetImageRect(e.X, e.Y);
                if (item == 1)
                {
                }
            }
        }

        private void _MouseMove(object sender, MouseEventArgs e)
        {
            if (th != null)
            {
                // Abort stops the sleeping TimeStep, cancelling its pending removal.
                th.Abort();
            }

            switch (GetImageRect(e.X, e.Y))
            {
                // Outside both labels a fresh 1.5-second countdown starts. Over a label none is
                // started, so the panel stays open.
                default:
                    ThStart();
                    color_member = PublicData.HexColor("#666666");
                    color_login = PublicData.HexColor("#666666");
                    break;
                case 1:

                    color_member = PublicData.HexColor("#666666");
                    color_login = PublicData.HexColor("#666666");

                    break;
                case 2:

                    color_member = PublicData.HexColor("#666666");
                    color_login = PublicData.HexColor("#666666");

                    break;
            }

            // Repaints, so OnPaint re-records both label rectangles.
            Refresh();
        }

        /// <summary>
        /// 取得滑鼠所在的選項
        /// </summary>
        public int GetImageRect(int x, int y)
        {
            // Strict comparisons exclude the rectangle edges. The member label is tested first, so
            // it wins if the two ever overlap.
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
        /// 取得文字長寬
        /// </summary>
        public static Point GetTextLength(string text, Font font)
        {
            return WindowsApi.GetTextLength(text, font);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // 0x02000000 is WS_EX_COMPOSITED, which makes Windows paint the window and its
                // children bottom-up with double buffering to reduce flicker.
                cp.ExStyle = cp.ExStyle | 0x02000000;
                return cp;
            }
        }
    }
}

/*
 * Draws a top-docked bar by hand. On the left it shows an optional sidebar button, a photo area,
 * the nickname, and the user id and name, each after its icon. On the right, laid out from the
 * right edge inward, it shows the member, service, gift and pay buttons, the points label and a
 * refresh icon. OnPaint computes the hit rectangles as it draws, and the mouse handlers test the
 * pointer against them, swap normal and hover images and call Refresh. Left-button releases open
 * menus and sub-forms through the shared static FunAchieve, or start a points query whose JSON
 * reply replaces the label text. Hit tests therefore match the layout of the last paint.
 */
using FunClass;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GameBrowser
{
    /// <summary>
    /// 功能欄
    /// </summary>
    public class FunctionPanel : Panel
    {
        #region 基礎圖片

        /// <summary>
        /// Every image field below is loaded from this folder when an instance is created, so each
        /// named file must exist there or the constructor throws.
        /// </summary>
        static readonly String RefPath = PublicData.ResourcesPath;
        /// <summary>
        /// Static and replaced by each new FunctionPanel, so all panels share the BoxAchieve of the
        /// one built last.
        /// </summary>
        public static BoxAchieve FunAchieve;

        private Image i_pay = Image.FromFile(RefPath + "nav_pay.png");
        private Image i_pay_oven = Image.FromFile(RefPath + "nav_pay_hover.png");
        /// <summary>
        /// Each button has a normal image, a hover image and a current field like this one; OnPaint
        /// draws the current field, and the mouse handlers switch it between the other two.
        /// </summary>
        private Image _pay;

        private Image i_member = Image.FromFile(RefPath + "nav_member.png");
        private Image i_member_oven = Image.FromFile(RefPath + "nav_member_hover.png");
        private Image _member;

        private Image i_cs = Image.FromFile(RefPath + "nav_service.png");
        private Image i_cs_oven = Image.FromFile(RefPath + "nav_service_hover.png");
        private Image _cs;

        private Image i_gift_oven = Image.FromFile(RefPath + "nav_gift_hover.png");
        private Image i_gift = Image.FromFile(RefPath + "nav_gift.png");
        private Image _gift;

        private Image i_point = Image.FromFile(RefPath + "nav_pay_refresh.png");

        private Image i_clean_oven = Image.FromFile(RefPath + "fn_clean_gache_hover.png");
        private Image i_clean = Image.FromFile(RefPath + "fn_clean_gache.png");
        private Image _clean;

        private Image i_userId = Image.FromFile(RefPath + "user_uid.png");
        private Image i_userName = Image.FromFile(RefPath + "user_email.png");
        private Image i_web_sidebar_open = Image.FromFile(RefPath + "web_sidebar_open.png");
        private Image i_web_sidebar_close = Image.FromFile(RefPath + "web_sidebar_close.png");
        private Image i_web_sidebar_open_hover = Image.FromFile(RefPath + "web_sidebar_open_hover.png");
        private Image i_web_sidebar_close_hover = Image.FromFile(RefPath + "web_sidebar_close_hover.png");
        private Image web_sidebar;

        // 設定 我的 圖片
        private Image i_photo;

        /// <summary>
        /// When true, OnPaint draws the sidebar button at x 0 and shifts everything else on the
        /// left right by its width.
        /// </summary>
        public static bool isGamePage = false;
        Font PageFont = new Font("新細明體", 10.0f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
        Color TextBackColorW = PublicData.HexColor("FFFFFF");
        Color TextBackColorB = PublicData.HexColor("000000");    //功能列字體顏色

        /// <summary>
        /// Static, so every panel shows the same user text; OnPaint also writes NicName back after
        /// processing it.
        /// </summary>
        public static string UserId, UserName, NicName;
        public string userIconUrl;
        Color textBack = PublicData.HexColor("#3e77e0"); //儲值顏色

        int NicNameWidth, UserIdWidth, UserNameWidth, pointWidth, pointHeight, heightSet;

        Rectangle userIdRect, userNameRect, photoRect, memberRect, csRect, giftRect, payRect, pointRect, serchPointRect, sidebarRect;

        /// <summary>
        /// 玩家點數的顯示
        /// </summary>
        string point = "查詢";

        /// <summary>
        /// True while the pointer is over the sidebar button; OnPaint picks the hover or normal
        /// sidebar image from this flag, not from web_sidebar.
        /// </summary>
        bool isSiteOver;

        #endregion

        public FunctionPanel()
        {
            DoubleBuffered = true;
            _pay = i_pay;
            _member = i_member;
            _gift = i_gift;
            _clean = i_clean;
            _cs = i_cs;
            i_photo = Image.FromFile(RefPath + "m.png");       // 設定 我的 圖片

            Dock = DockStyle.Top;
            BackColor = PublicData.HexColor("#f5f5f5");
            Location = new Point(0, 0);
            Margin = new Padding(0);
            Padding = new Padding(0);
            Size = new Size(165, 25);

            MouseLeave += _MouseLeave;
            MouseUp += _MouseUp;
            MouseDown += _MouseDown;
            MouseMove += _MouseMove;

            // Measures the initial label so its size is known before the first paint, though
            // OnPaint measures it again each time.
            Point textPoint = WindowsApi.GetTextLength(point, PageFont);

            pointWidth = textPoint.X;  //寬度
            pointHeight = textPoint.Y; //高度
            FunAchieve = new BoxAchieve();
            Volume2 volume = new Volume2();

            web_sidebar = i_web_sidebar_close;
        }

        // 修改用戶數據
        public void UpdateUserData(string user_Id, String Username, string userIcon)
        {
            userIconUrl = userIcon;
            UserIdWidth = WindowsApi.GetTextLength(UserId, Font).X;
            UserNameWidth = WindowsApi.GetTextLength(UserName, Font).X;
        }

        // 伺服器傳過來的數值
        public void UpdatePoint(String pointstring)
        {
            // The new text shows on the next paint, since nothing here calls Refresh.
            point = pointstring;

            Point textPoint = WindowsApi.GetTextLength(point, PageFont);
            pointWidth = textPoint.X;  //寬度
            pointHeight = textPoint.Y; //高度
        }

        // 設定用戶的圖片
        public void UpdateUserPhoto(Image photo)
        {
            i_photo = photo;
        }

        // 繪製介面與圖片
        // 各個擺放位置
        protected override void OnPaint(PaintEventArgs e)
        {
            // width is a running x position: the left group moves it rightward from 0, then it is
            // reset to the panel width and the right group moves it leftward.
            heightSet = this.Size.Height;
            int width = 0;

            if (isGamePage)
            {
                if (isSiteOver)
                {
                    web_sidebar = i_web_sidebar_close_hover;
                }
                else
                {
                    web_sidebar = i_web_sidebar_close;
                }
                e.Graphics.DrawImage(web_sidebar, width, 0,
                web_sidebar.Size.Width,
                web_sidebar.Size.Height);
                sidebarRect = new Rectangle(width, 0, web_sidebar.Size.Width, web_sidebar.Size.Height);
                width += web_sidebar.Size.Width;
            }

            // 圖片位置
            photoRect = new Rectangle(width, 0, 45, 45);
            width += 45;

            // 設定暱稱的位置
            if (NicName == null)
            {
                // A null nickname becomes four spaces, so a gap is measured and drawn. Otherwise
                // the name goes through PublicData.UserString with 6, and the result is stored
                // back in the static NicName, so it is processed again on every paint.
                NicName = "    ";
            }
            else
            {
                NicName = NicString(NicName, 6);
            }

            NicNameWidth = WindowsApi.GetTextLength(NicName, PageFont).X;
            int nicNameHeight = WindowsApi.GetTextLength(NicName, PageFont).Y;

            using (Brush brush = new SolidBrush(TextBackColorB))
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                // Text and icons are centred vertically at (height - item height) / 2: in a
                // 25-pixel bar, 15-pixel text is drawn at y 5.
                e.Graphics.DrawString(NicName, PageFont, brush, width, ((this.Size.Height - nicNameHeight) / 2));
                width += NicNameWidth;
            }

            //進行圖片的呈現
            e.Graphics.DrawImage(i_userId, width, (heightSet - i_userId.Size.Height) / 2, i_userId.Size.Width, i_userId.Size.Height);
            userIdRect = new Rectangle(width, (heightSet - i_userId.Size.Height) / 2, i_userId.Size.Width, i_userId.Size.Height);
            width += i_userId.Size.Width;
            UserIdWidth = WindowsApi.GetTextLength(UserId, PageFont).X;
            int userIdHeight = WindowsApi.GetTextLength(UserId, PageFont).Y;
            //進行字串的呈現
            using (Brush brush = new SolidBrush(TextBackColorB))
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(UserId, PageFont, brush, width, ((this.Size.Height - userIdHeight) / 2));
                width += UserIdWidth;
            }
            //進行圖片的呈現
            e.Graphics.DrawImage(i_userName, width, (heightSet - i_userName.Size.Height) / 2, i_userName.Size.Width, i_userName.Size.Height);
            userNameRect = new Rectangle(width, (heightSet - i_userName.Size.Height) / 2, i_userName.Size.Width, i_userName.Size.Height);
            width += i_userName.Size.Width;
            //進行字串的呈現
            UserNameWidth = WindowsApi.GetTextLength(UserName, PageFont).X;
            int userNameHeight = WindowsApi.GetTextLength(UserName, PageFont).Y;
            using (Brush brush = new SolidBrush(TextBackColorB))
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(UserName, PageFont, brush, width, ((this.Size.Height - userNameHeight) / 2));
                width += UserNameWidth;
            }

            //設定圖片服務+禮物+充值的位置
            width = this.Size.Width;

            width -= _member.Size.Width;
            e.Graphics.DrawImage(_member, width, (heightSet - _member.Size.Height) / 2,
             _member.Size.Width,
            _member.Size.Height);
            // The right-side hit rectangles start at y 0 with the image height, not at the centred
            // y used for drawing.
            memberRect = new Rectangle(width, 0, _member.Size.Width, _member.Size.Height);

            width -= _cs.Size.Width;
            e.Graphics.DrawImage(_cs, width, (heightSet - _cs.Size.Height) / 2,
             _cs.Size.Width,
             _cs.Size.Height);
                 csRect = new Rectangle(width, 0, _cs.Size.Width, _cs.Size.Height);

            width -= _gift.Size.Width;
            e.Graphics.DrawImage(_gift, width, (heightSet - _gift.Size.Height) / 2,
                 _gift.Size.Width,
                 _gift.Size.Height);
            giftRect = new Rectangle(width, 0, _gift.Size.Width, _gift.Size.Height);


            width -= _pay.Size.Width;
            e.Graphics.DrawImage(_pay, width, (heightSet - _pay.Size.Height) / 2,
                 _pay.Size.Width,
                 _pay.Size.Height);
            payRect = new Rectangle(width, 0, _pay.Size.Width, _pay.Size.Height);

            // 畫 查詢
            Point textPoint = WindowsApi.GetTextLength(point, PageFont);
            pointWidth = textPoint.X;  //寬度
            pointHeight = textPoint.Y; //高度
            width -= pointWidth;

            // 把背景長寬縮小
            using (Brush brush = new SolidBrush(TextBackColorW))
            {
                // The label box is 2 pixels wider and 4 taller than the text: for text 28 by 12 it
                // is 30 by 16, placed at y 4 in a 25-pixel bar.
                Size labelSize = new Size(pointWidth + 2, pointHeight + 4);
                serchPointRect = new Rectangle(width, (this.Size.Height - labelSize.Height) / 2, labelSize.Width, labelSize.Height);

                // 把直線變成 弧度
                using (GraphicsPath path = CreateRound(serchPointRect, 6))
                using (Brush back = new SolidBrush(textBack))
                {
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    e.Graphics.FillPath(back, path);
                }

                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(point, PageFont, brush, width + 4, ((this.Size.Height - labelSize.Height) / 2) + 2);
            }

            width -= i_point.Size.Width;
            e.Graphics.DrawImage(i_point, width, (heightSet - i_point.Size.Height) / 2,
                 i_point.Size.Width,
                 i_point.Size.Height);
            pointRect = new Rectangle(width, 0, i_point.Size.Width, i_point.Size.Height);

        }

        /// <summary>
        /// 判斷滑鼠是否有按在功能列的圖片上
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private int GetImageRect(int x, int y)
        {
            // Each test is a strict interior check, so a point on a rectangle's edge misses it.
            // Rectangles are tried in the order member, gift, service, pay, points label, sidebar,
            // and the first hit wins.
            if (!(x <= this.memberRect.X || x >= this.memberRect.Right || y <= this.memberRect.Y || y >= this.memberRect.Bottom))
            {
                return 5; //member
            }
            if (!(x <= this.giftRect.X || x >= this.giftRect.Right || y <= this.giftRect.Y || y >= this.giftRect.Bottom))
            {
                return 6; //gift
            }
            if (!(x <= this.csRect.X || x >= this.csRect.Right || y <= this.csRect.Y || y >= this.csRect.Bottom))
            {
                return 7; //cs
            }
            if (!(x <= this.payRect.X || x >= this.payRect.Right || y <= this.payRect.Y || y >= this.payRect.Bottom))
            {
                return 8; //pay
            }
            if (!(x <= this.serchPointRect.X || x >= this.serchPointRect.Right || y <= this.serchPointRect.Y || y >= this.serchPointRect.Bottom))
            {
                return 9; //serchpoint
            }
            // Until a paint runs with isGamePage set, sidebarRect is the empty default, and no x
            // can be both above 0 and below 0, so it never matches.
            if (!(x <= this.sidebarRect.X || x >= this.sidebarRect.Right || y <= this.sidebarRect.Y || y >= this.sidebarRect.Bottom))
            {
                return 10; //sidebar;
            }
            // 0 means no button; codes 5 to 10 are the values the mouse handlers switch on.
            return 0;
        }

        /// <summary>
        /// 功能列按下去
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _MouseUp(Object sender, MouseEventArgs e)
        {
            // 左鍵作用
            if (e.Button == MouseButtons.Left)
            {
                // Acts on release: codes 6, 7 and 8 go unchanged to OpenSubForm, 5 opens the
                // member menu and 9 queries points. Other codes, including the sidebar's 10, do
                // nothing here.
                switch (GetImageRect(e.X, e.Y))
                {
                    case 5: //member
                        {
                            FunAchieve.ShowMenuPanel();
                            break;
                        }
                    case 6: //gift
                        {
                            FunAchieve.OpenSubForm(6);
                            break;
                        }
                    case 7: //cs
                        {
                            FunAchieve.OpenSubForm(7);
                            break;
                        }
                    case 8: //pay
                        {
                            FunAchieve.OpenSubForm(8);
                            break;
                        }
                    case 9: //serchpoint
                        {
                            GetUserPoint();
                            break;
                        }


                }
            }
        }


        private void _MouseDown(Object sender, MouseEventArgs e)
        {
            // 左鍵作用
            if (e.Button == MouseButtons.Left)
            {
                // Only a left press on the sidebar matters here: it clears the hover flag, so the
                // next paint shows the plain sidebar image.
                switch (GetImageRect(e.X, e.Y))
                {                 
                    case 10: //sidebar;
                        {
                            web_sidebar = i_web_sidebar_close;
                            isSiteOver = false;
                            break;
                        }
                }
            }
            // Repaints on every press, whatever was hit.
            this.Refresh();
        }

        private void _MouseMove(Object sender, MouseEventArgs e)
        {
            // All buttons are reset first, so at most one shows its hover image after this move,
            // and moving off a button restores its normal image.
            DifSetting();

            switch (GetImageRect(e.X, e.Y))
            {
                case 5: //member
                    {
                        _member = i_member_oven;
                        break;
                    }
                case 6: //gift
                    {
                        _gift = i_gift_oven;
                        break;
                    }
                case 7: //cs
                    {
                        _cs = i_cs_oven;
                        break;
                    }
                case 8: //pay
                    {
                        _pay = i_pay_oven;
                        break;
                    }

                case 9: //serchpoint
                    {
                        // The points label has no hover image; it only shows a hand cursor.
                        Cursor = Cursors.Hand;

                        break;
                    }
                case 10: // sidebar
                    {
                        SiteBarSet();
                        break;
                    }
                default:
                    {
                        DifSetting();
                        break;
                    }
            }

            // Repaints the whole bar on every mouse move.
            Refresh();
        }

        /// <summary>
        /// 還原按鈕圖片與游標
        /// </summary>
        private void DifSetting()
        {
            _pay = i_pay;
            _member = i_member;
            _cs = i_cs;
            _gift = i_gift;
            _clean = i_clean;
            Cursor = Cursors.Default;
            // Resetting isSiteOver is what clears the sidebar hover, because OnPaint chooses the
            // image from that flag.
            web_sidebar = i_web_sidebar_close;
            isSiteOver = false;
        }

        private void SiteBarSet()
        {
            isSiteOver = true;
            web_sidebar = i_web_sidebar_close_hover;
        }
        /// <summary>
        /// 功能列離開
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void _MouseLeave(Object sender, EventArgs e)
        {
            // Leaving the bar clears any hover left by the last move.
            DifSetting();
            Refresh();
        }

        /// <summary>
        /// 功能列Size改變
        /// </summary>
        /// <param name="eventargs"></param>
        protected override void OnResize(EventArgs eventargs)
        {
            // Button positions depend on the panel width, so a resize must repaint to move them
            // and their hit rectangles.
            base.Refresh();
        }

        public void FormResize()
        {
            Refresh();
        }

        private void BackgroundWorkerComplete(Object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                i_photo = Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(PublicData.UserDataDir + "xz.png")));
            }
            catch { }

            Refresh();
        }


        #region 查詢點數狀態的方法
        //查詢點數狀態的方法
        private void GetUserPoint()
        {
            string url = "https://funservice.pellarel.com/funservice/user/points?jsoncallback=?";

            // A new browser is created for each query and disposed in DocumentCompleted after the
            // reply has been read.
            WebBrowser web = new FunWebBrowser();

            // 阻止快顯表單
            web.IsWebBrowserContextMenuEnabled = false;
            //禁止拖放
            web.AllowWebBrowserDrop = false;
            //開啟完成後會執行DocumentCompleted
            web.DocumentCompleted += DocumentCompleted;
            //開啟網址
            web.Navigate(url);
        }

        private void DocumentCompleted(Object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            FunWebBrowser newBrowser = (FunWebBrowser)sender; //取出物件
            string html = newBrowser.DocumentText;

            try
            {
                // The reply must be a JSON object whose normal_points and gift_points parse as
                // integers: "120" and "30" give the label "150". A non-JSON reply, a missing key
                // (null, so ToString throws) or a non-integer lands in the catch and shows the
                // message box instead.
                JObject points = JObject.Parse(html);
                string norPoint = points["normal_points"].ToString();
                string giftPoint = points["gift_points"].ToString();
                int total = int.Parse(norPoint) + int.Parse(giftPoint);
                point = total.ToString();

                Refresh();
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("無法取得數據，請稍後再試！");
            }

            //釋放資源
            newBrowser.Dispose();
        }
        #endregion


        /// <summary>
        /// 把窗體的框框變為 弧形
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        private GraphicsPath CreateRound(Rectangle rect, int radius)
        {

            // The path runs clockwise from the top-left: top edge, then arcs and edges around the
            // right, bottom and left sides, ending with the top-left arc. Each arc sits in a
            // radius-by-radius box, so with 6 the corners curve with a 3-pixel radius. The top and
            // left edges sit one pixel outside rect.
            GraphicsPath path = new GraphicsPath();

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

        /// <summary>
        /// Removes the WS_CLIPCHILDREN style from the panel.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // With this bit cleared, the panel's painting is not clipped away from the areas
                // covered by its child controls.
                cp.Style &= ~0x02000000;  // Turn off WS_CLIPCHILDREN
                return cp;
            }
        }

        public static string NicString(string oldstring, int _count)
        {
            // Delegates to PublicData.UserString with the same count; OnPaint passes 6.
            return PublicData.UserString(oldstring, _count);
        }
    }

}

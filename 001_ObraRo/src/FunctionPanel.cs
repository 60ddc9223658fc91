/*
 * Draws a custom top-docked toolbar with user details, clickable icons and a points pill, and
 * turns mouse input into toolbar actions. OnPaint lays out items left to right from the left edge
 * and right to left from the right edge. It saves each item's bounds in rectangle fields, and
 * GetImageRect later reads those fields to turn a mouse position into an item code. The mouse
 * handlers use that code to swap hover images, change the cursor, or call into FunctionAchieve,
 * then repaint. Clicking the points item loads a web document, and the sum of two fields in it
 * replaces the points label.
 */
using FunClass;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Web;
using System.ComponentModel;

namespace ObraRo
{
    /// <summary>
    /// A double-buffered Panel that does all its own drawing and hit-testing; it hosts no child
    /// controls of its own.
    /// </summary>
    public class FunctionPanel : Panel
    {
        /// <summary>
        /// Captured once when the type initializes, so each file name below is appended directly to
        /// this prefix.
        /// </summary>
        private static string RefPath = PublicData.ResourcesPath;

        /// <summary>
        /// Each button has three images: the normal one, the hover one ("oven"), and the underscore
        /// field holding whichever of the two OnPaint should draw now.
        /// </summary>
        private Image i_pay;
        private Image i_pay_oven;
        private Image _pay;

        private Image i_member;
        private Image i_member_oven;
        private Image _member;

        private Image i_cs;
        private Image i_cs_oven;
        private Image _cs;

        private Image i_gift_oven;
        private Image i_gift;
        private Image _gift;

        private Image i_point;

        private Image i_clean_oven;
        private Image i_clean;
        private Image _clean;

        private Image i_userId;
        private Image i_userName;

        private Image i_web_sidebar_open;
        private Image i_web_sidebar_close;
        private Image i_web_sidebar_open_hover;
        private Image i_web_sidebar_close_hover;
        private Image web_sidebar;

        private Image i_photo;
       
        /// <summary>
        /// Every click action except the points lookup is passed to this object.
        /// </summary>
        private FunctionAchieve FunAchieve;
        /// <summary>
        /// All measured and drawn text uses this font, so width calculations and drawing always
        /// agree.
        /// </summary>
        private Font PageFont = new Font("新細明體", 10f, FontStyle.Regular, GraphicsUnit.Point, (byte)136);
        private Color TextBackColorW = FunClass.PublicData.HexColor("FFFFFF");
        private Color TextBackColorB = FunClass.PublicData.HexColor("000000");
        private Color textBack = FunClass.PublicData.HexColor("#3e77e0");
        private Color niccolor = FunClass.PublicData.HexColor("#0066ff");

        /// <summary>
        /// These are static, so their values are shared by every FunctionPanel instance and can be
        /// set without an instance reference.
        /// </summary>
        public  static bool isGamePage;
        public  static string UserId;
        public  static string UserName;
        public  static string NicName = "多帳號設置";

        public  string userIconUrl;
        
        /// <summary>
        /// These widths are recomputed during OnPaint, so values written between paints only last
        /// until the next paint.
        /// </summary>
        private int NicNameWidth;
        private int UserIdWidth;
        private int UserNameWidth;

        private int pointWidth;
        private int pointHeight;
        private int heightSet;

        /// <summary>
        /// Hit areas saved by the last OnPaint. Before the first paint they are all empty, and
        /// GetImageRect's strict bounds then match nothing, so it returns 0.
        /// </summary>
        private Rectangle userIdRect;
        private Rectangle userNameRect;
        private Rectangle photoRect;
        private Rectangle memberRect;
        private Rectangle csRect;
        private Rectangle giftRect;
        private Rectangle payRect;
        private Rectangle pointRect;

        private Rectangle serchPointRect;
        private Rectangle sidebarRect;
        private Rectangle NicNameRect;

        /// <summary>
        /// Text inside the points pill; it starts as the query label and is replaced by the fetched
        /// total.
        /// </summary>
        private string point = "查詢";
        /// <summary>
        /// True while the cursor is over the sidebar toggle; OnPaint uses it to choose the hover
        /// image.
        /// </summary>
        private bool isSiteOver = false;

        /// <summary>
        /// Loads every image, sets up docking and mouse handlers, and measures the initial points
        /// label.
        /// </summary>
        public FunctionPanel()
        {
            this.DoubleBuffered = true;
            // Image.FromFile throws if a file is missing, so every listed resource must exist
            // under RefPath before the panel can be built.
            i_pay =  Image.FromFile(RefPath+ "nav_pay.png");
            i_pay_oven = Image.FromFile(RefPath + "nav_pay_hover.png");

            i_member = Image.FromFile(RefPath + "nav_member.png");
            i_member_oven = Image.FromFile(RefPath + "nav_member_hover.png");

            i_cs = Image.FromFile(RefPath + "nav_service.png");
            i_cs_oven = Image.FromFile(RefPath + "nav_service_hover.png");

            i_gift_oven = Image.FromFile(RefPath + "nav_gift_hover.png");
            i_gift = Image.FromFile(RefPath + "nav_gift.png");

            i_point = Image.FromFile(RefPath + "nav_pay_refresh.png");

            i_clean_oven= Image.FromFile(RefPath + "fn_clean_gache_hover.png");
            i_clean = Image.FromFile(RefPath + "fn_clean_gache.png");

            i_userId = Image.FromFile(RefPath + "user_uid.png");
            i_userName = Image.FromFile(RefPath + "user_email.png");

            i_web_sidebar_open = Image.FromFile(RefPath + "web_sidebar_open.png");
            i_web_sidebar_close = Image.FromFile(RefPath + "web_sidebar_close.png");
            i_web_sidebar_open_hover = Image.FromFile(RefPath + "web_sidebar_open_hover.png");
            i_web_sidebar_close_hover = Image.FromFile(RefPath + "web_sidebar_close_hover.png");

            // Each button starts in its normal state; DifSetting restores this same state after a
            // hover.
            _pay = i_pay;
            _member = i_member;
            _gift = i_gift;
            _clean = i_clean;
            _cs = i_cs;

            i_photo = Image.FromFile(RefPath + "m.png");

            // Docking to the top makes the parent set the width, so the 165 given below only
            // stands until layout; the 25-pixel height is kept and is the heightSet that OnPaint
            // centres items on.
            this.Dock = DockStyle.Top;
            this.BackColor = FunClass.PublicData.HexColor("#f5f5f5");
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin =new Padding(0);
            this.Padding = new Padding(0);
            this.Size = new System.Drawing.Size(165, 25);

            // Input goes only through these four handlers; every one of them hit-tests against the
            // rectangles saved by the last paint.
            this.MouseLeave += this._MouseLeave;
            this.MouseUp += this._MouseUp;
            this.MouseDown += this._MouseDown;
            this.MouseMove += this._MouseMove;

            Point size =FunClass.WindowsApi.GetTextLength(point, PageFont);
            pointWidth = size.X;
            pointHeight = size.Y;

            FunAchieve = new FunctionAchieve();
            Volume2 volume = new Volume2();
            volume.GetCurrVolume(BoxForm.procHeard);
            // The sidebar toggle starts in the non-hover closed image.
            web_sidebar = i_web_sidebar_close;
        }

        /// <summary>
        /// Stores the identity fields, two of them static, but does not repaint. The widths are
        /// measured with this.Font, while OnPaint measures again with PageFont.
        /// </summary>
        public void UpdateUserData(string user_Id,string Username,string userIcon)
        {
            UserId = user_Id;
            UserName = Username;
            userIconUrl = userIcon;
            UserIdWidth = FunClass.WindowsApi.GetTextLength(UserId, this.Font).X;
            UserNameWidth = FunClass.WindowsApi.GetTextLength(UserName, this.Font).X;
        }

        /// <summary>
        /// Stores the label and measures it without repainting; the new text only shows after the
        /// next paint.
        /// </summary>
        public void UpdatePoint( string pointstring)
        {
            point = pointstring;
            Point size = FunClass.WindowsApi.GetTextLength(point, PageFont);
            pointWidth = size.X;
            pointHeight = size.Y;

        }

        /// <summary>
        /// Replaces the stored photo image without triggering a repaint.
        /// </summary>
        public void UpdateUserPhoto(Image photo)
        {
            i_photo = photo;
        }
        

        /// <summary>
        /// Runs two layout cursors. updateX moves right from 0 across the sidebar, user id, user
        /// name and multi-account pill. updateX_pt moves left from the panel width across member,
        /// service, gift, pay, the points pill and the refresh icon. Each step records a hit
        /// rectangle for GetImageRect.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            heightSet = this.Size.Height;
            int updateX = 0;
            // The sidebar toggle takes up space only on game pages; on other pages sidebarRect
            // keeps whatever value it had before.
            if(isGamePage)
            {
                if(isSiteOver)
                {
                    web_sidebar = i_web_sidebar_close_hover;
                }
                else
                {
                    web_sidebar = i_web_sidebar_close;
                }
                e.Graphics.DrawImage(web_sidebar, updateX, 0, web_sidebar.Size.Width, web_sidebar.Size.Height);
                sidebarRect = new Rectangle(updateX, 0, web_sidebar.Size.Width, web_sidebar.Size.Height);
                updateX += web_sidebar.Size.Width;
            }

            // Example: off a game page with a 20-wide id icon, the icon sits at x=50 and the id
            // text at x=70. With 60 px of id text, the name icon then starts at x=130.
            photoRect = new Rectangle(updateX, 0, 45, 45);

            // The user block starts 50 pixels after the sidebar, or after 0 when there is no
            // sidebar.
            updateX += 50;

            e.Graphics.DrawImage(i_userId, updateX, 
                (heightSet -i_userId.Size.Height) / 2, 
                i_userId.Size.Width, 
                i_userId.Size.Height);

            userIdRect = new Rectangle(updateX, (heightSet - i_userId.Size.Height) / 2, 
                i_userId.Size.Width, i_userId.Size.Height);

            updateX += i_userId.Size.Width;

            // Text widths are measured again on every paint. Widths set by UpdateUserData and
            // UpdatePoint are overwritten here.
            UserIdWidth = FunClass.WindowsApi.GetTextLength(UserId, PageFont).X;
            int userIdHeight = WindowsApi.GetTextLength(UserId, PageFont).Y;

            using (Brush textBrush = new SolidBrush(TextBackColorB))
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(UserId, PageFont, textBrush, updateX, (this.Size.Height - userIdHeight) / 2);
                updateX += UserIdWidth;
            }

            e.Graphics.DrawImage(i_userName, updateX, (heightSet - i_userName.Size.Height) / 2, i_userName.Size.Width, i_userName.Size.Height);
            userNameRect = new Rectangle(updateX, (heightSet - i_userName.Size.Height) / 2, i_userName.Size.Width, i_userName.Size.Height);
            updateX += i_userName.Size.Width;

            UserNameWidth =FunClass.WindowsApi.GetTextLength(UserName, PageFont).X;
            int userNameHeight = WindowsApi.GetTextLength(UserName, PageFont).Y;

            using (Brush textBrush = new SolidBrush(TextBackColorB))
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(UserName, PageFont, textBrush, updateX, (this.Size.Height - userNameHeight) / 2);
                // Subtracting 8 moves the multi-account pill 8 pixels back over the end of the
                // name text.
                updateX += UserNameWidth - 8;
            }

            // The pill is 2 pixels wider and 4 pixels taller than the text and is centred
            // vertically. The text is drawn 4 pixels in and 2 pixels down from the pill's top-left
            // corner.
            NicNameWidth = FunClass.WindowsApi.GetTextLength(NicName, PageFont).X;
            int nicNameHeight = WindowsApi.GetTextLength(NicName, PageFont).Y;
            using (Brush textBrush = new SolidBrush(TextBackColorW))
            {
                Size nicNameSize = new Size(NicNameWidth + 2, nicNameHeight + 4);
                NicNameRect = new Rectangle(updateX, (this.Size.Height - nicNameSize.Height) / 2, nicNameSize.Width, nicNameSize.Height);
                using (GraphicsPath path = CreateRound(NicNameRect, 6))
                using (SolidBrush fill = new SolidBrush(niccolor))
                {
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    e.Graphics.FillPath(fill, path);  //背景颜色
                }
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(NicName, PageFont, textBrush, updateX + 4, (this.Size.Height - nicNameSize.Height) / 2 + 2);//文本
                NicNameRect = new Rectangle(updateX, (this.Size.Height - nicNameSize.Height) / 2, nicNameSize.Width, nicNameSize.Height);
                updateX += NicNameWidth;
            }

            // Right-side layout example: on a 600-wide panel with 40-wide icons, member sits at
            // 560, service at 520, gift at 480 and pay at 440.
            int updateX_pt = this.Size.Width;
            updateX_pt -= _member.Size.Width;
            e.Graphics.DrawImage(_member, updateX_pt, (heightSet - _member.Size.Height) / 2, _member.Size.Width, _member.Size.Height);
            // Right-side hit rectangles start at y=0 and use the image height, while the images
            // themselves are drawn vertically centred, so the hit area can sit higher than the
            // drawn icon.
            memberRect = new Rectangle(updateX_pt, 0, _member.Size.Width, _member.Size.Height);
            updateX_pt -= _cs.Size.Width;
            e.Graphics.DrawImage(_cs, updateX_pt, (heightSet - _cs.Size.Height) / 2, _cs.Size.Width, _cs.Size.Height);
            csRect = new Rectangle(updateX_pt, 0, _cs.Size.Width, _cs.Size.Height);

            updateX_pt -= _gift.Size.Width;
            e.Graphics.DrawImage(_gift, updateX_pt, (heightSet - _gift.Size.Height) / 2, _gift.Size.Width, _gift.Size.Height);
            giftRect = new Rectangle(updateX_pt , 0, _gift.Size.Width, _gift.Size.Height);

            updateX_pt -= _pay.Size.Width;
            e.Graphics.DrawImage(_pay, updateX_pt, (heightSet - _pay.Size.Height) / 2, _pay.Size.Width, _pay.Size.Height);
            payRect = new Rectangle(updateX_pt, 0, _pay.Size.Width, _pay.Size.Height);

            // The label is measured again here because DocumentCompleted can change point without
            // calling UpdatePoint.
            Point size = FunClass.WindowsApi.GetTextLength(point, PageFont);
            pointWidth = size.X;
            pointHeight = size.Y;

            // Continuing the example, a 26-wide label puts the pill at x=414 with width 28, and a
            // 20-wide refresh icon then lands at x=394.
            updateX_pt -= pointWidth;
            using (Brush textBrush = new SolidBrush(TextBackColorW))
            {
                Size labelSize = new Size(pointWidth + 2, pointHeight + 4);
                serchPointRect = new Rectangle(updateX_pt, (this.Size.Height - labelSize.Height) / 2, labelSize.Width, labelSize.Height);
                using (GraphicsPath path = CreateRound(serchPointRect, 6))
                using (SolidBrush fill = new SolidBrush(textBack))
                {
                    e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    e.Graphics.FillPath(fill, path);  //背景颜色
                }
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                e.Graphics.DrawString(point, PageFont, textBrush, updateX_pt + 4, (this.Size.Height - labelSize.Height) / 2 + 2);//文本
            }

            updateX_pt -= i_point.Size.Width;
            e.Graphics.DrawImage(i_point, updateX_pt, (heightSet - i_point.Size.Height) / 2, i_point.Size.Width, i_point.Size.Height);
            pointRect = new Rectangle(updateX_pt , 0, i_point.Size.Width, i_point.Size.Height);
        }
        
        /// <summary>
        /// Maps a client point to an item code: 5 member, 6 gift, 7 cs, 8 pay, 9 point (the pill or
        /// its refresh icon), 10 sidebar, 11 multi-account, and 0 for none. Bounds are strict, so a
        /// point on any edge counts as a miss. The first match wins.
        /// </summary>
        private int GetImageRect(int x,int y)
        {
            // Items are tested in a fixed order, so if rectangles overlap, the item tested earlier
            // decides the code.
            Boolean onMember = ((x > memberRect.X) && (x < memberRect.Right)) &&
                         ((y > memberRect.Y) && (y < memberRect.Bottom));

            if (onMember)
            {
                return 5;
            }

            Boolean onGift = ((x > giftRect.X) && (x < giftRect.Right)) &&
                         ((y > giftRect.Y) && (y < giftRect.Bottom));

            if (onGift)
            {
                return 6;
            }

            Boolean onCs = ((x > csRect.X) && (x < csRect.Right)) &&
                         ((y > csRect.Y) && (y < csRect.Bottom));

            if (onCs)
            {
                return 7;
            }

            Boolean onPay = ((x > payRect.X) && (x < payRect.Right)) &&
                         ((y > payRect.Y) && (y < payRect.Bottom));

            if (onPay)
            {
                return 8;
            }

            Boolean onPoint = (((x > serchPointRect.X) && (x < serchPointRect.Right)) &&
                         ((y > serchPointRect.Y) && (y < serchPointRect.Bottom))) ||
                         (((x > pointRect.X) && (x < pointRect.Right)) &&
                         ((y > pointRect.Y) && (y < pointRect.Bottom)));

            if (onPoint)
            {
                return 9;
            }

            // On a page that has never been painted as a game page, sidebarRect is still empty and
            // can never match.
            Boolean onSidebar = ((x > sidebarRect.X) && (x < sidebarRect.Right)) &&
                        ((y > sidebarRect.Y) && (y < sidebarRect.Bottom));

            if (onSidebar)
            {
                return 10;
            }

            Boolean onNicName = ((x > NicNameRect.X) && (x < NicNameRect.Right)) &&
                        ((y > NicNameRect.Y) && (y < NicNameRect.Bottom));

            if (onNicName)
            {
                return 11;
            }

            return 0;

        }

        /// <summary>
        /// Actions fire on left-button release. Codes that GetImageRect can return but that have no
        /// case here (0 and 10) do nothing.
        /// </summary>
        private void _MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int item = GetImageRect(e.X, e.Y);

                switch (item)
                {
                    case 1://reload:
                        FunAchieve.Reload();
                        break;
                    case 3://cache:
                        FunAchieve.DeleteCache();
                        break;
                    case 5://member:
                        FunAchieve.ShowMenuPanel();
                        break;
                    case 6://gift:
                        FunAchieve.OpenSubForm(6);
                        break;
                    case 7://cs:
                        FunAchieve.OpenSubForm(7);
                        break;
                    case 8://pay:
                        FunAchieve.OpenSubForm(8);
                        break;
                    case 9://point:
                        // This starts an asynchronous lookup; the label changes only when
                        // DocumentCompleted succeeds.
                        GetUserPoint();
                        break;
                    case 11://多帳號
                        FunAchieve.DoMulitiUser();
                        break;
                    case 2://Owner
                    case 4://userid
                    case 10://close:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only the sidebar toggle reacts on press, not on release. Pressing it calls SiteBerSet
        /// and drops the hover look.
        /// </summary>
        private void _MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int item = GetImageRect(e.X, e.Y);

                switch (item)
                {
                    case 10://close:
                        FunAchieve.SiteBerSet();
                        isSiteOver = false;
                        web_sidebar = i_web_sidebar_close;
                        break;
                    default:
                        break;
                }
            }
            // This repaints on every press, for any button and anywhere on the panel.
            this.Refresh();
        }

        /// <summary>
        /// Each move first resets every hover image and the cursor, then applies hover for at most
        /// one item. Moving from one button to another therefore never leaves two buttons
        /// highlighted.
        /// </summary>
        private void _MouseMove(object sender, MouseEventArgs e)
        {
            DifSetting();
            int item = GetImageRect(e.X,e.Y);

            switch (item)
            {
                case 5://member:
                    _member = i_member_oven;
                    break;
                case 6://gift:
                    _gift = i_gift_oven;
                    break;
                case 7://cs:
                    _cs = i_cs_oven;
                    break;
                case 8://pay:
                    _pay = i_pay_oven;
                    break;
                case 9://point:
                    this.Cursor = Cursors.Hand;
                    break;
                case 10://close:
                    // Sets the hover flag that OnPaint reads when choosing the sidebar image.
                    SiteBarSet();
                    break;
                case 11://多帳號
                    this.Cursor = Cursors.Hand;
                    break;
                default:
                    DifSetting();
                    break;
            }
            this.Refresh();
        }

        /// <summary>
        /// Restores normal images, the default cursor and the non-hover sidebar; both the move and
        /// leave handlers depend on it to clear hover state.
        /// </summary>
        private void DifSetting()
        {
            _pay = i_pay;
            _member = i_member;
            _cs = i_cs;
            _gift = i_gift;
            _clean = i_clean;
            this.Cursor = Cursors.Default;
            web_sidebar = i_web_sidebar_close;
            isSiteOver = false;
        }

        private void SiteBarSet()
        {
            isSiteOver = true;
            web_sidebar = i_web_sidebar_close_hover;
        }

        /// <summary>
        /// Without this, a hover image would stay drawn after the cursor leaves the panel, because
        /// no further MouseMove would arrive to reset it.
        /// </summary>
        public void _MouseLeave(object sender, EventArgs e)
        {
            DifSetting();
            this.Refresh();
        }

        /// <summary>
        /// Repaints immediately so the right-aligned group, whose positions come from the current
        /// width, follows the new size.
        /// </summary>
        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            base.Refresh();
        }

        /// <summary>
        /// Lets outside code force the same immediate repaint.
        /// </summary>
        public void FormResize()
        {
            this.Refresh();
        }

        /// <summary>
        /// Attempts to reload the photo from a file in the user data directory. Any load failure is
        /// swallowed and the old image kept, and the panel repaints either way.
        /// </summary>
        private void BackgroundWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                i_photo = Image.FromFile(PublicData.UserDataDir + "xz.png");
            }
            catch
            {

            }
            this.Refresh();
        }

        /// <summary>
        /// Each call creates a new browser, so repeated clicks can start several lookups at once;
        /// each browser is released in its own completion handler.
        /// </summary>
        private void GetUserPoint()
        {
            string url = "http://service.example/funservice/user/points?jsoncallback=?";
            

            FunWebBrowser web = new FunWebBrowser();
            web.IsWebBrowserContextMenuEnabled = false;
            web.AllowWebBrowserDrop = false;
            // The result is handled only through this event; GetUserPoint returns before any data
            // arrives.
            web.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.DocumentCompleted);
            web.Navigate(url);
        }

        /// <summary>
        /// The whole document text must parse as a single JSON object with normal_points and
        /// gift_points. Example: 120 and 30 give a label of "150".
        /// </summary>
        private void DocumentCompleted(Object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            FunWebBrowser wb =(FunWebBrowser)sender;
            String documentContents = wb.DocumentText;
            try
            {
                JObject points = JObject.Parse(documentContents);

                string pointNo = points["normal_points"].ToString();
                string pointGi = points["gift_points"].ToString();

                // A missing key (null token), text that is not an integer, or a value outside the
                // Int32 range throws and goes to the catch below. An overflowing sum is not caught
                // this way, because the addition is unchecked by default.
                int total = int.Parse(pointNo) + int.Parse(pointGi);

                point = total.ToString();
                this.Refresh();
            }
            catch(Exception web_ex)
            {
                // The detailed exception is logged only in debug mode; the user always sees the
                // same generic message.
                if (BoxForm.isDebug)
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " + web_ex.ToString());
                MessageBox.Show("無法取得數據，請稍後再試！");
            }
            // Runs after both the success and the failure path, so the browser is disposed once
            // per completed document.
            wb.Dispose();
        }

        /// <summary>
        /// Builds a rounded outline by joining edges and corner arcs clockwise from the top-left.
        /// The arc box is radius by radius, so a value of 6 draws each corner as a 6-pixel ellipse
        /// quarter. The top and left edges sit one pixel outside the rectangle.
        /// </summary>
        private GraphicsPath CreateRound(Rectangle rect, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            // GraphicsPath joins each added segment to the end of the previous one, so the gaps
            // between lines and arcs are filled in automatically.
            path.AddLine(rect.Left + radius - 1, rect.Top - 1, rect.Right -radius , rect.Top - 1);
            path.AddArc(rect.Right - radius, rect.Top - 1, radius, radius, 270F, 90F);

            path.AddLine(rect.Right, rect.Top + radius, rect.Right, rect.Bottom - radius);
            path.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0F, 90F);
            path.AddLine(rect.Right - radius, rect.Bottom, rect.Left + radius, rect.Bottom);
            path.AddArc(rect.Left - 1, rect.Bottom - radius, radius, radius, 90F, 90F);

            path.AddLine(rect.Left - 1, rect.Top + radius, rect.Left - 1, rect.Bottom - radius);
            path.AddArc(rect.Left - 1, rect.Top - 1, radius, radius, 180F, 90F);
            return path;
        }

        /// <summary>
        /// Clearing WS_CLIPCHILDREN means that painting on this panel's surface is not clipped
        /// around any child windows it might hold.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams Params = base.CreateParams;
                Params.Style &= ~0x02000000; // Turn off WS_CLIPCHILDREN
                return Params;
            }
        }

        /// <summary>
        /// Passes both arguments straight to PublicData.UserString and returns its result
        /// unchanged.
        /// </summary>
        public static string NicString(string oldstring, int _count)
        {
            return PublicData.UserString(oldstring, _count);
        }

    }
}

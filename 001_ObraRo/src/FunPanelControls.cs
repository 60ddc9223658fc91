/*
 * Builds and runs the top strip of the main window: a horizontally scrolling row of tabs, each
 * tied to a Chromium browser or a hosted application window, with a left and a right side panel
 * that hold scroll arrows and window controls. AddRootPanel must run first. It creates the strip
 * and, through ControlsPanel, the side panels; until RightPanel exists, ResizePanel only forwards
 * the window state. xCreateNewTabPanel adds a tab per URL, or reuses the one that URL already has,
 * and hands it to AppControls to start its browser. Clicking selects a tab; closing removes it
 * together with its browser and its OBJDictionary entries. All state sits in static fields shared
 * by these methods: the panels, the selected tab and the root tab's handle.
 */
using CefSharp;
using CefSharp.WinForms;
using FunClass;
using FunClass.browser;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static FunClass.PublicData;

namespace ObraRo
{
    /// <summary>
    /// Static holder for the tab strip; every member is static, so there is exactly one strip per
    /// process.
    /// </summary>
    class FunPanelControls
    {

        /// <summary>
        /// Height of the whole strip; the tab height (30) and the Y position of every tab (35) are
        /// derived from it.
        /// </summary>
        private static int ThisHeight = 35;
        private static int PageHeight = ThisHeight - 5;
        private static int HeightLocation = ThisHeight;
        /// <summary>
        /// Sum of all tab widths, recomputed by each ResizePanel call and compared with the strip
        /// width to decide whether the arrows show.
        /// </summary>
        private static int TotelSize = 0;
        /// <summary>
        /// Off-screen label used only to measure tab captions; AddRootPanel gives it
        /// FunPanel.PageFont, and before that GetBaseSize measures with the label's default font.
        /// </summary>
        private static Label testLabel = new Label();
        private static xSendMessage xs = new xSendMessage();
        /// <summary>
        /// Arrow labels draw their glyphs in Webdings, created with gdiCharSet 2, the GDI symbol
        /// character set.
        /// </summary>
        public static Font ConFont = new Font("Webdings", 16f, FontStyle.Regular, GraphicsUnit.Point, 2);
        public static xPanel RootPanel;
        public static xPanel MainPanel;
        public static xPanel RightPanel;
        public static xPanel LeftPanel;
        /// <summary>
        /// Currently selected tab, kept equal to FunPanel.SelectPage by SetSelectPage.
        /// </summary>
        public static FunPanel SelectPage;
        /// <summary>
        /// Tab chosen by ReSelectPage when the selected tab is closed; xCloserPage scrolls to it
        /// afterwards.
        /// </summary>
        public static FunPanel newSelectPanel;
        /// <summary>
        /// Window handle of the first tab ever created; tabs are compared against it to recognise
        /// the root tab, which cannot be closed and is always laid out at x = 0.
        /// </summary>
        public static IntPtr rootPage;
        public static ChromiumWebBrowser rootBrowser;
        static Image u_photo = Image.FromFile(FunClass.PublicData.ResourcesPath + "m.png");
        static Label GoRight;
        static Label GoLeft;
        static ControlsPanel hp;
        public static FunctionPanel2 f2;
        private static bool isMouseTack = false;
        public static int RightPanelNewWidth;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int ShowScrollBar(IntPtr hWnd, int bar, int show);

        /// <summary>
        /// Creates MainPanel (docked top, dragging the window through WindwsMove) and inside it
        /// RootPanel, the scrolling container that will hold the tabs, then adds the side panels
        /// and returns MainPanel for the form to host.
        /// </summary>
        public static xPanel AddRootPanel()
        {
            testLabel.AutoSize = true;
            testLabel.Font = FunPanel.PageFont;
            MainPanel = new xPanel();
            MainPanel.Padding = new Padding(0);
            MainPanel.Margin = new Padding(0);
            MainPanel.BackColor = Color.Transparent;
            MainPanel.Dock = DockStyle.Top;
            MainPanel.Location = new Point(0, 0);
            MainPanel.Size = new Size(50, ThisHeight);

            WindwsMove mw = new WindwsMove(new Point(0, 0));
            MainPanel.MouseMove += new MouseEventHandler(mw.Panel_MouseMove);
            MainPanel.MouseDown += new MouseEventHandler(mw.Panel_MouseDown);
            MainPanel.MouseUp += new MouseEventHandler(mw.Panel_MouseUp);
            
            RootPanel = new xPanel();
            RootPanel.AutoScroll = true;
            RootPanel.ClientSize = new Size(2000, 50);
            RootPanel.Padding = new Padding(0);
            RootPanel.Margin = new Padding(0);
            RootPanel.BackColor = Color.Transparent;
            RootPanel.Dock = DockStyle.Bottom;
            RootPanel.Location = new Point(0, 0);
            RootPanel.Size = new Size(50, ThisHeight);
            RootPanel.AutoScrollPosition = new Point(0, 0);

            // Reading RootPanel.Handle creates the native window so it can be subclassed; with bar
            // 3 (SB_BOTH) and show 0 the scroll bars stay hidden and scrolling is left to the
            // arrow labels.
            SetScrollBar(RootPanel.Handle, 3, 0);
            MainPanel.Controls.Add(RootPanel);

            return ControlsPanel(MainPanel);
        }

        public static void SetSelectPage(FunPanel panel)
        {
            SelectPage = panel;
            FunPanel.SelectPage = panel;
        }

        /// <summary>
        /// Opens a tab for Url or, if the URL already has one in GameSignList, just selects that
        /// tab and returns.
        /// </summary>
        public static void xCreateNewTabPanel(string Url, ChromiumWebBrowser WebBrowser, ApplicationHost AppBrowser)
        {
            if (OBJDictionary._GameSign.Count > 0 && OBJDictionary._GameSign.ContainsKey(Url))
            {
                _Click(OBJDictionary.GameSignList[Url]);
                return;
            }         
            
            // Starting width only; ResizePanel recomputes every tab width from its caption right
            // after.
            int PanelWidth = 150;
            int pindex = 0;
            // The new index is one past the value of the last entry enumerated, e.g. indexes 0, 1,
            // 3 give 4; an empty list gives 0, which marks the root tab.
            if (OBJDictionary._PageList.Count > 0)
            {
                foreach (int i in OBJDictionary._PageList.Values)
                {
                    pindex = i;
                }
                pindex++;
            }
            else
            {
                pindex = 0;
            }

            
                FunPanel PBox = new FunPanel();
                PBox.Click += new EventHandler(FunPanel_Click);
                PBox.MouseUp += new MouseEventHandler(FunPanel_MouseUp);

                // The first tab becomes the root tab: its handle and browser are remembered in
                // rootPage and rootBrowser, and it gets a fixed caption while other tabs start
                // with a placeholder.
                if (pindex == 0)
                {
                    PBox.isRootPage = true;
                    rootPage = PBox.Handle;
                    PBox.Text = "晴 空 遊";
                    rootBrowser = WebBrowser;
                }
                else
                {
                    PBox.Text = ".";
                }

                // The new tab is selected before layout, so UpdateOTHE inside ResizePanel paints
                // it with the selected colours.
                SetSelectPage(PBox);
              
                PBox.Size = new Size(PanelWidth, PageHeight);
                PBox.Location = new Point(0, HeightLocation);
                RootPanel.Controls.Add(PBox);
                OBJDictionary.AppPageList.Add(PBox, pindex);

                // Removing before adding keeps Dictionary.Add from throwing if the URL already has
                // an entry.
                OBJDictionary.GameSignList.Remove(Url);
                OBJDictionary.GameSignList.Add(Url, PBox);

                ResizePanel(null);
                // Runs last, after the tab is registered and laid out, so the browser start-up can
                // find the tab in OBJDictionary.
                AppControls.xWorkingStartForWebBrowser(PBox, Url, WebBrowser, AppBrowser);
            
        }

        /// <summary>
        /// A left-button release inside the tab's close area asks for confirmation and closes the
        /// tab; other releases do nothing here.
        /// </summary>
        private static void FunPanel_MouseUp(object sender, MouseEventArgs e)
        {
            FunPanel tp = (FunPanel)sender;

            if (e.Button == MouseButtons.Left)
            {
                if (tp.GetColseRect(e.X, e.Y))
                {
                    CloserPage(tp);
                }
            }
        }

        public static void FunPanel_Click(object sender, EventArgs e)  //Panel Click
        {
            FunPanel PBox = (FunPanel)sender;
            _Click(PBox);
        }
        /// <summary>
        /// Selects a tab, brings its content panel (if one is registered) and the tab itself to the
        /// front, then repaints all tabs; a failure while bringing panels forward is logged and the
        /// repaint still runs.
        /// </summary>
        public static void _Click(FunPanel panel)
        {
            SetSelectPage(panel);

            try
            {              
                Panel p = OBJDictionary.GetTabToBPanel(panel);

                if (p != null)
                {
                    p.BringToFront();
                }
                panel.BringToFront();
                panel.Refresh();
            }
            catch(Exception es)
            {
                PublicData.LogString(MethodBase.GetCurrentMethod() + " " + es.ToString());
            }
            UpdateOTHE();

        }
        /// <summary>
        /// Shows the selected tab's browser and content panel and hides those of every other tab
        /// listed in TabToBrowser.
        /// </summary>
        public static void SetPageNoView()
        {
            if (OBJDictionary.TabToBrowser.Count > 0)
            {
                foreach (FunPanel tp in OBJDictionary.TabToBrowser.Keys)
                {
                    if (tp != SelectPage)
                    {
                        ChromiumWebBrowser browser = OBJDictionary.TabToBrowser[tp];
                        Panel p = OBJDictionary.GetTabToBPanel(tp);
                        p.Visible = false;
                        browser.Hide();
                    }
                    else
                    {
                        ChromiumWebBrowser browser = OBJDictionary.TabToBrowser[tp];
                        Panel p = OBJDictionary.GetTabToBPanel(tp);
                        p.Visible = true;
                        browser.Show();
                    }
                }
            }
        }
        /// <summary>
        /// Picks the tab to select when mainpanel goes away: its right-hand neighbour by index, or
        /// its left-hand one if it is last. Example with indexes 0, 1, 2: closing 1 selects 2,
        /// closing 2 selects 1.
        /// </summary>
        public static void ReSelectPage(FunPanel mainpanel)
        {
            int selectIndex = 0;
            Dictionary<int, FunPanel> pagesByIndex = new Dictionary<int, FunPanel>();
            // Builds an index-to-tab map; Remove before Add means a duplicated index keeps the tab
            // enumerated last instead of throwing.
            foreach (FunPanel tp in OBJDictionary._PageList.Keys)
            {
                if (tp == mainpanel)
                {
                    selectIndex = OBJDictionary._PageList[tp];
                }
                try
                {
                    pagesByIndex.Remove(OBJDictionary._PageList[tp]);
                    pagesByIndex.Add(OBJDictionary._PageList[tp], tp);
                }
                catch(Exception ex)
                {
                    PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
            // selectIndex is mainpanel's index (0 if it was not found). Moving past the last index
            // steps back instead.
            if (selectIndex + 1 > pagesByIndex.Count - 1)
            {
                selectIndex--;
            }
            else
            {
                selectIndex++;
            }
            // Only browser types 1 (Chromium) and 2 (hosted application) end the search; for any
            // other type, or an index with no tab, the loop runs out and newSelectPanel keeps its
            // old value even though SetSelectPage already ran.
            if (selectIndex > -1)
            {
                foreach (int index in pagesByIndex.Keys)
                {
                    if (selectIndex == index)
                    {
                        SetSelectPage(pagesByIndex[index]);
                        int browserType = OBJDictionary.GetBrowserType(pagesByIndex[index]);
                        if (browserType == 1)
                        {
                            ChromiumWebBrowser browser = OBJDictionary.GetWebBrowser(pagesByIndex[index]);
                            if (browser != null)
                            {
                                browser.BringToFront();
                            }

                            newSelectPanel = pagesByIndex[index];
                            OBJDictionary.TabToBPanel[pagesByIndex[index]].BringToFront();
                            pagesByIndex[index].BringToFront();
                            pagesByIndex[index].Refresh();
                            UpdateOTHE();
                            break;
                        }
                        else if (browserType == 2)
                        {
                            OBJDictionary.TabToIE[pagesByIndex[index]].BringToFront();
                            OBJDictionary.TabToIE[pagesByIndex[index]].Refresh();
                           
                            newSelectPanel = pagesByIndex[index];
                            OBJDictionary.TabToBPanel[pagesByIndex[index]].BringToFront();
                            pagesByIndex[index].BringToFront();
                            pagesByIndex[index].Refresh();
                            UpdateOTHE();
                            break;
                        }
                       
                    }
                }
            }
        }

        /// <summary>
        /// Closes a tab and tears down its browser. The order matters: a new tab is chosen while
        /// the closing one is still in the page list, then the tab is removed from the strip, its
        /// browser and lookup entries are released, and the tab is disposed last.
        /// </summary>
        public static void xCloserPage(FunPanel panel)
        {
            // The root tab is recognised by handle and is never closed.
            if (panel.Handle == rootPage)
            {
                return;
            }
            if (panel == SelectPage)
            {
                ReSelectPage(panel);
            }
            RootPanel.Controls.Remove(panel);
            try
            {
                int browserType = OBJDictionary.GetBrowserType(panel);
                if (browserType == 1)
                {
                    ChromiumWebBrowser browser = OBJDictionary.GetWebBrowser(panel);
                    if (browser != null)
                    {
                        // The Chromium browser is renamed and navigated to a blank page before
                        // CloseBrowser(true) forces it closed, and then its reverse lookup entry
                        // goes.
                        browser.Name = "AVC-089-077-12AZ";
                        browser.Load("about:blank");
                        browser.GetBrowser().CloseBrowser(true);

                        OBJDictionary.BrowserToTab.Remove(browser);
                    }
                }
                else if (browserType == 2)
                {
                    // For a hosted application, the host's reverse entry is removed and a message
                    // is sent to the window handle recorded for it in FunBrowserHost.AppClientId,
                    // passing this form's handle.
                    ApplicationHost host = OBJDictionary.GetAppHost(panel);
                    if (host != null)
                    {
                        OBJDictionary.IEToTab.Remove(host);

                        IntPtr hwnd = FunBrowserHost.AppClientId[host];
                        xSendMessage xs = new xSendMessage();
                        xs.send(hwnd, "1", 4, BoxForm.ThisHwnd);
                    }
                }
                AppControls.MainWebPanel.Controls.Remove(OBJDictionary.TabToBPanel[panel]);
                // the tab's content panel goes, and with it the browser it holds
                OBJDictionary.TabToBPanel[panel].Dispose();
                OBJDictionary.TabToBPanel.Remove(panel);
                OBJDictionary.TabToBrowser.Remove(panel);
            }
            catch (Exception ep)
            {
                PublicData.LogString(MethodBase.GetCurrentMethod() + " " + ep.ToString());
            }
            OBJDictionary.AppPageList.Remove(panel);
            // Re-lays out the remaining tabs and scrolls to the tab ReSelectPage chose.
            ResizePanel(newSelectPanel);

            // Dropping the URL entry means opening the same URL again creates a fresh tab instead
            // of reselecting this disposed one; the loop stops at the first match right after
            // removing it.
            if (OBJDictionary._GameSign.ContainsValue(panel))
            {
                foreach (string key in OBJDictionary._GameSign.Keys)
                {
                    FunPanel p = OBJDictionary.GameSignList[key];
                    if (p == panel)
                    {
                        OBJDictionary.GameSignList.Remove(key);
                        break;
                    }
                }
            }
            panel.Dispose();
        }
        /// <summary>
        /// Entry point for user-initiated closing: closes only if the user answers Yes in the
        /// confirmation box.
        /// </summary>
        public static void CloserPage(FunPanel panel)
        {
            DialogResult result = MessageBox.Show("是否確定關閉頁面？", "ObraRo", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                xCloserPage(panel);
            }
        }
        /// <summary>
        /// Repaints every tab: the selected one gets the select text and back colours, the rest the
        /// general ones; all tabs use the general close image.
        /// </summary>
        public static void UpdateOTHE()
        {
            foreach (FunPanel tp in OBJDictionary._PageList.Keys)
            {
                if(tp != SelectPage)
                {
                    tp.TextBackColor = tp.TextGeneralColor;
                    tp.PanelBackColor = tp.GeneralColor;
                    tp.CloseImage = tp.CloseGeneralImage;
                    tp.Refresh();
                }
                else
                {
                    tp.TextBackColor = tp.TextselectColor;
                    tp.PanelBackColor = tp.selectColor;
                    tp.CloseImage = tp.CloseGeneralImage;
                    tp.Refresh();
                }
            }
        }
        /// <summary>
        /// Lays the tabs out end to end, root tab at x = 0 and each following tab starting where
        /// the previous one ends. Example: root width 100 and tabs of 150 and 120 land at x = 100
        /// and 250.
        /// </summary>
        public static void ResizePanel(FunPanel selectPage = null)
        {
            FormResize();
            if (RightPanel != null)
            {
                // The page list is reordered before any widths are summed or positions set, so
                // layout follows that order.
                OBJDictionary.PagelistOrderBy();
                // Stored for other code; this method itself never reads it.
                RightPanelNewWidth = BoxForm.MainForm.Width - RightPanel.ClientSize.Width;

                TotelSize = 0;
                foreach (FunPanel tp in OBJDictionary._PageList.Keys)
                {
                    TotelSize += GetBaseSize(tp.Text);
                }

                int tabWidth;
                int nextX = 0;
                foreach (FunPanel tp in OBJDictionary._PageList.Keys)
                {
                    // AutoScroll is off while each tab is moved and back on before that tab is
                    // scrolled into view, so without selectPage the view ends on the last tab.
                    RootPanel.AutoScroll = false;
                    if (tp.Handle == rootPage)
                    {
                        tabWidth = GetBaseSize(tp.Text);
                        tp.Size = new Size(tabWidth, PageHeight);
                        tp.Location = new Point(0, HeightLocation);
                        nextX = tabWidth;
                    }
                    else
                    {
                        tabWidth = GetBaseSize(tp.Text);
                        tp.Size = new Size(tabWidth, PageHeight);
                        tp.Location = new Point(nextX, HeightLocation);
                        nextX += tabWidth;
                    }
                    RootPanel.AutoScroll = true;
                    RootPanel.AutoScrollOffset = new Point(-TotelSize, 0);
                    RootPanel.ScrollControlIntoView(tp);
                }

                if(selectPage !=null)
                {
                    RootPanel.AutoScrollOffset = new Point(-TotelSize, 0);
                    RootPanel.ScrollControlIntoView(selectPage);
                }

                // The arrows appear only when the tabs together are at least as wide as the strip.
                if (TotelSize >= RootPanel.Size.Width)
                {
                    GoRight.Visible = true;
                    GoLeft.Visible = true;
                }
                else
                {
                    GoRight.Visible = false;
                    GoLeft.Visible = false;
                }
                UpdateOTHE();
            }
        }
        /// <summary>
        /// Tab width is the measured caption width plus 46, clamped to 100..200. Example: a
        /// 30-pixel caption gives 76, raised to 100; 120 gives 166; 180 gives 226, cut to 200.
        /// </summary>
        public static int GetBaseSize(string value)
        {
            testLabel.Text = value;
            int width = FunClass.WindowsApi.GetTextLength(testLabel.Text, testLabel.Font).X + 46;
            if (width > 200)
            {
                return 200;
            }
            else if (width < 100)
            {
                return 100;
            }
            return width;

        }
        /// <summary>
        /// Passes the main form's window state to the controls panel once it exists; ResizePanel
        /// calls this before anything else.
        /// </summary>
        public static void FormResize()
        {
            if (hp != null)
            {
                hp.FormResize(BoxForm.MainForm.WindowState);
            }
        }
        /// <summary>
        /// Builds the right panel (window controls and FunctionPanel2, both reporting to BoxForm
        /// callbacks, plus the right arrow) and the left panel with the left arrow, adds them to
        /// rootPanel and wires window dragging on the side panels and on RootPanel. Both arrows
        /// start hidden until ResizePanel finds the tabs too wide.
        /// </summary>
        public static xPanel ControlsPanel(xPanel rootPanel)
        {
            RightPanel = new xPanel();
            RightPanel.BackColor = Color.Transparent;
            RightPanel.Dock = DockStyle.Right;
            RightPanel.Name = "RightPanel";
            RightPanel.Size = new Size(290, ThisHeight - 2);

            RightPanel.Location = new Point(50, 0);
            RightPanel.Padding = new Padding(0);
            RightPanel.Margin = new Padding(0);
            hp = new ControlsPanel();
            hp.onCallBack += new ControlsPanel.ControlsPanelEventHandler(BoxForm.ControlsPanelonCallBack);
            RightPanel.Controls.Add(hp);
            rootPanel.Controls.Add(RightPanel);


            f2 = new FunctionPanel2(BoxForm.procHeard); 
            f2.onCallBack += new FunctionPanel2.FunctionPanelEventHandler(BoxForm.FunctionPanel2onCallBack);
            RightPanel.Controls.Add(f2);

            rootPanel.Controls.Add(RightPanel);

            GoRight = new Label();
            GoRight.Text = "4";
            GoRight.Name = "goright";
            GoRight.Size = new Size(20, 20);
            GoRight.Padding = new Padding(0);
            GoRight.Cursor = Cursors.Hand;
            GoRight.MouseEnter += new EventHandler(GoRightMouseEnter);
            GoRight.MouseLeave += new EventHandler(GoRightMouseLeave);
            GoRight.BorderStyle = BorderStyle.None;
            GoRight.BackColor = Color.Transparent;
            // The right arrow sits at x = -10, against the left edge of the right panel, and
            // aligned with the panel's bottom.
            GoRight.Location = new Point(-10, RightPanel.Size.Height - GoRight.Size.Height);
            GoRight.Font = ConFont;
            GoRight.ForeColor = PublicData.HexColor("#FFFFFF");
            GoRight.MouseDown += new MouseEventHandler(SoclToR);
            GoRight.MouseUp += new MouseEventHandler(Rup);
            RightPanel.Controls.Add(GoRight);

            LeftPanel = new xPanel();
            LeftPanel.BackColor = Color.Transparent;
            LeftPanel.Dock = DockStyle.Left;
            LeftPanel.Name = "LeftPanel";
            LeftPanel.Size = new Size(54, ThisHeight - 2);
            LeftPanel.Padding = new Padding(0);
            LeftPanel.Margin = new Padding(0);
            LeftPanel.Location = new Point(0, 0);

            GoLeft = new Label();
            GoLeft.Text = "3";
            GoLeft.MouseDown += new MouseEventHandler(SoclToL);
            GoLeft.MouseUp += new MouseEventHandler(Lup);
            GoLeft.BorderStyle = BorderStyle.None;
            GoLeft.Font = ConFont;
            GoLeft.Name = "goleft";
            GoLeft.BackColor = Color.Transparent;
            GoLeft.Size = new Size(20, 20);
            GoLeft.Padding = new Padding(0);
            GoLeft.Cursor = Cursors.Hand;
            GoLeft.MouseEnter += new EventHandler(GoLeftMouseEnter);
            GoLeft.MouseLeave += new EventHandler(GoLeftMouseLeave);
            GoLeft.Location = new Point(LeftPanel.Size.Width - 20, LeftPanel.Size.Height - GoLeft.Size.Height);
            GoLeft.ForeColor = PublicData.HexColor("#FFFFFF");
            LeftPanel.Controls.Add(GoLeft);

            rootPanel.Controls.Add(LeftPanel);

            GoRight.Visible = false;
            GoLeft.Visible = false;

            WindwsMove mw = new WindwsMove(new Point(0, 0));
            LeftPanel.MouseMove += new MouseEventHandler(mw.Panel_MouseMove);
            LeftPanel.MouseDown += new MouseEventHandler(mw.Panel_MouseDown);
            LeftPanel.MouseUp += new MouseEventHandler(mw.Panel_MouseUp);
            LeftPanel.MouseDoubleClick += new MouseEventHandler(mw.Panel_DoubleClick);

            // With the sizes set here this is 33 - 35 = -2, the vertical offset handed to
            // RootPanel's drag handler, whose horizontal offset is the left panel's width.
            int hcol = LeftPanel.Size.Height - RootPanel.Size.Height;
            WindwsMove mm = new WindwsMove(new Point(LeftPanel.Size.Width, hcol));
            RootPanel.MouseMove += new MouseEventHandler(mm.Panel_MouseMove);
            RootPanel.MouseDown += new MouseEventHandler(mm.Panel_MouseDown);
            RootPanel.MouseUp += new MouseEventHandler(mm.Panel_MouseUp);
            RootPanel.MouseDoubleClick += new MouseEventHandler(mm.Panel_DoubleClick);

            // Point is a value, so this handler keeps RightPanelNewWidth as it is at this moment.
            // That field is only set in ResizePanel, which does nothing while RightPanel is null,
            // so on the first call it passes the default 0.
            WindwsMove wmm = new WindwsMove(new Point(RightPanelNewWidth, 0)) ;
            RightPanel.MouseMove += new MouseEventHandler(wmm.Panel_MouseMove);
            RightPanel.MouseDown += new MouseEventHandler(wmm.RPanel_MouseDown);
            RightPanel.MouseUp += new MouseEventHandler(wmm.Panel_MouseUp);
            RightPanel.MouseDoubleClick += new MouseEventHandler(wmm.Panel_DoubleClick);
            GoLeft.BringToFront();
            return rootPanel;
        }

        /// <summary>
        /// The four hover handlers tint an arrow grey while the pointer is over it and set its
        /// colour back when the pointer leaves.
        /// </summary>
        public static void GoRightMouseEnter(object sender, EventArgs e)
        {
            GoRight.ForeColor = PublicData.HexColor("#999999");
        }

        public static void GoRightMouseLeave(object sender, EventArgs e)
        {
            GoRight.ForeColor = PublicData.HexColor("#FFFFFFFF");
        }

        public static void GoLeftMouseEnter(object sender, EventArgs e)
        {
            GoLeft.ForeColor = PublicData.HexColor("#999999");
        }

        public static void GoLeftMouseLeave(object sender, EventArgs e)
        {
            GoLeft.ForeColor = PublicData.HexColor("#FFFFFFFF");
        }

        /// <summary>
        /// AutoScrollPosition reads back negative but is set with positive values, so from X = -100
        /// this sets 150 and moves the view 50 pixels to the right; Y is set to 75 on every press.
        /// </summary>
        public static void SoclToR(object sender, MouseEventArgs e)
        {
            RootPanel.AutoScrollPosition = new Point (Math.Abs(RootPanel.AutoScrollPosition.X - 50), Math.Abs(-75));
        }

        /// <summary>
        /// Releasing either arrow only sets isMouseTack; nothing else in this class reads it.
        /// </summary>
        public static void Rup(object sender, MouseEventArgs e)
        {
            isMouseTack = true;
        }

        public static void SoclToL(object sender, MouseEventArgs e)
        {
            // From X = -100 this sets 90, which moves the view 10 pixels back to the left; it stops
            // at the left edge.
            RootPanel.AutoScrollPosition = new Point(Math.Abs(Math.Min(RootPanel.AutoScrollPosition.X + 10, 0)), Math.Abs(-75));
        }

        public static void Lup(object sender, MouseEventArgs e)
        {
            isMouseTack = true;
        }


        /// <summary>
        /// Subclasses the given window so ShowScrollBar(bar, show) is reapplied on each message;
        /// the SubWindow object is not kept by this class.
        /// </summary>
        public static void SetScrollBar(IntPtr p_ControlHandle, int p_Horz, int p_Show)
        {
            SubWindow sw = new SubWindow(p_Horz, p_Show);
            sw.AssignHandle(p_ControlHandle);
        }

        private class SubWindow : NativeWindow
        {
            private int m_Horz = 0;

            private int m_Show = 0;

            public SubWindow(int p_Horz, int p_Show)
            {
                m_Horz = p_Horz;
                m_Show = p_Show;
            }

            /// <summary>
            /// Calls ShowScrollBar before passing every message on, so a bar WinForms turns back on
            /// is switched off again by the next message.
            /// </summary>
            protected override void WndProc(ref Message m_Msg)
            {
                ShowScrollBar(m_Msg.HWnd, m_Horz, m_Show);
                base.WndProc(ref m_Msg);
            }
        }
    }
}

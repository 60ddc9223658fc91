/*
 * Pulls three links and an icon address out of a page's HTML for one panel. SaveHTML stores the
 * panel, browser and markup, then parses on a new thread. getHTML splits the markup at each '>'
 * and passes each piece to GetHtmlKeyValue, which records the icon href and the values of the tags
 * with ids obraro_gift, obraro_pay and obraro_service. The three links are joined with spaces into
 * the static GetURL dictionary keyed by panel. The static getters split that string again and fall
 * back to PublicData defaults for unknown panels. A found icon is saved under the ico folder and
 * passed to AppControls.UpdateIcon.
 */
using FunClass;
using CefSharp.WinForms;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using ObraRo;

namespace ObraRo
{
    class BrowserHtml
    {
        /// <summary>
        /// Shared by every instance and by BoxForm's WM_COPYDATA handler. Each value is "gift pay
        /// service" separated by single spaces.
        /// </summary>
        public static Dictionary<GeckoPanel, string> _List = new Dictionary<GeckoPanel, string>();

        public string HtmlDoc;
        string gameName;
        string imageUrl;

        string obraro_gift;
        string obraro_pay;
        string obraro_service;

        public static Dictionary<GeckoPanel, string> GetURL
        {
            get
            {
                // Recreates the dictionary if _List has been set to null.
                return _List ?? (_List = new Dictionary<GeckoPanel, string>());
            }
        }

        //取得客服點數贈送網址
        public static string GetServiceUrl(GeckoPanel web)
        {
            if (GetURL.ContainsKey(web))
            {
                string url = GetURL[web];
                // The indexes follow the join order in getHTML: 0 is gift, 1 is pay, 2 is service.
                // For example, "g p s" returns "s" here.
                string[] includes = url.Split(' ');
                return includes[2];
            }
            else
            {
                return FunClass.PublicData.RootServiceUrl;
            }
        }
        //取得點數贈送網址
        public static string GetGiftUrl(GeckoPanel web)
        {
            if (GetURL.ContainsKey(web))
            {
                string url = GetURL[web];
                string[] includes = url.Split(' ');
                return includes[0];
            }
            else
            {
                return FunClass.PublicData.RootGiftUrl;
            }
        }
        //取得點數購買網址
        public static string GetPayUrl(GeckoPanel web)
        {
            if (GetURL.ContainsKey(web))
            {
                string url = GetURL[web];
                string[] includes = url.Split(' ');
                return includes[1];
            }
            else
            {
                return FunClass.PublicData.RootPointUrl;
            }
        }

        /// <summary>
        /// Set by SaveHTML before its thread starts, then read by the worker threads when they
        /// store links or apply the icon.
        /// </summary>
        public GeckoPanel panel;
        public ChromiumWebBrowser browser;

        //取得HTML
        public void SaveHTML(GeckoPanel _panel, string Html, ChromiumWebBrowser _browser)
        {
            browser = _browser;
            panel = _panel;
            HtmlDoc = Html;
            // Parsing runs on a new thread for each call; the links it finds are stored on the UI
            // thread.
            Thread DownThread = new Thread(new ThreadStart(getHTML));
            DownThread.Start();
        }

        /// <summary>
        /// Set before a download thread starts and cleared when a download finishes, so getHTML
        /// does not start another download while it is set.
        /// </summary>
        bool isDownload;

        public void DownloadImageStart()
        {
            isDownload = true;
            Thread DownThread = new Thread(new ThreadStart(DownloadImage));
            DownThread.Start();
        }

        public void DownloadImage()
        {
            // Works on imageUrl as the parse last found it. A null URL just clears isDownload.
            string url = imageUrl;


            if (url == null)
            {
                isDownload = false;
                return;
            }
            string ImagePath = null;
            try
            {
                if (url.IndexOf("/") >= 0)
                {
                    int index = url.LastIndexOf("/");
                    string filename = url.Substring(index, url.Length - index);
                    filename = filename.Replace("/", "");
                    filename = System.IO.Path.GetFileName(filename);
                    if (string.IsNullOrEmpty(filename) || filename == "." || filename == "..")
                    {
                        isDownload = false;
                        return;
                    }

                    // The system's separator: the picture is saved by GDI+, which does not map
                    // backslashes under Mono.
                    string path = FunClass.PublicData.SaveDataDir + "ico" + System.IO.Path.DirectorySeparatorChar + filename;
                    // An icon already on disk is reused without downloading.
                    if (File.Exists(path))
                    {
                        ImagePath = path;
                    }
                    else
                    {
                        // The bytes are decoded as an image and saved again. Data that is not a
                        // picture throws, the catch swallows it, and ImagePath stays null.
                        using (System.Net.WebClient web = new System.Net.WebClient())
                        using (System.IO.MemoryStream ms =
                        new System.IO.MemoryStream(web.DownloadData(url)))
                        using (System.Drawing.Image image =
                            System.Drawing.Image.FromStream(ms))
                        {
                            image.Save(path);
                        }

                        ImagePath = path;
                    }
                    isDownload = false;
                }
            }
            catch
            {
                ;
            }
            // The icon is applied only when a path was obtained, and through BeginInvoke because
            // this runs on a worker thread.
            if (ImagePath != null)
            {
                if (BoxForm.MainForm.InvokeRequired)
                {
                    BoxForm.MainForm.BeginInvoke((MethodInvoker)delegate
                    {
                        AppControls.UpdateIcon(null, browser, ImagePath);
                    });
                }
            }
        }

        private void getHTML()
        {
            try
            {
                // Each piece holds one tag's attributes plus any text before it, so an attribute
                // is searched for within a single tag.
                string[] tags = HtmlDoc.Split('>');
                foreach (string html in tags)
                {
                    GetHtmlKeyValue(html);
                    if (obraro_service != null && obraro_pay != null && obraro_gift != null)
                    {
                        
                        string all = obraro_gift + " " + obraro_pay + " " + obraro_service;

                        // Stops at the first tag where all three links are known. They are stored on
                        // the UI thread, where they are read, so two pages' parses never write the
                        // dictionary at once; a second parse for the same panel replaces its links.
                        BoxForm.MainForm.BeginInvoke((MethodInvoker)delegate { GetURL[panel] = all; });
                        break;
                    }
                    // Once an icon href has been seen, a download starts. isDownload keeps later
                    // pieces from starting another one while it runs.
                    if (!isDownload && imageUrl != null)
                    {
                        DownloadImageStart();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// One piece can set several fields, and a later match overwrites an earlier one.
        /// </summary>
        private void GetHtmlKeyValue(string html)
        {
            if (html == null || html.Length < 1)
                return;
            ///抓取ICO值
            if (html.IndexOf("image/x-icon") >= 0)
            {
                string[] attributes = html.Split(' ');
                foreach (string attribute in attributes)
                {
                    string[] pair = attribute.Split('=');
                    // Needs href written with no spaces around '='; for example,
                    // href="/favicon.ico" gives /favicon.ico once the quotes are removed.
                    if (pair[0] == "href")
                    {
                        imageUrl = pair[1];
                        imageUrl = imageUrl.Replace("\"", "");
                    }
                }
            }

            //取得gift
            if (html.IndexOf("id=\"obraro_gift\"") >= 0)
            {
                obraro_gift = GetHtmlCode(html);
            }
            //取得pay
            if (html.IndexOf("id=\"obraro_pay\"") >= 0)
            {
                obraro_pay = GetHtmlCode(html);
            }
            //取得service
            if (html.IndexOf("id=\"obraro_service\"") >= 0)
            {
                obraro_service = GetHtmlCode(html);
            }
        }

        /// <summary>
        /// Reads game_name from comma-separated key=value text and strips quotes, tabs and spaces.
        /// For example, game_name="Demo" gives Demo.
        /// </summary>
        private void Getgamename(string html)
        {
            string text = html.Replace("\t", "");
            string[] fields = text.Trim().Split(',');

            foreach (string field in fields)
            {
                string[] pair = field.Trim().Split('=');
                if (pair[0] == "game_name")
                {
                    gameName = pair[1];
                    gameName = gameName.Replace("\"", "");
                    gameName = gameName.Trim();
                    gameName = gameName.Replace("\t", "");
                }
            }
        }

        /// <summary>
        /// Returns the tag's value, written before or after its id: after the first "value=", up
        /// to its closing quote, or up to the next space when unquoted. Without "value=" it
        /// returns null.
        /// </summary>
        private static string GetHtmlCode(string text)
        {
            int index = text.IndexOf("value=");
            if (index < 0) return null;
            string value = text.Substring(index, text.Length - index);
            value = value.Replace("value=", "");
            // Examples: value="a b" id=x gives "a b" from Split('"')[1]; value=abc id=x stops at
            // the first space and gives abc.
            value = value.StartsWith("\"") ? value.Split('"')[1] : value.Split(' ')[0];
            value = value.Replace("\"", "");
            return value;
        }
    }
}

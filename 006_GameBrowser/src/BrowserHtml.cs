/*
 * Keeps a static table that maps panels to space-separated gift, pay and service addresses, with
 * fixed PublicData addresses as the fallback, and scans page markup for an icon link. SaveHTML
 * stores the panel and markup in instance fields and starts a background thread. That thread
 * splits the markup at each '>' and hands every piece to GetHtmlKeyValue, which sets imageUrl.
 * DownloadImage reads imageUrl, keeps a copy of the image under BCefSetting.RootDir and sets it as
 * the main window icon on the UI thread.
 */
using CefSharp.WinForms;
using FunClass;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace GameBrowser
{
    class BrowserHtml
    {
        /// <summary>
        /// Each value must hold at least three space-separated fields, gift, pay and service in
        /// that order, or the getters below throw when they index the split result.
        /// </summary>
        public static Dictionary<Panel, String> _List = new Dictionary<Panel, string>();

        public static Dictionary<Panel, String> GetURL
        {
            get
            {
                return _List ?? (_List = new Dictionary<Panel, string>());
            }
        }

        String gameName;
        String imageUrl;
        bool isDownload;

        public Panel panel;
        public string HtmlDoc;

        public static String GetServiceUrl(Panel web)
        {
            if (_List.ContainsKey(web))
            {
                // Field 2 is the service address: for "g p s" this returns "s", while fields 0 and
                // 1 feed GetGiftUrl and GetPayUrl. A panel with no entry gets the PublicData
                // default.
                return GetURL[web].Split(' ')[2];
            }
            return PublicData.RootServiceUrl;
        }

        public static String GetGiftUrl(Panel web)
        {
            if (_List.ContainsKey(web))
            {
                return GetURL[web].Split(' ')[0];
            }
            return PublicData.RootGiftUrl;
        }

        public static String GetPayUrl(Panel web)
        {
            if (_List.ContainsKey(web))
            {
                return GetURL[web].Split(' ')[1];
            }
            return PublicData.RootPointUrl;
        }

        public void SaveHTML(Panel _panel, String Html)
        {
            panel = _panel;
            HtmlDoc = Html;
            // The new thread reads panel and HtmlDoc through getHTML, so both fields must be set
            // before Start.
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(getHTML));

            thread.Start();
        }

        public void DownloadImageStart()
        {
        }

        public void DownloadImage()
        {
            string imgurl = imageUrl;
            if (imgurl == null)
            {
                isDownload = false;
                return;
            }
            string ImagePath = null;
            try
            {
                // Without a '/' nothing is fetched and isDownload is left as it was.
                if (imgurl.IndexOf("/") >= 0)
                {
                    int lastIndex = imgurl.LastIndexOf("/");
                    // The file name is the text after the last '/': for "a/b/fav.ico" the
                    // substring is "/fav.ico", and the Replace leaves "fav.ico".
                    string imgName = imgurl.Substring(lastIndex, imgurl.Length - lastIndex);
                    imgName = imgName.Replace("/", "");

                    string path = BCefSetting.RootDir + imgName;
                    // The file name alone is the cache key, so an existing file of that name is
                    // reused without downloading.
                    if (File.Exists(path))
                    {
                        ImagePath = path;
                    }
                    else
                    {
                        System.Net.WebClient wc = new WebClient();
                        // Decoding through Image before saving means data that is not an image
                        // throws into the catch, and ImagePath stays null.
                        System.Drawing.Image.FromStream(new System.IO.MemoryStream(wc.DownloadData(imgurl))).Save(path);
                        ImagePath = path;
                    }
                    isDownload = false;
                }
            }
            catch
            {
            }
            // The window is changed only through BeginInvoke, and only when InvokeRequired is
            // true, that is, when this runs off the UI thread; a call made on the UI thread sets
            // no icon.
            if (ImagePath != null && GameBrowser.MainForm.InvokeRequired)
            {
                GameBrowser.MainForm.BeginInvoke(new MethodInvoker(() =>
                {
                    // The last three characters decide the case, so "fav.ico" is loaded as an
                    // Icon, while "fav.png" or "fav.ICO" falls back to PublicData.IconImage.
                    if (ImagePath.Substring(ImagePath.Length - 3, 3).Equals("ico"))
                    {
                        System.Drawing.Icon icon = new System.Drawing.Icon(ImagePath);
                        GameBrowser.MainForm.Icon = icon;
                    }
                    else
                    {
                        GameBrowser.MainForm.Icon = PublicData.IconImage;
                    }
                    GameBrowser.MainForm.ShowInTaskbar = true;
                }));
            }
        }

        private void getHTML()
        {
            try
            {
                // Each piece runs up to a '>', so one piece holds roughly one tag's opening text,
                // such as <link type="image/x-icon" href="/f.ico". Any exception ends the scan
                // silently.
                String[] tags = HtmlDoc.Split('>');
                foreach (String tag in tags)
                {
                    GetHtmlKeyValue(tag);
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

        private void GetHtmlKeyValue(String html)
        {
            if (html == null || html.Length < 1)
            {
                return;
            }

            // Only a tag with the icon MIME type is read; each space-separated token of the form
            // href=value sets imageUrl with its quotes removed.
            if (html.IndexOf("image/x-icon") >= 0)
            {
                foreach (String attribute in html.Split(' '))
                {
                    String[] pair = attribute.Split('=');
                    if (pair[0] == "href")
                    {
                        // Only pair[1] is kept, so a value that contains '=' is cut at it, and a
                        // later matching tag overwrites an earlier imageUrl.
                        imageUrl = pair[1];
                        imageUrl = imageUrl.Replace("\"", "");
                    }
                }
            }
        }

        private void Getgamename(string html)
        {
            foreach (String field in html.Replace("\t", "").Trim().Split(','))
            {
                String[] pair = field.Trim().Split('=');
                if (pair[0] == "game_name")
                {
                    gameName = pair[1];
                    gameName = gameName.Replace("\"", "");
                    gameName = gameName.Trim();
                    gameName = gameName.Replace("\t", "");
                }
            }
        }

        private static string GetHtmlCode(string text)
        {
            int start = text.IndexOf("value=");
            return text.Substring(start, text.Length - start).Replace("value=", "").Replace("\"", "");
        }

    }
}

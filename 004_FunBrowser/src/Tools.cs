/*
 * Works on each loaded page in the background: getHTML, started by SaveHTML on a new thread,
 * splits the page HTML into tags, picks out a shortcut icon link and the values of three elements
 * by id, and sends results to the host window. The icon is fetched on a second thread, cached in
 * an ico folder under PublicData.SaveDataDir, and its path sent with code NewIcon; the three
 * values go together with code 9. Static fields carry this state between the threads.
 * ChangeUserAgent is called by the form's constructor before any page loads.
 */
namespace FunBrowser
{
    using FunClass;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
	using System.Web;
    internal class Tools
    {
        /// <summary>
        /// Values read from the current page; reset at the start of each scan and sent once all
        /// three are set.
        /// </summary>
        private static string obraro_gift = null;
        private static string obraro_pay = null;
        private static string obraro_service = null;
        public static string currentProcessId;
        /// <summary>
        /// Set before the icon thread starts and cleared when it ends, so a scan does not start a
        /// second download meanwhile.
        /// </summary>
        private static bool isDownload = false;
        private const int NewIcon = 0x51;
        public static string userAgent = PublicData.GetUserAgent();
        private const int UrlmonOptionUseragent = 0x10000001;
        /// <summary>
        /// Last page text passed to SaveHTML, read by the getHTML thread.
        /// </summary>
        public static string HtmlDoc;
        /// <summary>
        /// Icon link found by GetICOURL or GetHtmlKeyValue, and below it the local file that icon
        /// was stored in.
        /// </summary>
        private static string ImageUrl;
        private static string ImagePath;
        [DllImport("ieframe.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool IESetProtectedModeCookie(string url, string name, string data, int flags);
        public static bool ChangeUserAgent(string skey, string authcode)
        {
            // Refreshes the stored agent string and applies it for the portal address; the result
            // is always true.
            userAgent = PublicData.GetUserAgent();
            WindowsApi.ChangeUserAgent("http://gameportal.example");
            return true;
        }

        public static void DownloadImage()
        {
            string uri = ImageUrl;
            // With no link found, the busy flag is cleared and nothing is sent.
            if (uri == null)
            {
                isDownload = false;
            }
            else
            {
                try
                {
                    int startIndex = uri.LastIndexOf("/");
                    string fileName = uri.Substring(startIndex, uri.Length - startIndex).Replace("/", "");
                    string path = PublicData.SaveDataDir + @"ico\" + fileName;
                    // A file already saved under that name is reused without downloading.
                    if (File.Exists(path)==true)
                    {
                        ImagePath = path;
                    }
                    else
                    {
                        byte[] buffer = new WebClient().DownloadData(uri);
                        // The bytes are decoded as an image and written to the cache path through
                        // Image.Save.
                        Image.FromStream(new MemoryStream(buffer)).Save(path);
                        ImagePath = path;
                    }
                }
                catch
                {
                    // An icon link that cannot be fetched or saved here (a relative one, one with a
                    // query, no icon folder) leaves the icon as it is.
                }
                isDownload = false;
                // ImagePath is not cleared between pages, so a path from an earlier icon is sent
                // when this fetch failed.
                if (ImagePath != null)
                {
                    new xSendMessage().send(FunBrowser.RootParenthWnd, ImagePath, NewIcon, FunBrowser.ThisParenthWnd);
                }
            }
        }

        public static void DownloadImageStart()
        {
            isDownload = true;
            new Thread(new ThreadStart(Tools.DownloadImage)).Start();
        }

        private static void getHTML()
        {
            try
            {
                // Each page is read afresh, so an earlier page's box values are not sent for it.
                obraro_gift = null;
                obraro_pay = null;
                obraro_service = null;
                // Splitting on '>' gives one chunk per tag, e.g. <link rel="icon"
                // type="image/x-icon" href="/f.ico" without its closing bracket.
                foreach (string str in HtmlDoc.Split(new char[] { '>' }))
                {
                    if ((isDownload == false) && GetICOURL(str))
                    {
                        DownloadImageStart();
                    }
                    GetHtmlKeyValue(str);
                    if ((obraro_service != null) && ((obraro_pay != null) && (obraro_gift != null)))
                    {
                        // Sent once, space-joined, e.g. gift "3", pay "10" and service "on" give
                        // "3 10 on"; the loop stops here, and a page lacking any of the three
                        // sends nothing.
                        string values = obraro_gift + " " + obraro_pay + " " + obraro_service;
                        new xSendMessage().send(FunBrowser.RootParenthWnd, values, 9, FunBrowser.ThisParenthWnd);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        private static bool GetICOURL(string html)
        {
            if (((html != null) && (html.Length >= 1)) && (html.IndexOf("image/x-icon") >= 0))
            {
                // Tokens are split at spaces, then at '=': href="/f.ico" gives "/f.ico" once
                // quotes are removed; only the part before a second '=' is kept.
                foreach (string str in html.Split(new char[] { ' ' }))
                {
                    string[] pair = str.Split(new char[] { '=' });
                    if (pair[0] == "href")
                    {
                        ImageUrl = pair[1];
                        ImageUrl = ImageUrl.Replace("\"", "");
                        // Stops at the first href in the chunk.
                        return true;
                    }
                }
            }
            return false;
        }

        private static void GetHtmlKeyValue(string html)
        {
            if ((html != null) && (html.Length >= 1))
            {
                // Same icon search as GetICOURL, but it keeps the last href in the chunk and
                // returns nothing.
                if (html.IndexOf("image/x-icon") >= 0)
                {
                    foreach (string str in html.Split(new char[] { ' ' }))
                    {
                        string[] pair = str.Split(new char[] { '=' });
                        if (pair[0] == "href")
                        {
                            ImageUrl = pair[1];
                            ImageUrl = ImageUrl.Replace("\"", "");
                        }
                    }
                }
                // Ids must match exactly, with double quotes; a chunk carrying several of them
                // gives each the same first value= attribute.
                if (html.IndexOf("id=\"obraro_gift\"") >= 0)
                {
                    obraro_gift = GetHtmlCode(html);
                }
                if (html.IndexOf("id=\"obraro_pay\"") >= 0)
                {
                    obraro_pay = GetHtmlCode(html);
                }
                if (html.IndexOf("id=\"obraro_service\"") >= 0)
                {
                    obraro_service = GetHtmlCode(html);
                }
            }
        }

        /// <summary>
        /// Returns the tag's value attribute, written before or after its id, with quotes
        /// removed, e.g. value="12" id="x" / gives "12".
        /// </summary>
        private static string GetHtmlCode(string html)
        {
            // With no "value=" in the chunk, IndexOf gives -1 and Substring throws; getHTML's
            // catch then ends the scan.
            int startIndex = html.IndexOf("value=");
            // The value ends at the first space, so value="a b" yields "a".
            string value = html.Substring(startIndex, html.Length - startIndex).Split(' ')[0];
            return value.Replace("value=", "").Replace("\"", "");
        }
		public static string URLEncode(string value){
			// HttpUtility.UrlEncode, e.g. "a b&c" becomes "a+b%26c".
			return HttpUtility.UrlEncode(value);
		}


        public static void SaveHTML(string Html)
        {
            HtmlDoc = Html;
            // Each page starts a new scan thread; the shared field is overwritten by the next
            // page.
            new Thread(new ThreadStart(Tools.getHTML)).Start();
        }
    }
}

/*
 * Downloads images for the browser UI on background threads. GetUserIcon runs DownloadUserIcon in
 * a BackgroundWorker, which URL-decodes the given address and replaces xz.png in the user data
 * directory with the downloaded image; RootFormTools.DownloadUserImageComplete handles completion.
 * DownloadImage is a DoWork handler that takes page HTML as its argument. It finds a favicon link
 * in that HTML, caches the image in the ico folder under the save-data directory, and records the
 * file in ImagePath, which callers read after the work ends.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using FunClass;

namespace ObraRo
{
    public class DownloadAnycs
    {
        public string ImagePath = null;

        public CefSharp.WinForms.ChromiumWebBrowser browser;
        public FunWebBrowser webview;

        public static void GetUserIcon(string usericon)
        {
            var worker = new BackgroundWorker();
            worker.RunWorkerCompleted += RootFormTools.DownloadUserImageComplete;
            worker.DoWork += DownloadUserIcon;
            worker.RunWorkerAsync(usericon);
        }

        public static void DownloadUserIcon(object sender, DoWorkEventArgs e)
        {
            string url = HttpUtility.UrlDecode((string)e.Argument);
            // The old file is deleted before the download, so a failed download leaves no xz.png;
            // any exception reaches the completion handler through e.Error.
            if (File.Exists(PublicData.UserDataDir + "xz.png"))
            {
                File.Delete(PublicData.UserDataDir + "xz.png");
            }
            // Sets the process-wide callback for ServicePointManager-based HTTPS requests, which
            // accepts a certificate only when it has no policy errors.
            ServicePointManager.ServerCertificateValidationCallback = ValidateRemoteCertificate;
            using (WebClient wc = new WebClient())
            using (MemoryStream ms = new MemoryStream(wc.DownloadData(url)))
            using (Image img = Image.FromStream(ms))
            {
                img.Save(PublicData.UserDataDir + "xz.png");
            }
        }

        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain,
            System.Net.Security.SslPolicyErrors error)
        {
            return error == System.Net.Security.SslPolicyErrors.None;
        }

        public void DownloadImage(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; the argument is the page HTML, and ImagePath stays
            // unchanged when no icon link is found or the download fails.
            var htmlCode = e.Argument.ToString();
            string url = GetImageUrl(htmlCode);
            if (url == null) return;
            try
            {
                int slash = url.LastIndexOfAny(new[] { '/', '\\' });
                string filename = url.Substring(slash, url.Length - slash);
                filename = filename.Replace("/", "").Replace("\\", "");
                string filepath = PublicData.SaveDataDir + "ico\\" + filename;
                Console.WriteLine(" Filename " + filepath);
                // An icon already on disk is reused without downloading; it is matched only by its
                // file name.
                if (File.Exists(filepath))
                {
                    Console.WriteLine(" File.Exists " + filename);
                    ImagePath = filepath;
                }
                else
                {
                    WebClient wc = new WebClient();
                    MemoryStream ms = new MemoryStream(wc.DownloadData(url));
                    Image img = Image.FromStream(ms);
                    img.Save(filepath);
                    ImagePath = filepath;
                    Console.WriteLine(" img.Sav " + filepath);
                }
            }
            catch (Exception q)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " +
                                         q);
                }
            }
        }

        /// <summary>
        /// Splits the HTML on '&gt;' and takes the first tag text that contains image/x-icon. In
        /// that tag, the first space-separated token whose part before '=' is exactly href supplies
        /// the part after it, with double quotes removed. For type="image/x-icon"
        /// href="/favicon.ico" this gives /favicon.ico, while a value containing '=' keeps only the
        /// text before it. The method returns null when nothing matches or parsing throws.
        /// </summary>
        private static string GetImageUrl(string _webDoc)
        {
            try
            {
                string retString = null;
                var tags = _webDoc.Split('>');
                foreach (var html in tags)
                {
                    if (html.IndexOf("image/x-icon") >= 0)
                    {
                        var attributes = html.Split(' ');
                        foreach (var attribute in attributes)
                        {
                            var pair = attribute.Split('=');
                            if (pair[0] == "href")
                            {
                                retString = pair[1];
                                retString = retString.Replace("\"", "");
                                return retString;
                            }
                        }
                    }
                }
            }
            catch (Exception q)
            {
                if (BoxForm.isDebug)
                {
                    PublicData.LogString(System.Reflection.MethodBase.GetCurrentMethod() + " " +
                                         q);
                }
            }
            return null;
        }
    }
}

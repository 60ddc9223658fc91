/*
 * Shared helpers for logging, date stamps and the download record. xLog writes only when debug is
 * on and the machine's public IP, fetched from a web page into thisIp, is one of the addresses in
 * iplist. Until that fetch succeeds, messages are dropped and each call starts another fetch
 * thread. LogString appends a timestamped line to a per-day file under the log folder, and
 * WriteDownloadFile appends to download.ini, which DownloadDetect.ReadLocalFile reads back.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Timers;
using System.IO;
using System.Threading;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using Fleck;
namespace BoxService
{
    class Tools
    {
        public static string thisIp=null;
        public static bool debug = true;
        public static string[] iplist = new string[] { "203.0.113.10", "203.0.113.11", "203.0.113.12","203.0.113.13"};
        public static string LogPath = AppDomain.CurrentDomain.BaseDirectory + "log\\";
        public static void xLog(string value)
        {
            if (debug == true && getipTrue() == true)
            {
                LogString(value);
            }
        }
        /// <summary>
        /// Returns yyyyMMdd text, which DownloadDetect.isCompareOverDate parses as an integer.
        /// </summary>
        public static string GetToDate()
        {
            //20151005
            DateTime dt = DateTime.Now;
            string time = dt.ToString("yyyyMMdd");
            time = time.Replace("/", "");
            return time;
        }

        public static void LogString(string value)
        {
            // Every failure is swallowed, so logging never throws into callers.
            try
            {
                DateTime dt = DateTime.Now;
                string time = dt.ToShortDateString();
                // The file name is the culture's short date with slashes removed, so a yyyy/MM/dd
                // short date gives yyyyMMdd.log.
                time = time.Replace("/", "");
                string Now = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
                value = Now + " " + value;
                string FilePath = LogPath + time + ".log";
                if (!File.Exists(FilePath))
                {
                    File.Create(FilePath).Close();
                }
                FileStream Fs = new FileStream(FilePath, FileMode.Append); ;
                StreamWriter sw = new StreamWriter(Fs, Encoding.UTF8);
                sw.Write(value + "\n"); ;
                sw.Close();
                Fs.Close();
            }
            catch { }
        }
        /// <summary>
        /// Each line is the url+filename key of an installed package; FileMode.Append creates
        /// download.ini if it is missing.
        /// </summary>
        public static void WriteDownloadFile(string value)
        {
            FileStream fsStream = new FileStream(DownloadDetect.LocalFile, FileMode.Append);
            StreamWriter sw = new StreamWriter(fsStream, Encoding.UTF8);
            sw.Write(value + "\n");
            sw.Close();
            fsStream.Close();
        }
        public static void GetIPAddress()
        {
            string URL = "http://www.gamehub.example/ip.php";
            string serverHtml = null;

            WebClient client = new WebClient();
            client.Proxy = null;
            try
            {
                serverHtml = client.DownloadString(URL);
                // thisIp stays null when the response is empty or the request fails, so getipTrue
                // keeps retrying.
                if (serverHtml != null && serverHtml.Length > 0)
                {
                    thisIp = serverHtml.Trim();
                }
            }
            catch (Exception ex)
            {
                if (debug == true) {
                 LogString(MethodBase.GetCurrentMethod() + " " + ex.ToString());
                }
            }
        }
        public static Boolean getipTrue()
        {

            if (thisIp != null)
            {
                try
                {


                    // The match is an exact string comparison against the trimmed response.
                    foreach (string ip in iplist)
                    {
                        if (ip.Equals(thisIp))
                        {
                            return true;
                        }

                    }
                }
                catch
                {
                }
            }
            else {
                // The fetch runs in the background, so this call still returns false.
                Thread checkthread= new Thread(GetIPAddress);
                checkthread.Start();
            }
            return false;
        }

    }
}

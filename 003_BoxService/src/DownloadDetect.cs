/*
 * Polls every 30 minutes for an update list and hands at most one new package per cycle to
 * FunDownload. Each timer tick starts a thread that checks connectivity, then resolves and pings
 * the list host. It then downloads index.ini into the Download folder and scans it for an entry
 * that is not past its date and not yet recorded in download.ini. The static isRuning flag keeps
 * cycles from overlapping: it is set before the network work and cleared here, in FunDownload or
 * in Unzip as each path ends.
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
using System.Runtime.InteropServices;
namespace BoxService
{
    class DownloadDetect
    {
        private System.Timers.Timer xtimer;
        /// <summary>
        /// 30 minutes in milliseconds (30 × 60 × 1000); the first check happens only after one full
        /// interval, not when the service starts.
        /// </summary>
        private int xInterval=1800000;

        private static string GetDownloadListHostname = "http://cdn.gamehub.example";
        public static string DownloadFileDir = AppDomain.CurrentDomain.BaseDirectory+"Download";//下載目錄
        /// <summary>
        /// Holds one line per installed package, the url and filename concatenated, appended by
        /// Tools.WriteDownloadFile after a successful unzip.
        /// </summary>
        public static string LocalFile = DownloadFileDir + "\\download.ini";
        /// <summary>
        /// Shared by every timer thread; a tick that finds it true does nothing, so only one cycle
        /// does network work at a time.
        /// </summary>
        public static bool isRuning = false;
      
        [DllImport("wininet.dll", EntryPoint="InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(int Description,int ReservedValue);
        /// <summary>
        /// Asks WinINet whether the machine reports any connection, passing zero for both
        /// arguments.
        /// </summary>
        public static Boolean IsConnectInternet()
        {
            return InternetGetConnectedState(0, 0);
        }
        public void start()
        {
        // The folder must exist before HttpDownload writes index.ini into it.
        CheckDirectory();
        xtimer = new System.Timers.Timer();
        xtimer.Enabled = true;
        xtimer.Interval = xInterval;
        xtimer.Elapsed += new System.Timers.ElapsedEventHandler(DownloadStart);
        xtimer.Start();
        }
        public void DownloadStart(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // The work runs on its own thread so the timer callback returns at once; overlapping
            // ticks are filtered by isRuning, not here.
            Thread xt = new Thread(DownloadCheckNetwork);
            xt.Start();
        }
        public void DownloadCheckNetwork()
        {
           
            // When either guard fails, the tick ends silently with no log, and the next tick tries
            // again.
            if ((isRuning == false)&&(IsConnectInternet()==true))
            {
                isRuning = true;
                //先確認是不是連到正常的網路
                string hostname = GetDownloadListHostname.Replace("http://", "");
                string ip = GetIpByHostName(hostname);
                
                if (this.Ping(ip) == true)
                {
                    
                    DownloadDoIt();
                }
                else
                {
                    isRuning = false;//超過特定秒數無回應則解除Download執行狀態
                }
            }
        }
        public void DownloadDoIt()
        {
            // Downloading overwrites the previous local copy of index.ini.
            string URL = GetDownloadListHostname + "/fgc/boxupdate/data/download/index.ini";
         
            if (this.HttpDownload(URL))//讀取待下載檔案
            {   
                ReadDownloadList();
            }
            else
            {
                isRuning = false;//失敗則解除該連線佔用狀態
            }
        }
        /// <summary>
        /// Lines starting with # are skipped; a usable line has exactly four comma fields: base
        /// URL, file name, install path and last valid day as yyyyMMdd.
        /// </summary>
        public void ReadDownloadList() //read index.ini
        {
            if (File.Exists(DownloadFileDir + "\\index.ini"))
            {
                string strLine;

                StreamReader xreader = new StreamReader(DownloadFileDir + "\\index.ini");
                
                while ((strLine = xreader.ReadLine()) != null)
                {
                    if (strLine.StartsWith("#")==false)
                    {
                        if (strLine.IndexOf(",")>=0)
                        {
                            String [] gStr=strLine.Split(',');
                            // An entry qualifies only while its date is today or later and
                            // url+filename is absent from download.ini; the break means one
                            // package per cycle, with later entries waiting for later ticks.
                            if ((gStr.Count()==4)&&(isCompareOverDate(gStr[3]))&&ReadLocalFile(gStr[0]+gStr[1]))//判斷是否在有效期限內
                            {
                                FunDownload newdownload = new FunDownload();
                                // Runs synchronously, so download and unzip finish before the
                                // reader closes and the flag is cleared below.
                                newdownload.downloadStart(gStr[0],gStr[1], gStr[2]);
                                break;
                            }
                        }
                        
                    }
                  
                }
                xreader.Close();
            }
            // Reached after the scan whether or not anything was downloaded, so the next tick can
            // run even when nothing qualified.
            isRuning = false;
        }

        /// <summary>
        /// Returns false when the key equals a whole line of download.ini, meaning the package is
        /// already installed; a missing file counts as nothing installed.
        /// </summary>
        public static bool ReadLocalFile(string value)//If 'true'后續的動作 ，If 'false'中斷後續的動作
        {
            if (File.Exists(LocalFile))
            {
                
                string strLine;
                

                 StreamReader xreader = new StreamReader(LocalFile);
               

                while ((strLine = xreader.ReadLine()) != null)
                {
                    
                    if (strLine.Equals(value))
                    {
                        xreader.Close();
                        return false;
                    }        
                }

                xreader.Close();
                
                return true;
                
                
               
            }

          return true;
        }
        /// <summary>
        /// Both sides are yyyyMMdd integers, so a later day is a larger number and an entry stays
        /// valid through the day it names. If the entry value fails to parse, the second parse is
        /// never reached and 0 &gt;= 0 returns true.
        /// </summary>
        public static bool isCompareOverDate(string downloaddate) //Now           Now<=Server Date 
        {
            int downloaddateValue = 0;
            int nowValue = 0;
            try
            {
                downloaddateValue = int.Parse(downloaddate);
                nowValue = int.Parse(Tools.GetToDate());
            }
            catch { }
                if (downloaddateValue >= nowValue)
                {
                    return true;
                }
            
            return false;
        }
        public static void CheckDirectory()
        {
            if (!Directory.Exists(DownloadFileDir))
            {
                Directory.CreateDirectory(DownloadFileDir);
            }
        }
        /// <summary>
        /// On any error it logs and returns false, which makes DownloadDoIt clear isRuning.
        /// </summary>
        private bool HttpDownload(string URL)//下載index.ini清單
        {
            WebClient client = new WebClient();
            try
            {
                client.DownloadFile(URL, DownloadFileDir + "\\index.ini");
                return true;
            }
            catch (Exception ex)
            {
                Tools.xLog(MethodBase.GetCurrentMethod() + " " + ex.ToString());
            }
            return false;
        }

       // send ICMP packet

        public bool Ping(string ip)
        { 
        // Sends a single echo with a 1000 ms timeout and DontFragment set; any status other than
        // Success counts as unreachable.
        Int32 timeout;byte[] sendData = null; 
        timeout = 1000; 
        sendData = System.Text.Encoding.ASCII.GetBytes("Test Data!"); 
        System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping(); 
        System.Net.NetworkInformation.PingOptions pingOptions = new System.Net.NetworkInformation.PingOptions();
        pingOptions.DontFragment = true;
        
        System.Net.NetworkInformation.PingReply pingReply;
        try { pingReply = pingSender.Send(ip, timeout, sendData, pingOptions); }
        catch (Exception) { return false; }//查不到主機（空字串）或網路錯誤都當作不通
        if (pingReply.Status == System.Net.NetworkInformation.IPStatus.Success){return true;}else{return false;}}

        //convert domain name to ip address
        public string GetIpByHostName(string hostName)
        {
            hostName = hostName.Trim();
            if (hostName == string.Empty)
                return string.Empty;
            try
            {
        
                // Only the first address is used; blank names and lookup failures both yield an
                // empty string.
                System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(hostName);
                
                return host.AddressList.GetValue(0).ToString();
                
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

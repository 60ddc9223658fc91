using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FunClass;
using System.Windows.Forms;

namespace ObraRo
{
    public class UpdatePatch
    {
        #region Start
        static string ConfigDoc = PublicData.srcPath + "\\config.ini"; //config路径
        public event UpdatePatchEventEventHandler onCallBack;  //定义一个事件  用以回调
        private string Error_Message;                           //更新失敗訊息
        private double LocalVersion;                            //当前版本
        public static Dictionary<double, string> _downloadlist = new Dictionary<double, string>();
        public static Dictionary<double, string> DownloadList
        {
            get { return _downloadlist ?? (_downloadlist = new Dictionary<double, string>()); }
        }
        public delegate void UpdatePatchEventEventHandler(object sender, UpdatePatchEvent e);
        /// <summary>
        /// 判断 onCallBack是否包含方法  有则回调
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnUpdatePatch(UpdatePatchEvent e)
        {
            if (onCallBack != null)
                onCallBack(this, e);   //回调onCallBack用以传递后台数据
        }
        public void EventCall(bool _is_Update, string _errormessage, string _cver) //新建public是调用 用以向后台传值
        {
            UpdatePatchEvent e = new UpdatePatchEvent(_is_Update, _errormessage, _cver);  //声明 事件类 数据
            OnUpdatePatch(e);
        }
        public void Start()
        {
            string indexText = null;
            string time = PublicData.GetCookieTime().ToString();
            string patchUrl = ReadPachURL();
            LocalVersion = double.Parse(ReadLocalVersion());
            if (patchUrl == null)
            {
                Error_Message = "讀取更新服務器位置失敗！";
                EventCall(false, Error_Message, LocalVersion.ToString());
                return;
            }
            patchUrl += "/index.ini?value=" + time;

            WebClient client = new WebClient
            {
                Proxy = null
            };
            try
            {
                indexText = client.DownloadString(patchUrl);
            }
            catch
            {
                Error_Message = "連接更新服務器失敗！";
                EventCall(false, Error_Message, LocalVersion.ToString());
                return;
            }

            if (indexText != null)
            {
                AddDownloadList(indexText);
            }
            if (_downloadlist.Count > 0)
            {
                _downloadlist =
                   _downloadlist.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
                Error_Message = null;
                EventCall(true, Error_Message, LocalVersion.ToString());
            }
            else
            {
                Error_Message = null;
                EventCall(false, Error_Message, LocalVersion.ToString());
            }
        }
        #endregion start

        #region update

        private void AddDownloadList(string value)
        {
            if (value.Length > 0 && value.IndexOf(';') > 0)
            {
                var entries = value.Split(';');
                foreach (var entry in entries)
                {
                    if (entry.Trim().Length > 5 && !entry.Trim().Substring(0, 1).Equals("#") && entry.IndexOf(',') > 0)
                    {
                        var fields = entry.Split(',');
                        var versionUrl = fields[1].Replace("url=", "");
                        versionUrl = versionUrl.Replace("\r\n", "");
                        double version = StringToDouble(fields[0]);
                        if (version > 0 && version > LocalVersion)
                        {
                            DownloadList.Add(version, versionUrl.Trim());
                        }
                    }
                }
            }
        }
        private double StringToDouble(string value)
        {
            double version = 0.0;
            value = value.Replace("ver=", "");
            if (value != null)
            {
                try
                {
                    version = double.Parse(value);
                }
                catch { }
            }
            return version;
        }
        public string ReadLocalVersion()
        {
            string line = null;
            if (File.Exists(PublicData.VersionDoc))
            {
                try
                {
                    var reader = new StreamReader(PublicData.VersionDoc);
                    line = reader.ReadLine();
                    reader.Close();
                    if (line != null)
                    {
                        return line;
                    }
                }
                catch { }
            }
            return "0.1";
        }

        //讀取升級服務器
        public static string ReadPachURL()
        {
            var reader = new StreamReader(ConfigDoc, Encoding.UTF8);
            string line;
            string patchUrl = null;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.IndexOf('#') != 0)
                {
                    patchUrl += FunEncode.desDecrypt(line);
                }
            }
            reader.Close();
            return patchUrl;
        }
        #endregion update
    }
}

/// <summary>
/// 事件类  
/// </summary>
public class UpdatePatchEvent : EventArgs
{
    private readonly bool is_Update;
    private readonly string Error_Message;
    private readonly string C_Ver;
    public UpdatePatchEvent(bool _is_Update, string _errormessage, string _c_ver) //新建一个public 保存后台传过来的数据
    {
        Error_Message = _errormessage;
        is_Update = _is_Update;
        C_Ver = _c_ver;
    }
    public bool isUpdate
    {
        get { return is_Update; }
    }
    public string CVer
    {
        get { return C_Ver; }
    }
    public string ErrorMessage
    {
        get { return Error_Message; }
    }
}

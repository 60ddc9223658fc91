using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace update
{
	internal class RunProcese
	{
		public delegate void RunEventHandler(object sender, RunEvent e);
		public static Dictionary<double, string> _unziplist = new Dictionary<double, string>();
		private string DownloadDIR;
		private string processId;
		private string _Error_Message;
		public event RunProcese.RunEventHandler onCallBack;
		public void EventCall(bool _is_stat, string _errormessage)
		{
			RunEvent e = new RunEvent(_is_stat, _errormessage);
			this.OnRunEvent(e);
		}
		protected virtual void OnRunEvent(RunEvent e)
		{
			if (this.onCallBack != null)
			{
				this.onCallBack(this, e);
			}
		}
		public static Dictionary<double, string> UnzipList
		{
			get
			{
				return RunProcese._unziplist ?? (RunProcese._unziplist = new Dictionary<double, string>());
			}
		}
		public void Start(string ddir, string pid)
		{
			this._Error_Message = null;
			this.DownloadDIR = ddir;
			this.processId = pid;
			this.GetAllFile();
		}
		public void GetAllFile()
		{
			DirectoryInfo dir = new DirectoryInfo(this.DownloadDIR);
			FileInfo[] files = dir.GetFiles("*.zip");
			FileInfo[] array = files;
			for (int i = 0; i < array.Length; i++)
			{
				FileInfo fi = array[i];
				if (!fi.Name.Equals(".") && !fi.Name.Equals(".."))
				{
					double fiversion = this.GetVer(fi.Name);
					if (fiversion > 0.0)
					{
						RunProcese.UnzipList.Add(fiversion, fi.FullName);
					}
				}
			}
			if (RunProcese.UnzipList.Count > 0)
			{
				RunProcese._unziplist = (from o in RunProcese._unziplist
				orderby o.Key
				select o).ToDictionary((KeyValuePair<double, string> o) => o.Key, (KeyValuePair<double, string> p) => p.Value);
				if (this.UnzipReady())
				{
					this.UnzipStart();
				}
			}
			else
			{
				this._Error_Message = "001 沒有需要更新的文件！";
				this.EventCall(false, this._Error_Message);
			}
		}
		public void UnzipStart()
		{
			foreach (double ver in RunProcese.UnzipList.Keys)
			{
				if (RunProcese.UnzipList[ver] != null && File.Exists(RunProcese.UnzipList[ver]))
				{
					if (!UnZip.DoUnZip(RunProcese.UnzipList[ver]))
					{
						this._Error_Message = "002 更新錯誤，請重新下載檔案！";
						this.EventCall(false, this._Error_Message);
						return;
					}
					if (this.StartDynamicLib(RunProcese.UnzipList[ver], ver))
					{
						continue;
					}
					this._Error_Message = "003 更新錯誤，請重新下載檔案！";
					this.EventCall(false, this._Error_Message);
					return;
				}
			}
			this.EventCall(true, null);
		}
		public bool StartDynamicLib(string filefullname, double ver)
		{
			this.DeleteZipFile(filefullname);
			bool result;
			if (ver > 0.0)
			{
				DynamicLib dlib = new DynamicLib();
				if (dlib.Start(ver))
				{
					result = this.SetVersionFile(ver);
					return result;
				}
				else
				{
					result = false;
					return result;
				}
			}
			result = true;
			return result;
		}
		public void DeleteZipFile(string filefullname)
		{
			if (File.Exists(filefullname))
			{
				try
				{
					File.Delete(filefullname);
				}
				catch
				{
				}
			}
		}
		public bool SetVersionFile(double ver)
		{
			bool result;
			try
			{
				string filefullname = UpdateForm.VersionDoc;
				System.IO.FileStream fs = new System.IO.FileStream(filefullname, System.IO.FileMode.Create);
				System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8);
				string vn = ver.ToString();
				sw.Write(vn);
				sw.Close();
				fs.Close();
				result = true;
				return result;
			}
			catch
			{
			}
			result = false;
			return result;
		}
		private double GetVer(string value)
		{
			double result;
			double ver;
			if (value != null)
			{
				try
				{
					int len = value.IndexOf('_');
					string svNo = value.Substring(0, len);
					ver = double.Parse(svNo);
					result = ver;
					return result;
				}
				catch
				{
				}
			}
			ver = 0.0;
			result = ver;
			return result;
		}
		public bool UnzipReady()
		{
			MethodInvoker invoker = null;
			try
			{
				if (UpdateForm.thisForm.InvokeRequired)
				{
					UpdateForm.thisForm.Invoke(invoker = delegate
					{
						int ids = int.Parse(this.processId);
						Process[] process = Process.GetProcesses();
						for (int i = 0; i < process.Length; i++)
						{
							Process pc = process[i];
							if (pc.Id == ids)
							{
								pc.Kill();
								pc.WaitForExit();
							}
						}
					});
				}
			}
			catch
			{
			}
			try
			{
				if (UpdateForm.thisForm.InvokeRequired)
				{
					UpdateForm.thisForm.Invoke(invoker = delegate
					{
						ServiceCont sc = new ServiceCont();
						sc.Stop();
					});
				}
			}
			catch
			{
			}
			return true;
		}
	}
}

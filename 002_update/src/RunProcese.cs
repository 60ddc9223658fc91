/*
 * Drives an update. Start records the download folder and a process id. GetAllFile then collects
 * zip files whose names begin with a version number followed by an underscore, sorts them by
 * version and hands them to UnzipStart. Before extraction, UnzipReady kills the given process and
 * stops BoxService on UpdateForm's UI thread. Each package is extracted into the base directory
 * and deleted, its patch DLL is run, and its version is written to UpdateForm.VersionDoc. The
 * outcome is reported through onCallBack.
 */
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
		/// <summary>
		/// Because the dictionary is static, versions gathered by one run remain for the next, and
		/// adding a version already present throws ArgumentException.
		/// </summary>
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
				// Recreates the dictionary only if it was set to null; GetAllFile replaces it with
				// a sorted copy.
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
			for (int i = 0; i < files.Length; i++)
			{
				FileInfo fi = files[i];
				if (!fi.Name.Equals(".") && !fi.Name.Equals(".."))
				{
					// GetVer returns 0 for names it can't parse, and those files are skipped.
					double fiversion = this.GetVer(fi.Name);
					if (fiversion > 0.0)
					{
						RunProcese.UnzipList.Add(fiversion, fi.FullName);
					}
				}
			}
			if (RunProcese.UnzipList.Count > 0)
			{
				// Rebuilds the dictionary in ascending version order so UnzipStart applies
				// packages from oldest to newest, e.g. 2.5 before 10.0.
				RunProcese._unziplist = (from o in RunProcese._unziplist
				orderby o.Key
				select o).ToDictionary(o => o.Key, p => p.Value);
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
				// Entries whose file no longer exists are skipped without counting as failures.
				if (RunProcese.UnzipList[ver] != null && File.Exists(RunProcese.UnzipList[ver]))
				{
					if (!UnZip.DoUnZip(RunProcese.UnzipList[ver]))
					{
						this._Error_Message = "002 更新錯誤，請重新下載檔案！";
						this.EventCall(false, this._Error_Message);
						return;
					}
					// StartDynamicLib deletes the zip before the patch runs, so after error 003
					// the package has to be downloaded again.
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
			// Listed packages always have versions above 0, so calls from UnzipStart always take
			// this branch.
			if (ver > 0.0)
			{
				DynamicLib dlib = new DynamicLib();
				if (dlib.Start(ver))
				{
					return this.SetVersionFile(ver);
				}
				else
				{
					return false;
				}
			}
			return true;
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
			try
			{
				// FileMode.Create truncates any existing file, so it holds only the latest applied
				// version.
				System.IO.FileStream fs = new System.IO.FileStream(UpdateForm.VersionDoc, System.IO.FileMode.Create);
				System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8);
				sw.Write(ver.ToString());
				sw.Close();
				fs.Close();
				return true;
			}
			catch
			{
			}
			return false;
		}
		private double GetVer(string value)
		{
			if (value != null)
			{
				try
				{
					// For "3.2_patch.zip", the text before the first underscore, "3.2", is parsed.
					// A name without an underscore makes Substring throw, which yields 0.
					int len = value.IndexOf('_');
					string svNo = value.Substring(0, len);
					return double.Parse(svNo);
				}
				catch
				{
				}
			}
			return 0.0;
		}
		public bool UnzipReady()
		{
			try
			{
				// Both steps run only when called off the UI thread; when called on it, neither
				// the kill nor the service stop happens.
				if (UpdateForm.thisForm.InvokeRequired)
				{
					UpdateForm.thisForm.Invoke((MethodInvoker)delegate
					{
						// processId must parse as an integer; otherwise the exception comes back
						// through Invoke to the catch, and nothing is killed.
						int ids = int.Parse(this.processId);
						Process[] process = Process.GetProcesses();
						for (int i = 0; i < process.Length; i++)
						{
							Process pc = process[i];
							if (pc.Id == ids)
							{
								pc.Kill();
								// Waiting for exit means the process has ended before extraction
								// overwrites its files.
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
					UpdateForm.thisForm.Invoke((MethodInvoker)delegate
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

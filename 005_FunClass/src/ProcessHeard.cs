using System;
using System.Diagnostics;
using System.IO;
using System.Text;
namespace FunClass
{
	public class ProcessHeard
	{
		public static string AppdateDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\UpdateProcess\\";
		public static string Processfile = ProcessHeard.AppdateDir + "\\UpdateProcess.ini";
		public static string LogPath = AppDomain.CurrentDomain.BaseDirectory + "log\\";
		public void HideDir(string dir)
		{
			if (Directory.Exists(dir))
			{
				DirectoryInfo d = new DirectoryInfo(dir);
				d.Attributes = FileAttributes.Hidden;
			}
		}
		public void CreateProcessIdFile()
		{
			if (!Directory.Exists(ProcessHeard.AppdateDir))
			{
				try
				{
					Directory.CreateDirectory(ProcessHeard.AppdateDir);
					this.HideDir(ProcessHeard.AppdateDir);
				}
				catch
				{
				}
			}
			Process current = Process.GetCurrentProcess();
			try
			{
				string ProcessId = current.Id.ToString();
				System.IO.FileStream fs = new System.IO.FileStream(ProcessHeard.Processfile, System.IO.FileMode.Create);
				System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, Encoding.UTF8);
				sw.Write(ProcessId);
				sw.Close();
				fs.Close();
			}
			catch
			{
			}
		}
		public bool ReadProcessIdFile()
		{
			bool result;
			if (!Directory.Exists(ProcessHeard.AppdateDir))
			{
				result = false;
			}
			else
			{
				if (!System.IO.File.Exists(ProcessHeard.Processfile))
				{
					result = false;
				}
				else
				{
					string ProcessId = null;
					try
					{
						System.IO.StreamReader sr = new System.IO.StreamReader(ProcessHeard.Processfile);
						ProcessId = sr.ReadLine();
						sr.Close();
					}
					catch
					{
					}
					if (ProcessId != null)
					{
						try
						{
							int num = int.Parse(ProcessId);
							Process.GetProcessById(num);
							result = true;
						}
						catch
						{
							result = false;
						}
					}
					else
					{
						result = false;
					}
				}
			}
			return result;
		}
		public static void LogString(string value)
		{
			try
			{
				DateTime currentDate = System.DateTime.Now;
				string dateString = currentDate.ToShortDateString().ToString();
				dateString = dateString.Replace("/", "");
				string Time = System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString();
				value = Time + " " + value;
				string filefullname = ProcessHeard.LogPath + dateString + ".log";
				if (!System.IO.File.Exists(filefullname))
				{
					System.IO.File.Create(filefullname).Close();
				}
				System.IO.FileStream fs = new System.IO.FileStream(filefullname, System.IO.FileMode.Append);
				System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, Encoding.UTF8);
				sw.Write(value + "\n");
				sw.Close();
				fs.Close();
			}
			catch
			{
			}
		}
	}
}

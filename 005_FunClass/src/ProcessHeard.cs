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
			if (!Directory.Exists(ProcessHeard.AppdateDir))
			{
				return false;
			}
			else
			{
				if (!System.IO.File.Exists(ProcessHeard.Processfile))
				{
					return false;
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
							Process.GetProcessById(int.Parse(ProcessId));
							return true;
						}
						catch
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}
		}
		/// <summary>
		/// Whether this program is muted, as GetCurrVolume read it or AsetRootisMute last set it.
		/// </summary>
		public bool mute;
		/// <summary>
		/// Reads this program's sound volume: true when muted (at most 1% left), false when not,
		/// null when it can't be read.
		/// </summary>
		public bool? StartCheck()
		{
			uint volume;
			if (WindowsApi.waveOutGetVolume(IntPtr.Zero, out volume) != 0)
			{
				return null;
			}
			return (volume & 0xFFFF) <= 0xFFFF / 100;
		}
		/// <summary>Mutes this program's sound, or gives it full volume again.</summary>
		public void AsetRootisMute(bool mute)
		{
			WindowsApi.waveOutSetVolume(IntPtr.Zero, mute ? 0u : 0xFFFFFFFFu);
			this.mute = mute;
		}
	}
}

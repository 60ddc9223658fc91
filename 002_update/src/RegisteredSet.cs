/*
 * Writes Windows registry entries for the program. It sets per-executable
 * FEATURE_BROWSER_EMULATION values under both the native and Wow6432Node HKLM paths. It also
 * registers a FunBox URL protocol under HKEY_CLASSES_ROOT, which launches GameBox.exe with the URL
 * as its argument. stat reads the installed Internet Explorer major version and lists the .exe
 * files in the base directory. It writes that version times 1000 as each file's value, or 9000
 * when the version can't be read. Each registry method swallows exceptions, so missing rights or
 * keys leave settings unwritten with no signal.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace update
{
	internal class RegisteredSet
	{
		/// <summary>
		/// Holds the major IE version as a string, set by stat from GetIEVersion; it is null when
		/// the version couldn't be read.
		/// </summary>
		private string IeVersion;
		public void stat(string exename)
		{
			this.IeVersion = this.GetIEVersion();
			List<string> mylist = this.GetFileToRun();
			// When no .exe is found, or reading the directory fails, the name the caller passed is
			// the only entry written.
			if (mylist.Count < 1)
			{
				mylist.Add(exename);
			}
			if (this.IeVersion == null || this.IeVersion.Length < 1)
			{
				string value = "9000";
				this.SetBoxIe964Verion(mylist, value);
				this.SetBoxIe932Verion(mylist, value);
			}
			else
			{
				// Appending three zeros turns a major version into an emulation code, e.g. "11"
				// becomes "11000".
				this.IeVersion += "000";
				this.SetBox32IeVerion(mylist, this.IeVersion);
				this.SetBox64IeVerion(mylist, this.IeVersion);
			}
		}
		public void SettingURLProtocol()
		{
			try
			{
				string programpath = AppDomain.CurrentDomain.BaseDirectory;
				RegistryKey WebKey = Registry.ClassesRoot;
				RegistryKey UrlKey = WebKey.OpenSubKey("", true);
				RegistryKey ProtocolKey = UrlKey.CreateSubKey("FunBox");
				ProtocolKey.SetValue("URL Protocol", programpath + "GameBox.exe");
				ProtocolKey.SetValue("", "URL F Protocol");
				ProtocolKey = UrlKey.CreateSubKey("FunBox\\DefaultIcon");
				ProtocolKey.SetValue("", programpath + "\\Resources\\icon.ico");
				ProtocolKey = UrlKey.CreateSubKey("FunBox\\shell\\open\\command");
				// The command quotes the exe path and passes the invoked URL as %1.
				ProtocolKey.SetValue("", "\"" + programpath + "GameBox.exe\" \"%1\"");
				UrlKey.Close();
				ProtocolKey.Close();
				WebKey.Close();
			}
			catch
			{
			}
		}
		public void SetBoxIe964Verion(List<string> list, string value)
		{
			try
			{
				RegistryKey MachineKey = Registry.LocalMachine;
				RegistryKey SoftwareKey = MachineKey.OpenSubKey("SOFTWARE", true);
				RegistryKey EmulationKey = SoftwareKey.CreateSubKey("Wow6432Node\\Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION");
				foreach (string path in list)
				{
					// With the DWord kind, the string is converted to a 32-bit number, so "11000"
					// is stored as 11000.
					EmulationKey.SetValue(path, value, RegistryValueKind.DWord);
				}
			}
			catch
			{
			}
		}
		public void SetBoxIe932Verion(List<string> list, string value)
		{
			try
			{
				RegistryKey MachineKey = Registry.LocalMachine;
				RegistryKey SoftwareKey = MachineKey.OpenSubKey("SOFTWARE", true);
				RegistryKey EmulationKey = SoftwareKey.CreateSubKey("Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION");
				foreach (string path in list)
				{
					EmulationKey.SetValue(path, value, RegistryValueKind.DWord);
				}
			}
			catch
			{
			}
		}
		public void SetBox64IeVerion(List<string> list, string value)
		{
			try
			{
				RegistryKey MachineKey = Registry.LocalMachine;
				RegistryKey SoftwareKey = MachineKey.OpenSubKey("SOFTWARE", true);
				RegistryKey EmulationKey = SoftwareKey.CreateSubKey("Wow6432Node\\Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION");
				foreach (string path in list)
				{
					EmulationKey.SetValue(path, value, RegistryValueKind.DWord);
				}
			}
			catch
			{
			}
		}
		public void SetBox32IeVerion(List<string> list, string value)
		{
			try
			{
				RegistryKey MachineKey = Registry.LocalMachine;
				RegistryKey SoftwareKey = MachineKey.OpenSubKey("SOFTWARE", true);
				RegistryKey EmulationKey = SoftwareKey.CreateSubKey("Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION");
				foreach (string path in list)
				{
					EmulationKey.SetValue(path, value, RegistryValueKind.DWord);
				}
			}
			catch
			{
			}
		}
		public string GetIEVersion()
		{
			string IeResult;
			try
			{
				RegistryKey MachineKey = Registry.LocalMachine;
				RegistryKey SoftwareKey = MachineKey.OpenSubKey("SOFTWARE", true);
				RegistryKey IeKey = SoftwareKey.OpenSubKey("Microsoft\\Internet Explorer", true);
				// svcVersion holds a dotted version such as "11.0.9600", and the text before the
				// first dot, "11", is returned. A missing value, or one without a dot, throws, and
				// the catch returns null.
				IeResult = IeKey.GetValue("svcVersion").ToString();
				if (IeResult != null)
				{
					int Vnlen = IeResult.IndexOf(".");
					string Vn = IeResult.Substring(0, Vnlen);
					return Vn;
				}
			}
			catch
			{
			}
			return null;
		}
		public bool Is64bit()
		{
			// IntPtr is 8 bytes only in a 64-bit process, so this reports the bitness of the
			// process, not of the OS.
			return Marshal.SizeOf(typeof(IntPtr)) == 8;
		}
		public List<string> GetFileToRun()
		{
			string dirpath = AppDomain.CurrentDomain.BaseDirectory;
			List<string> resultlist = new List<string>();
			List<string> mylist = new List<string>();
			try
			{
				mylist.AddRange(System.IO.Directory.GetFiles(dirpath));
				if (mylist.Count > 0)
				{
					foreach (string fileName in mylist)
					{
						// Compares the last four characters with ".exe" case-sensitively, so a
						// file such as GAME.EXE is not listed.
						int len = fileName.Length - 4;
						string setName = fileName.Substring(len, 4);
						if (setName == ".exe")
						{
							// Strips the directory, so only bare names such as GameBox.exe become
							// emulation value names.
							int Namelen = fileName.LastIndexOf('\\') + 1;
							string Name = fileName.Substring(Namelen, fileName.Length - Namelen);
							resultlist.Add(Name);
						}
					}
				}
			}
			catch
			{
			}
			return resultlist;
		}
	}
}

/*
 * Entry point that either starts the UI or hands its argument to other windows and quits. When
 * ProcessHeard.ReadProcessIdFile returns true, a pending restart file is consumed and the UI
 * starts anyway; otherwise the first argument, if any, is encoded into a file and a message is
 * broadcast, then it exits. When it returns false, global exception handlers are installed before
 * the UI starts. The UI starts only if BCefSetting.Init succeeds, after deleting that argument
 * file.
 */
using FunClass;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ObraRo
{
	internal static class Program
	{
		/// <summary>
		/// HWND_BROADCAST (0xFFFF): PostMessage to this handle reaches every top-level window.
		/// </summary>
		private const int HWND_BROADCAST = 65535;

		private static string[] httpdata;

		[DllImport("user32", EntryPoint = "PostMessage")]
		private static extern bool PostMessage(nint hwnd, int msg, nint wparam, nint lparam);

		[STAThread]
		private static void Main(string[] args)
		{
			httpdata = args;
			ProcessHeard processHeard = new ProcessHeard();
			if (processHeard.ReadProcessIdFile())
			{
				// This path starts the UI without the exception handlers the else branch installs.
				if (RestartFileExists())
				{
					InitCefSharp();
					return;
				}
				if (args.Length > 0)
				{
					SaveHttpData(httpdata);
					// The file is written before posting, so a receiver reading it on arrival
					// finds it; the wParam/lParam pair is fixed.
					PostMessage(HWND_BROADCAST, WindowsApi.WM_MY_MSG, new IntPtr(52685), new IntPtr(61423));
				}
				// No message loop runs here, so Main returns and the process ends.
				Application.Exit();
			}
			else
			{
				Application.ThreadException += Application_ThreadException;
				AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
				InitCefSharp();
			}
		}

		private static void InitCefSharp()
		{
			if (BCefSetting.Init())
			{
				try
				{
					File.Delete(PublicData.GetWebhttp);
				}
				catch
				{
				}
				Application.EnableVisualStyles();
				// Routes UI-thread exceptions to Application_ThreadException instead of ending the
				// process.
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
				Application.SetCompatibleTextRenderingDefault(defaultValue: false);
				Application.Run(new BoxForm(httpdata));
			}
		}

		private static bool RestartFileExists()
		{
			if (File.Exists(PublicData.RestartFile))
			{
				try
				{
					File.Delete(PublicData.RestartFile);
				}
				catch
				{
				}
				return true;
			}
			return false;
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			PublicData.LogString(MethodBase.GetCurrentMethod() + " " + e.ExceptionObject.ToString());
			MessageBox.Show((e.ExceptionObject as Exception).Message);
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			PublicData.LogString(MethodBase.GetCurrentMethod() + " " + e.Exception.ToString());
			MessageBox.Show(e.Exception.Message);
		}

		/// <summary>
		/// Only thisdata[0] is saved, encoded and written as UTF-8 over any existing file; failures
		/// are swallowed, so the caller still broadcasts.
		/// </summary>
		public static void SaveHttpData(string[] thisdata)
		{
			try
			{
				string encoded = FunEncode.EnCdoe(thisdata[0]);
				FileStream fileStream = new FileStream(PublicData.GetWebhttp, FileMode.Create);
				StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8);
				streamWriter.Write(encoded);
				streamWriter.Close();
				fileStream.Close();
			}
			catch
			{
			}
		}
	}
}

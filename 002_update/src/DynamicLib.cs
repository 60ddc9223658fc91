using System;
using System.IO;
using System.Reflection;
namespace update
{
	internal class DynamicLib
	{
		private string ClassName = "PatchLibrary.PatchLibraryClass";
		private string Methodname = "SetVersionFile";
		private System.Reflection.Assembly assembly;
		public bool Start(double ver)
		{
			string dllfile = GetDllFile(ver);
			bool result;
			if (dllfile == null || this.StartRun(dllfile))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
		public string GetDllFile(double ver)
		{
			ver.ToString();
			string patch = AppDomain.CurrentDomain.BaseDirectory + "patchlibrary\\" + ver.ToString() + "\\";
			string result;
			if (!Directory.Exists(patch))
			{
				result = null;
			}
			else
			{
				DirectoryInfo direct = new DirectoryInfo(patch);
				FileInfo[] files = direct.GetFiles("*.dll");
				FileInfo[] array = files;
				int i = 0;
				while (i < array.Length)
				{
					FileInfo fi = array[i];
					if (fi.Name != null && fi.Name.Length > 0 && !fi.Name.Equals(".") && !fi.Name.Equals(".."))
					{
						result = fi.FullName;
						return result;
					}
					i++;
				}
				result = null;
			}
			return result;
		}
		public bool StartRun(string DllFile)
		{
			this.assembly = System.Reflection.Assembly.LoadFrom(DllFile);
			Type ty = this.assembly.GetType(this.ClassName);
			this.assembly.CreateInstance(ty.FullName, true);
			MethodInfo method = ty.GetMethod(this.Methodname);
			object result = method.Invoke(null, null);
			bool Reault = (bool)result;
			return Reault;
		}
	}
}

/*
 * Finds the first DLL in a per-version folder under the program's base directory, loads it and
 * calls a parameterless static method on a named class in it that returns bool. Start treats a
 * version with no folder or no DLL as success.
 */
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
			return dllfile == null || this.StartRun(dllfile);
		}
		public string GetDllFile(double ver)
		{
			// ver.ToString() uses the current culture, so version 1.5 maps to patchlibrary\1.5\
			// here, or to patchlibrary\1,5\ under a comma-decimal culture.
			string patch = AppDomain.CurrentDomain.BaseDirectory + "patchlibrary\\" + ver.ToString() + "\\";
			if (!Directory.Exists(patch))
			{
				return null;
			}
			else
			{
				DirectoryInfo direct = new DirectoryInfo(patch);
				FileInfo[] files = direct.GetFiles("*.dll");
				foreach (FileInfo fi in files)
				{
					if (fi.Name != null && fi.Name.Length > 0 && !fi.Name.Equals(".") && !fi.Name.Equals(".."))
					{
						return fi.FullName;
					}
				}
				return null;
			}
		}
		public bool StartRun(string DllFile)
		{
			this.assembly = System.Reflection.Assembly.LoadFrom(DllFile);
			Type ty = this.assembly.GetType(this.ClassName);
			this.assembly.CreateInstance(ty.FullName, true);
			MethodInfo method = ty.GetMethod(this.Methodname);
			// A null target works only for a static method, and the cast expects a bool result.
			return (bool)method.Invoke(null, null);
		}
	}
}

/*
 * Extracts each entry of a zip file into the program's base directory with SharpZipLib,
 * overwriting existing files. Entries whose resolved path falls outside that directory are
 * skipped. It returns true once the archive has been read through. It returns false when the file
 * is missing or any exception occurs, and entries already written then stay on disk.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
namespace update
{
	internal class UnZip
	{
		public static bool DoUnZip(string strZipFile)
		{
			string strDirectory = AppDomain.CurrentDomain.BaseDirectory;
			try
			{
				if (File.Exists(strZipFile))
				{
					bool isExistDirFile = false;
					if (!Directory.Exists(strDirectory))
					{
						isExistDirFile = Directory.CreateDirectory(strDirectory) != null;
					}
					else
					{
						isExistDirFile = true;
					}
					if (isExistDirFile)
					{
						System.IO.Stream inputStream = System.IO.File.OpenRead(strZipFile);
						using (ZipInputStream zipInStream = new ZipInputStream(inputStream))
						{
							if (zipInStream != null)
							{
								// The trailing separator keeps the prefix check exact; without it,
								// a sibling folder such as ...\app2 would match a base of ...\app.
								string baseFullPath = Path.GetFullPath(strDirectory);
								if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
								{
									baseFullPath += Path.DirectorySeparatorChar;
								}
								ZipEntry entry = null;
								while ((entry = zipInStream.GetNextEntry()) != null)
								{
									// GetFullPath resolves any ".." segments in the entry name
									// before the containment check, so "../x.dll" resolves outside
									// the base and is skipped.
									string FilePath = Path.GetFullPath(strDirectory + entry.Name);
									if (!FilePath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
									{
										continue;
									}
									string fileName = Path.GetFileName(FilePath);
									string fileDirectory = Path.GetDirectoryName(FilePath);
									if (!string.IsNullOrEmpty(fileDirectory))
									{
										Directory.CreateDirectory(fileDirectory);
									}
									// A directory entry has an empty file name after resolution,
									// so only its folder is created.
									if (!string.IsNullOrEmpty(fileName))
									{
										using (System.IO.FileStream fileStream = new System.IO.FileStream(FilePath, FileMode.Create))
										if (fileStream != null)
										{
											byte[] buff = new byte[2048];
											int ReadLen = 0;
											while ((ReadLen = zipInStream.Read(buff, 0, 2048)) > 0)
											{
												fileStream.Write(buff, 0, ReadLen);
											}
											fileStream.Flush();
											fileStream.Close();
										}
									}
								}
								inputStream.Close();
								return true;
							}
							inputStream.Close();
						}
					}
				}
			}
			catch
			{
			}
			return false;
		}
	}
}

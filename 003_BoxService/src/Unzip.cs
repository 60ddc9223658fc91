/*
 * Unpacks a downloaded package and installs its contents. UnzipDoIt extracts the zip into a fresh
 * Download subfolder and moves that folder's top-level files and folders into the entry's install
 * path. It then records url+filename in download.ini, deletes the zip and clears
 * DownloadDetect.isRuning. DoUnZip skips any entry whose resolved path falls outside the
 * extraction folder. It returns 1 on completion and 2 when the zip is missing or the folder cannot
 * be made; a failed unzip only clears the flag and leaves the zip in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Fleck;
namespace BoxService
{
    class Unzip
    {
        public void UnzipDoIt(string url,string filename,string path )
        {
                 // Whole seconds since the Unix epoch give each run its own folder; two runs in
                 // the same second would share one.
                 double unixtimeT = System.DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                 long unixtime = (long)unixtimeT;
                string UnZipDir = DownloadDetect.DownloadFileDir + "\\" + unixtime.ToString(); ;
                //子資料夾，確認無解開後找到的前一個。
                if (this.DoUnZip(filename, UnZipDir) == 1)//開始解開。解開成功
                {
                    // The record and the delete come after the move, so a package counts as
                    // installed only once its files are in place.
                    FileMove(UnZipDir,path);

                    Tools.WriteDownloadFile(url+filename);
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + filename);//解開後刪除，免得下次同名檔案被當成已下載的前段
                    DownloadDetect.isRuning = false;
                }
                else
                {
                    DownloadDetect.isRuning = false;
                }// if unzip=1
        }


        /// <summary>
        /// Only the top level is moved, and each subfolder goes over as a whole; CreateDirectory
        /// does nothing when path already exists.
        /// </summary>
        public void FileMove(string strDir,string path)
        {
            Directory.CreateDirectory(path);
            ArrayList dirs = GetDirectories(strDir);
            foreach (string item in dirs)
            {
                Directory.Move(item, Path.Combine(path, Path.GetFileName(item)));
            }

            ArrayList files = GetFiles(strDir);
            foreach (string item in files)
            {
                Directory.Move(item, Path.Combine(path, Path.GetFileName(item)));
            }
        }

        private static ArrayList GetDirectories(string path)
        {
            ArrayList list = new ArrayList();
            if (Directory.Exists(path))
                list.AddRange(Directory.GetDirectories(path));
            return list;
        }
        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator, so a
        /// sibling such as out2 cannot pass as inside out. The comparison ignores case, and an
        /// entry named ../x.txt resolves above the base and fails.
        /// </summary>
        private static bool IsInsideDirectory(string filePath, string baseDir)
        {
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
        private static ArrayList GetFiles(string path)
        {
            ArrayList list = new ArrayList();
            if (Directory.Exists(path))
                list.AddRange(Directory.GetFiles(path));
            return list;
        }

        public int DoUnZip(string strZipFile, string strDir)
        {
            // The zip name is resolved against the base directory, where FunDownload saved the
            // file.
            strZipFile = AppDomain.CurrentDomain.BaseDirectory + strZipFile;


            if (File.Exists(strZipFile))
            {
                bool createOK = false;
                if (!Directory.Exists(strDir))
                {
                    createOK = (Directory.CreateDirectory(strDir) != null);
                }
                else
                {
                    createOK = true;
                }
                if (createOK)
                {
                    ZipInputStream s = new ZipInputStream(File.OpenRead(strZipFile));
                    if (s != null)
                    {
                        ZipEntry theEntry = null;
                        while ((theEntry = s.GetNextEntry()) != null)
                        {
                            // GetFullPath in IsInsideDirectory collapses the doubled slash.
                            string strFileName = strDir + "//" + theEntry.Name;
                            if (!IsInsideDirectory(strFileName, strDir))
                            {
                                // Skipping moves on to the next entry without reading this one's
                                // data.
                                continue;
                            }
                            string fileName = Path.GetFileName(strFileName);//Get File Name
                            string directoryName = Path.GetDirectoryName(strFileName);//Get Directory Name

                            if (!String.IsNullOrEmpty(directoryName))
                            {
                                Directory.CreateDirectory(directoryName);
                            }

                            // A name ending in a slash is a directory entry with no file name, so
                            // only its folder is created.
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                FileStream streamWriter = new FileStream(strFileName, FileMode.Create);
                                if (streamWriter != null)
                                {
                                    int size = 2048;
                                    byte[] data = new byte[2048];
                                    while (true)
                                    {
                                        // Read returns 0 at the end of the current entry, not at
                                        // the end of the whole archive.
                                        size = s.Read(data, 0, data.Length);
                                        if (size > 0)
                                        {
                                            streamWriter.Write(data, 0, size);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    streamWriter.Flush();
                                    streamWriter.Close();
                                }
                            }
                        }
                        s.Close();
                        return 1;
                    }
                    else
                    {
                        s.Close();
                        return 2;
                    }

                }
                else
                {
                    return 2;
                }
            }
            else
            {
                return 2;
            }


        }
    }
}

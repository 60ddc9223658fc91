/*
 * Downloads one package file next to the service executable, resuming from a partial local copy,
 * then passes it to Unzip on success. DownloadFileDo first requests the URL only to learn its
 * length. It then requests it again with a byte range starting at the local file's size and
 * appends the rest in 512-byte chunks. It returns 1 when the file is complete, including when
 * nothing was left to fetch, and 2 on any exception; downloadStart maps those to unzipping or to
 * clearing DownloadDetect.isRuning.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using Fleck;
namespace BoxService
{
    class FunDownload
    {
        public void downloadStart(string url,string filename,string path)
        {
            // url is the folder URL and filename the name under it, both taken from an index.ini
            // line.
            int DownloadStatus=this.DownloadFileDo(url,filename);

            switch (DownloadStatus)
            {
                case 1://下載成功
                    Unzip newUnzip = new Unzip();
                               
                    newUnzip.UnzipDoIt(url,filename, path);
                    break;
                // Failure only clears the flag; the partial file is kept, so the next attempt
                // resumes from it.
                case 2:DownloadDetect.isRuning = false;break;
               
            }
        }

        public int DownloadFileDo(string URL,string filename)//檔案下載方法//程式重啟時，下載的東西不見了。所以若發生需解除isRuning解除連線占用
        {
            // The remote path is url/filename, while the local copy lives in the base directory,
            // not in the Download folder.
            URL = URL + "/" + filename;
            filename = AppDomain.CurrentDomain.BaseDirectory + filename;
            long fileLength;
            long startPoint = 0;
            FileStream writeStream;
            
            // An existing file is treated as the front part of this download, and its length is
            // the resume offset: 300,000 local bytes of a 1,000,000-byte file makes the second
            // request ask for bytes from 300,000 on.
            if (File.Exists(filename))
            {
                writeStream = File.OpenWrite(filename);
                startPoint = writeStream.Length;
                writeStream.Seek (startPoint,SeekOrigin.Current);
            }
            else
            {
                writeStream = new FileStream(filename, FileMode.Create);
                startPoint = 0;
            }
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request;
                Stream fromStream;
                long lStartPos = 0;
                long contentLen;
              

                request = (HttpWebRequest)WebRequest.Create(URL);
                request.Proxy =null;
                // This first request only reads ContentLength; the response is closed before any
                // body is read.
                response = (HttpWebResponse)request.GetResponse();
                contentLen = response.ContentLength;
                response.Close();
                if (startPoint > contentLen)//本地同名舊檔比此檔大，不是它的前段，從頭下載
                {
                    writeStream.SetLength(0);
                    startPoint = 0;
                }
                if (contentLen >= 1048576)
                {
                    long contentLenMB = contentLen / 1048576;
                }
                else
                {
                    long ContentLenKB = contentLen / 8 / 1024;
                }

                request = (HttpWebRequest)WebRequest.Create(URL);
                request.Proxy =null;
                // Equal lengths mean a previous run already fetched everything, so no second
                // request is sent and 1 is returned.
                if (startPoint != contentLen)//A startpoint==contentLen example
                {                            //You will find equality exist at downloading file completed. 
                    // With startPoint 0 no Range is set and the whole file is requested.
                    if (startPoint > 0)
                    {
                        request.AddRange((int)startPoint);//設定Range值
                    }
                        
                    response = (HttpWebResponse)request.GetResponse();//向伺服器請求，產生response物件
                    fileLength = response.ContentLength;
                    fromStream = response.GetResponseStream();
                     lStartPos = startPoint;
                   
                    byte[] buffer = new byte[512];
                    int bytesRead = fromStream.Read(buffer, 0, buffer.Length); 
                    while (bytesRead > 0)
                    {
                        // lStartPos tracks the total bytes on disk: the resume offset plus the
                        // bytes written in this run.
                        lStartPos = bytesRead + lStartPos;
                        writeStream.Write(buffer, 0, bytesRead);
                        bytesRead = fromStream.Read(buffer, 0, buffer.Length);
                        float persent = (float)lStartPos / (float)contentLen;//INT/INT
                      
                        if (lStartPos >= 1048576)
                        {
                            long lStartPosMB = lStartPos / 1048576;
                        }
                        else
                        {
                            long lDownLoadedKB = lStartPos / 8 / 1024;
                        }
                        
                    }//buffer read

                
                    fromStream.Close();
                    writeStream.Close();

                }
                else
                {
                    writeStream.Close();
                }
                

                return 1;

            }
            catch
            {
                // Closing both releases the partial file so it can be reopened and resumed on a
                // later cycle.
                if (response != null) response.Close();
                writeStream.Close();
                return 2;
            }
        }

    }
}

/*
 * Cache-clearing popup shown inside the main window. When it is shown, a background worker
 * measures the Chromium cache directory and the label then shows its size in megabytes. The button
 * starts a second worker that calls WindowsApi.DeleteIECache and writes a deletecache marker, so
 * BCefSetting removes the Chromium cache at the next startup. The completion handler reports
 * success or failure, then restarts through BoxForm.DirectCloseForm(1) or closes the popup. Values
 * reach the UI thread through the sizeText field and the worker's Result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using FunClass;

namespace ObraRo
{
    public partial class CleanCanche : Form
    {
        private string resultText;

        /// <summary>
        /// Written by GetDirSpace on the worker thread and read by CompletedDo once that worker has
        /// finished.
        /// </summary>
        private string sizeText;

        public CleanCanche(int Formwidth, int FunctionPanel_Y)
        {
            InitializeComponent();

            SetStyle(ControlStyles.UserPaint
                   | ControlStyles.ResizeRedraw
                   | ControlStyles.SupportsTransparentBackColor
                   | ControlStyles.AllPaintingInWmPaint
                   | ControlStyles.OptimizedDoubleBuffer, true);
            DoubleBuffered = true;
            this.BackColor = PublicData.HexColor("#3e77e0");

            // TopLevel is false so the form can be hosted as a child control. It sits 446 pixels
            // left of the given width and 6 pixels below the function panel, so width 1200 and Y
            // 40 place it at (754, 46).
            TopLevel = false;
            this.Location = new Point(Formwidth - 446, FunctionPanel_Y + 6);
            HeardPanel ms = new HeardPanel(this);
            Controls.Add(ms);

        }

        private void button1_Click(object sender, EventArgs e)
        {
            var bwDeleteCache = new BackgroundWorker();
            bwDeleteCache.RunWorkerCompleted += Complete;
            bwDeleteCache.DoWork += DeleteCache;
            bwDeleteCache.RunWorkerAsync();
            progressBar1.Visible = true;
        }

        private void Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker's result is false when the IE cache or the marker file could not be
            // handled, and then the failure message shows.
            if (e.Error == null && (bool)e.Result)
            {
                resultText = "清除完畢，部份緩存需要重啟後生效，現在重啟嗎？";
            }
            else
            {
                resultText = "清除失敗，請稍後重試";
            }
            DialogResult result = MessageBox.Show(resultText, "", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (result == DialogResult.Yes)
            {
                // Yes restarts so the marker takes effect; No closes only this popup.
                BoxForm.DirectCloseForm(1);
            }
            else
            {
                Close();
            }
        }

        public static string GetVersionInfo(string filePath)
        {
            System.Diagnostics.FileVersionInfo vInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath);
            return vInfo.ProductVersion;
        }

        /// <summary>
        /// Writes a "deletecache" marker file in the program's folder, where BCefSetting.Init
        /// reads it at the next startup and deletes the Chromium cache directory; the live cache
        /// is in use and cannot be removed now. Returns false when the marker cannot be written.
        /// </summary>
        private bool DeleteCacheForGecko()
        {
            try
            {
                FileStream fs = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "deletecache", System.IO.FileMode.Create);
                StreamWriter m_streamWriter = new StreamWriter(fs, Encoding.UTF8);
                // The marker's content is FunEncode.EnCdoe of "1", but BCefSetting.Init only
                // checks that the file exists.
                String key = FunEncode.EnCdoe("1");
                m_streamWriter.Write(key);
                m_streamWriter.Close();
                fs.Close();
                return true;
            }
            catch (Exception) { }
            return false;
        }

        private void DeleteCache(object sender, DoWorkEventArgs e)
        {
            // The && short-circuits: if DeleteIECache returns false, no marker is written and the
            // result is false.
            e.Result = WindowsApi.DeleteIECache() && DeleteCacheForGecko();
        }
        private void CleanCanche_Show(object sender, EventArgs e)
        {
            label1.Text = "正在獲取緩存文件";
            progressBar1.Visible = true;
            var bwDoJob = new BackgroundWorker();
            bwDoJob.RunWorkerCompleted += CompletedDo;
            bwDoJob.DoWork += GetDirSpace;
            bwDoJob.RunWorkerAsync();
        }

        private void CompletedDo(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar1.Visible = false;
            label1.Text = sizeText;
        }

        private void GetDirSpace(object sender, DoWorkEventArgs e)
        {
            Int64 size = 0;
            try
            {
                var bytes = DirectoryLength.GetDirectorySpace(PublicData.CacheDir);
                // Integer division truncates to whole megabytes: 5,500,000 bytes give 5371 KB,
                // then 5 MB. Anything under 1 MB shows 0, and so does a directory that could not
                // be read.
                size = bytes / 1024 / 1024;
            }
            catch { }
            sizeText = "緩存文件數量 : " + size.ToString() + "MB";
        }

        private void CleanCanche_Load(object sender, EventArgs e)
        {

        }
    }
}

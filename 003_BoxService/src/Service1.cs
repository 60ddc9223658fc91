/*
 * Defines the installer that registers BoxService and the service itself, whose start launches the
 * local WebSocket echo server and the periodic update check.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;
using ICSharpCode.SharpZipLib.Zip;
using Fleck;
using System.Configuration.Install;
using System.Security.Cryptography;
namespace BoxService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

    }

    public partial class FunService : ServiceBase
    {
        public FunService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both start calls return at once, and the work continues on their own thread and timer.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            InstallDetect install = new InstallDetect();
            install.start();
            DownloadDetect download = new DownloadDetect();
            download.start();
           
        }
        protected override void OnStop()
        { 
            // Stopping ends the whole process, which also ends the timer and WebSocket threads.
            Process process = Process.GetCurrentProcess();
            process.Kill();
        }
    }
}

using System.Diagnostics;
using System.Windows.Forms;
namespace FunClass
{
    /// <summary>
    /// Closes a FunBrowser window once the launcher that started it (mainProcessId) has ended, so
    /// no page window outlives its host. Checks once a second on the window's own thread.
    /// </summary>
    public class TimerForFunBrowser
    {
        private readonly Form form;
        private readonly string mainProcessId;
        private readonly Timer timer = new Timer();

        public TimerForFunBrowser(Form form, string mainProcessId)
        {
            this.form = form;
            this.mainProcessId = mainProcessId;
            timer.Interval = 1000;
            timer.Tick += (sender, e) =>
            {
                if (!HostAlive())
                {
                    timer.Stop();
                    form.Close();
                }
            };
        }

        public void Start()
        {
            timer.Start();
        }

        private bool HostAlive()
        {
            try
            {
                // Disposed each time: a kept Process object can go on finding an ended process.
                using (Process host = Process.GetProcessById(int.Parse(mainProcessId)))
                {
                    return !host.HasExited;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}

using System;
using System.Windows.Forms;

namespace GameBrowser
{
    static class Program
    {
        /// <summary>
        /// Started by the launcher (001 MultiUser.CallBox) for one extra account with seven
        /// arguments: user, password, launcher handle, launcher pid, skey cookie name, authcode
        /// cookie name, user id (a leading # means a uid log-in).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (BCefSetting.Init(args))
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new GameBrowser());
            }
        }
    }
}

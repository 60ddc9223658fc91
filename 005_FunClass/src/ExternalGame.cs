/*
 * Launches an external program with the given argument string and shows a message box if starting
 * it fails.
 */
using System.Diagnostics;
using System.Windows.Forms;
namespace FunClass {
	public class ExternalGame {
		public void StartGame(string ExternalGameParameter, string ExternalGameName) {
			try {
				Process processId = Process.GetCurrentProcess();
				Process.Start(new ProcessStartInfo(ExternalGameName) {
					Arguments = ExternalGameParameter
				});
			} catch {
				// Every exception from starting the process ends here, so the caller receives no
				// error or return value.
				MessageBox.Show("無法啟動！");
			}
		}
	}
}

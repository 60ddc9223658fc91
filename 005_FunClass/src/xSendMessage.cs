using System;
using System.Runtime.InteropServices;
using System.Text;
namespace FunClass
{
    /// <summary>The WM_COPYDATA block: dwData the sender's window, lpData cbData bytes of text.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDataStruct
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    /// <summary>
    /// Sends a command to another window of the launcher's programs as WM_COPYDATA: WParam the
    /// command, dwData the sender's handle, lpData the text in the ANSI code page.
    /// </summary>
    public class xSendMessage
    {
        private const int WM_COPYDATA = 0x4A;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref CopyDataStruct lParam);

        public void send(IntPtr hWnd, string data, int command, IntPtr sender)
        {
            byte[] bytes = Encoding.Default.GetBytes(data ?? "");
            CopyDataStruct cds = new CopyDataStruct();
            cds.dwData = sender;
            cds.cbData = bytes.Length;
            cds.lpData = Marshal.AllocHGlobal(bytes.Length + 1);
            try
            {
                Marshal.Copy(bytes, 0, cds.lpData, bytes.Length);
                Marshal.WriteByte(cds.lpData, bytes.Length, 0);
                SendMessage(hWnd, WM_COPYDATA, (IntPtr)command, ref cds);
            }
            finally
            {
                Marshal.FreeHGlobal(cds.lpData);
            }
        }
    }
}

// Stand-in for the third-party ApplicationHost control, which is not served here: a UserControl
// that starts a program (File, Arguments) and embeds its main window, with only the members that
// 001 and 006 use. The program is started for real; the window is embedded through user32
// (SetParent, SetWindowLong, MoveWindow), which stubs/win32 answers under Mono. A background
// thread waits for the main window, so the UI never blocks when none comes (under Mono a
// process's MainWindowHandle stays zero).
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

public class ApplicationHost : UserControl
{
    private const int GWL_STYLE = -16;
    private const int WS_CAPTION = 0x00C00000;
    private const int WS_THICKFRAME = 0x00040000;

    [DllImport("user32.dll")]
    private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    [DllImport("user32.dll")]
    private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

    private Process process;

    public string File { get; set; }
    public string Arguments { get; set; }
    public bool AutoLoadProcess { get; set; }
    public bool HideApplicationTitleBar { get; set; }
    public IntPtr MainWindowHandle { get; private set; }

    public event EventHandler ProcessLoaded;
    public event EventHandler ProcessUnLoaded;

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (AutoLoadProcess)
        {
            LoadProcess();
        }
    }

    /// <summary>
    /// Starts File with Arguments once. As Windows does, a File without extension that does not
    /// exist is started with ".exe" appended.
    /// </summary>
    public void LoadProcess()
    {
        if (process != null)
        {
            return;
        }
        string file = File;
        if (!System.IO.File.Exists(file) && System.IO.Path.GetExtension(file) == "" && System.IO.File.Exists(file + ".exe"))
        {
            file += ".exe";
        }
        process = new Process { StartInfo = new ProcessStartInfo(file, Arguments) { UseShellExecute = false }, EnableRaisingEvents = true };
        process.Exited += (sender, e) => OnUiThread(() => ProcessUnLoaded?.Invoke(this, EventArgs.Empty));
        process.Start();
        new Thread(WaitForMainWindow) { IsBackground = true }.Start(process);
    }

    private void WaitForMainWindow(object state)
    {
        Process started = (Process)state;
        while (!started.HasExited && !IsDisposed)
        {
            started.Refresh();
            IntPtr handle = started.MainWindowHandle;
            if (handle != IntPtr.Zero)
            {
                OnUiThread(() => Embed(handle));
                return;
            }
            Thread.Sleep(100);
        }
    }

    private void Embed(IntPtr handle)
    {
        MainWindowHandle = handle;
        SetParent(handle, Handle);
        if (HideApplicationTitleBar)
        {
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~(WS_CAPTION | WS_THICKFRAME));
        }
        MoveWindow(handle, 0, 0, ClientSize.Width, ClientSize.Height, true);
        ProcessLoaded?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        if (MainWindowHandle != IntPtr.Zero)
        {
            MoveWindow(MainWindowHandle, 0, 0, ClientSize.Width, ClientSize.Height, true);
        }
    }

    private void OnUiThread(Action action)
    {
        if (IsHandleCreated && !IsDisposed)
        {
            BeginInvoke(action);
        }
    }
}

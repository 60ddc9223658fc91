using System;
using System.Windows.Forms;
namespace FunClass
{
    /// <summary>
    /// The program's hot keys: while Enabled, every key pressed or released in any window of this
    /// program raises GlobalKeyDown or GlobalKeyUp, before the focused control sees it (a filter on
    /// the program's message loop).
    /// </summary>
    public static class KeyPassHock
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private const int WM_SYSKEYDOWN = 0x104;
        private const int WM_SYSKEYUP = 0x105;
        private static readonly KeyFilter filter = new KeyFilter();
        private static bool enabled;

        public static event EventHandler<KeyEventArgs> GlobalKeyDown;
        public static event EventHandler<KeyEventArgs> GlobalKeyUp;

        public static bool Enabled
        {
            get { return enabled; }
            set
            {
                if (value == enabled)
                {
                    return;
                }
                enabled = value;
                if (value)
                {
                    Application.AddMessageFilter(filter);
                }
                else
                {
                    Application.RemoveMessageFilter(filter);
                }
            }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(Keys keys)
            {
                Keys = keys;
            }

            public Keys Keys { get; private set; }
        }

        private class KeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                EventHandler<KeyEventArgs> handler = null;
                if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN)
                {
                    handler = GlobalKeyDown;
                }
                else if (m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP)
                {
                    handler = GlobalKeyUp;
                }
                if (enabled && handler != null)
                {
                    handler(null, new KeyEventArgs((Keys)(m.WParam.ToInt64() & (long)Keys.KeyCode)));
                }
                return false;
            }
        }
    }
}

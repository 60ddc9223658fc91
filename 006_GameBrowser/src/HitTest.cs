namespace GameBrowser
{
    /// <summary>
    /// WM_NCHITTEST answers that SubForm.WndProc returns for its borderless edges and drag strip.
    /// </summary>
    public enum HitTest
    {
        HTCLIENT = 1,
        HTCAPTION = 2,
        HTLEFT = 10,
        HTRIGHT = 11,
        HTTOP = 12,
        HTTOPLEFT = 13,
        HTTOPRIGHT = 14,
        HTBOTTOM = 15,
        HTBOTTOMLEFT = 16,
        HTBOTTOMRIGHT = 17
    }
}

using System;
namespace FunClass
{
    /// <summary>
    /// A tool button of FunctionPanel2: NumRings 1 reload, 2 screenshot, 3 clear cache, 4 mute
    /// (already done), 5 show the tip titel at XRings with height HRings, 6 hide the tip.
    /// </summary>
    public class FunctionPanelEvent : EventArgs
    {
        public FunctionPanelEvent(int numRings, string titel, int xRings, int hRings)
        {
            NumRings = numRings;
            this.titel = titel;
            XRings = xRings;
            HRings = hRings;
        }

        public int NumRings { get; private set; }
        public string titel { get; private set; }
        public int XRings { get; private set; }
        public int HRings { get; private set; }
    }

    /// <summary>A window button of ControlsPanel: NumRings 1 maximise/restore, 2 minimise, 3 close, 4 full screen.</summary>
    public class ControlsPanelEvent : EventArgs
    {
        public ControlsPanelEvent(int numRings)
        {
            NumRings = numRings;
        }

        public int NumRings { get; private set; }
    }
}

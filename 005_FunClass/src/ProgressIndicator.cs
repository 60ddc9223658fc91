using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace FunClass
{
    /// <summary>
    /// A loading spinner: NumberOfCircles circles on a ring, of which NumberOfVisibleCircles are lit
    /// in CircleColor (the lead one strongest); the lead moves one circle every AnimationSpeed ms
    /// between Start and Stop. CircleSize is a circle's size as a share of its room on the ring.
    /// </summary>
    public class ProgressIndicator : Control
    {
        private readonly Timer timer = new Timer();
        private int position;

        public Color CircleColor { get; set; }
        public bool ShowText { get; set; }
        public int NumberOfCircles { get; set; }
        public int NumberOfVisibleCircles { get; set; }
        public float CircleSize { get; set; }

        public int AnimationSpeed
        {
            get { return timer.Interval; }
            set { timer.Interval = value; }
        }

        public ProgressIndicator()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            CircleColor = Color.DimGray;
            NumberOfCircles = 8;
            NumberOfVisibleCircles = 8;
            CircleSize = 1f;
            AnimationSpeed = 100;
            timer.Tick += (sender, e) =>
            {
                position = (position + 1) % Math.Max(1, NumberOfCircles);
                Invalidate();
            };
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int count = Math.Max(1, NumberOfCircles);
            float room = Math.Min(Width, Height) / 2f;
            float diameter = (float)(2 * room * Math.Sin(Math.PI / count) / (1 + Math.Sin(Math.PI / count))) * CircleSize;
            float ring = room - diameter / 2;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            for (int i = 0; i < Math.Min(NumberOfVisibleCircles, count); i++)
            {
                double angle = 2 * Math.PI * (position - i) / count - Math.PI / 2;
                int alpha = CircleColor.A * (count - i) / count;
                using (Brush brush = new SolidBrush(Color.FromArgb(alpha, CircleColor)))
                {
                    e.Graphics.FillEllipse(brush, Width / 2f + ring * (float)Math.Cos(angle) - diameter / 2, Height / 2f + ring * (float)Math.Sin(angle) - diameter / 2, diameter, diameter);
                }
            }
            if (ShowText && Text.Length > 0)
            {
                TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

using System.Drawing;
using System.Windows.Forms;
namespace FunClass
{
    /// <summary>Finds the border of a borderless window that a point is on, for resizing it.</summary>
    public class ReSize
    {
        private const int Border = 5;

        /// <summary>
        /// "l" left, "r" right, "a" top, "u" bottom, the corners "la", "ra", "lu", "ru", or "" when
        /// clientPoint is not within 5 pixels of form's edge.
        /// </summary>
        public string getMousePosition(Point clientPoint, Form form)
        {
            string side = "";
            if (clientPoint.X <= Border)
            {
                side = "l";
            }
            else if (clientPoint.X >= form.ClientSize.Width - Border)
            {
                side = "r";
            }
            if (clientPoint.Y <= Border)
            {
                return side + "a";
            }
            if (clientPoint.Y >= form.ClientSize.Height - Border)
            {
                return side + "u";
            }
            return side;
        }
    }
}

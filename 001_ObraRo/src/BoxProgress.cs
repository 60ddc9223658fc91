/*
 * Builds the small spinning progress indicator: a 15 by 15 control with six blue circles, no text,
 * and a margin and padding of 30 pixels.
 */
using System;

using System.Windows.Forms;
using System.Drawing;
using FunClass;

namespace ObraRo
{
    class BoxProgress
    {
        public static ProgressIndicator GetProgressIndicator() 
        {
            ProgressIndicator progressIndicator = new FunClass.ProgressIndicator();

            progressIndicator.CircleColor = PublicData.HexColor("#3e77e0");
            progressIndicator.ShowText = false;
            progressIndicator.Margin = new Padding(30);
            progressIndicator.Padding = new Padding(30);
            progressIndicator.AnimationSpeed = 75;
            progressIndicator.NumberOfCircles = 6;
            // Because this equals NumberOfCircles, all six circles are drawn at once.
            progressIndicator.NumberOfVisibleCircles = 6;
            progressIndicator.Size = new System.Drawing.Size(15, 15);
            progressIndicator.CircleSize = 0.9f;

            return progressIndicator;
        }

        private static void progressIndicator_SizeChanged(object sender, EventArgs e)
        {
            ProgressIndicator progressIndicator = (ProgressIndicator)sender;
            progressIndicator.Size = new Size(5, 5);
        }
    }
}

/*
 * Creates a preset circular progress indicator with six blue circles and no text, for callers to
 * place where needed.
 */
using FunClass;
using System;
using System.Windows.Forms;

namespace GameBrowser
{
   internal class BoxProgress
    {

        public static ProgressIndicator GetProgressIndicator() { 
                // Each call returns a new instance; the control is 15 by 15 pixels, with margin
                // and padding of 30 on each side.
                ProgressIndicator progressIndicator = new ProgressIndicator();
                progressIndicator.CircleColor = PublicData.HexColor("#3e77e0");
                progressIndicator.ShowText = false;
                progressIndicator.Margin = new System.Windows.Forms.Padding(30, 30, 30, 30);
                progressIndicator.Padding = new System.Windows.Forms.Padding(30, 30, 30, 30);
                progressIndicator.AnimationSpeed = 75;
                progressIndicator.NumberOfCircles =6;
                progressIndicator.NumberOfVisibleCircles =6;
                progressIndicator.Size = new System.Drawing.Size(15, 15);
                progressIndicator.CircleSize = 0.9F;
                return progressIndicator;
        }


        #region 改变控件大小
        /// <summary>
        /// Sets the sender's size to 5 by 5 pixels; the cast requires the sender to be a
        /// ProgressIndicator.
        /// </summary>
        private static void progressIndicator_SizeChanged(object sender, EventArgs e)
        {
            ((ProgressIndicator)sender).Size = new System.Drawing.Size(5, 5);
        }
        #endregion
    }
}

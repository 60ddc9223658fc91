using FunClass;
using System;
using System.Windows.Forms;

namespace GameBrowser
{
   internal class BoxProgress
    {

        public static ProgressIndicator GetProgressIndicator() { 
                ProgressIndicator progressIndicator1 = new ProgressIndicator();
                progressIndicator1.CircleColor = PublicData.HexColor("#3e77e0");
                progressIndicator1.ShowText = false;
                progressIndicator1.Margin = new System.Windows.Forms.Padding(30, 30, 30, 30);
                progressIndicator1.Padding = new System.Windows.Forms.Padding(30, 30, 30, 30);
                progressIndicator1.AnimationSpeed = 75;
                progressIndicator1.NumberOfCircles =6;
                progressIndicator1.NumberOfVisibleCircles =6;
                progressIndicator1.Size = new System.Drawing.Size(15, 15);
                progressIndicator1.CircleSize = 0.9F;
                return progressIndicator1;
        }


        #region 改变控件大小
        private static void progressIndicator_SizeChanged(object sender, EventArgs e)
        {
            ((ProgressIndicator)sender).Size = new System.Drawing.Size(5, 5);
        }
        #endregion
    }
}

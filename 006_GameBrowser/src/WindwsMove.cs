/*
 * Lets a panel act as a title bar for GameBrowser.MainForm. A left-button press stores the negated
 * press point inside the panel minus a fixed offset. While the button stays down, each move places
 * the form at the screen cursor plus that stored value, keeping the grab point under the cursor.
 * Releasing ends the drag, and a double-click toggles between maximized and normal. The drag state
 * lives in one instance, so the down, move and up handlers must be attached from the same object.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GameBrowser
{
    internal class WindwsMove
    {
        /// <summary>
        /// 滑鼠相對於窗體的座標位置
        /// </summary>
        private Point mouseOff;

        private bool leftFlag;

        /// <summary>
        /// X偏移
        /// </summary>
        private Point XOffset;

        /// <summary>
        /// 初始化時加載 偏移
        /// </summary>
        public WindwsMove(Point OffSet)
        {
            XOffset = OffSet;
        }

        /// <summary>
        /// 按下滑鼠
        /// </summary>
        public void Panel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // With XOffset (10, 0) and a press at (30, 5), (-40, -5) is stored. With the
                // cursor later at screen (500, 300), the form goes to (460, 295), which keeps the
                // grab point under the cursor when XOffset is the panel's position inside the
                // form.
                mouseOff = new Point(-e.X - XOffset.X, -e.Y - XOffset.Y); //得到滑鼠相對於窗體的座標
                leftFlag = true; //顯示已經按下
            }
        }

        /// <summary>
        /// 右邊秱位
        /// </summary>
        public void RPanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mouseOff = new Point(-e.X - XOffset.X, -e.Y - XOffset.Y); //得到滑鼠相對於窗體的座標
                leftFlag = true; //顯示已經按下
            }
        }

        /// <summary>
        /// 移動滑鼠
        /// </summary>
        public void Panel_MouseMove(object sender, MouseEventArgs e)
        {
            if (leftFlag) //表示已經按下左鍵
            {
                var mousePos = Control.MousePosition; //得到按下滑鼠的點

                mousePos.Offset(mouseOff.X, mouseOff.Y); //把要移動的距離加進來

                // A top-level form's Location is in screen coordinates, the same space as
                // Control.MousePosition.
                GameBrowser.MainForm.Location = mousePos;
            }
        }

        /// <summary>
        /// 滑鼠按下停止
        /// </summary>
        public void Panel_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false; //放開左鍵
            }
        }

        /// <summary>
        /// 點兩下 開關移動視窗處
        /// </summary>
        public void Panel_DoubleClick(object sender, MouseEventArgs e)
        {
            // Any state other than Normal, including Minimized, switches to Normal.
            if (GameBrowser.MainForm.WindowState == FormWindowState.Normal)
            {
                GameBrowser.MainForm.WindowState = FormWindowState.Maximized;
            }
            else
            {
                GameBrowser.MainForm.WindowState = FormWindowState.Normal;
            }
        }
    }
}

/*
 * A small always-on-top window that takes a URL typed into its text box and, when Enter is
 * clicked, passes it to RootFormTools.StartDebugLoading. Input of seven characters or fewer only
 * puts an error message in the title bar. The constructor relies on GetAppConfig having already
 * loaded the internal address list and looked up this machine's address.
 */
using System;
using System.Windows.Forms;

namespace ObraRo {
    public class DebugBox : Form {
        private System.ComponentModel.IContainer components;
        private TextBox textBox1;
        private Button button1;
        public DebugBox() {
            InitializeComponent();
           // Set the Form to double-buffered
            this.DoubleBuffered = true;
            FormClosing += DebugBox_FormClosing;
            this.Name = "AQWS-123-ZAQWS-SWEDRFGTHCV";
            // isInternalIP returns false while either the address list or this machine's address
            // is still null, so Close is requested whenever that lookup has not yet produced a
            // matching address.
            if (!GetAppConfig.isInternalIP()) {
                Close();
            }
        }

        private void DebugBox_FormClosing(object sender, FormClosingEventArgs e) {
           // Runs on every close, so the shared counter is set back to 1 however the window is
           // closed.
           RootFormTools.Debugcount =1;
        }


        private string GetTestUrl() {
            string url = textBox1.Text.Trim();
            if (url.Length > 7) {
                if (url.Substring(0, 7).Equals("http://")) {
                    return url;
                }else if (url.Length > 8 && url.Substring(0, 8).Equals("https://")) {
                    return url;
                } else {
                    return url;
                }
            }
            return null;
        }

        public void LoadURL() {
            string url = GetTestUrl();
            if (url != null) {
                RootFormTools.StartDebugLoading(url);
            }
            else {
                this.Text = "輪入不正確！";
            }
        }
        private void button1_Click(object sender, EventArgs e) {
            LoadURL();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();

            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("新細明體", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.textBox1.Location = new System.Drawing.Point(5, 4);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(627, 23);
            this.textBox1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(644, 4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(60, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Enter";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // DebugBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(716, 33);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.MaximizeBox = false;
            this.Name = "DebugBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Debig";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}

/*
 * Window for flashing a firmware file to the target. One button picks a .bin or .hex file and
 * stores its path; the other resets and halts the core, downloads the file at address 0 through
 * the probe and restarts execution. The static form1 holds the most recently constructed instance.
 */
using System.Text;
using System.Windows.Forms;
namespace UART_Control
{
    public class 下载程序 : Form
    {
        public static 下载程序 form1;
        public TextBox textBox1;
        private Button button1;
        private Label label1;
        private Button button2;
        private System.ComponentModel.IContainer components = null;

        public 下载程序()
        {
            InitializeComponent();
            form1 = this;
        }
        
        private void button1_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
            ofd.Filter = "下载文件(*.bin,*.hex)|*.bin;*.hex";

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // replace(s, '/', '\\') puts '/' wherever s has a backslash, so C:\fw\a.bin is
                // stored as C:/fw/a.bin while the text box keeps the original.
                JLinkData.Filename = replace(ofd.FileName, '/', '\\');
                textBox1.Text = ofd.FileName;
                MessageBox.Show("导入下载文件成功", "导入提示");
            }
            else
            {
                MessageBox.Show("导入下载文件失败", "导入提示",MessageBoxButtons.OK,MessageBoxIcon.Warning);
            }
        }

        private void button2_Click(object sender, System.EventArgs e)
        {
            JLink.JLINKARM_Reset();
            // The path is read again from the text box, so the download uses whatever the box
            // shows.
            JLinkData.Filename = replace(textBox1.Text, '/', '\\');
            
            byte m = 9;
            // Halt is retried while it returns nonzero, at most 8 times as m counts from 9 down to
            // 2; the halted check below is bounded the same way.
            while (m > 1 && JLink.Halt() != 0)
                m--;

            m = 9;
            while (m > 1 && !JLink.IsHalted())
                m--;
            // The download runs even if the core never reported halted; 0 counts as success, and
            // Go restarts the core in either case.
            int rs =JLink.JLINK_DownloadFile(JLinkData.Filename, 0);

            if (rs == 0)
            {
                MessageBox.Show("下载成功！");
            }
            else
                MessageBox.Show("下载失败，请重试！");
            JLink.JLINKARM_Go();

        }

        /// <summary>
        /// 替换字符串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="des"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        static public string replace(string str, char des,char src)
        {
            // Each src character becomes des and every other character is copied unchanged; an
            // empty string gives an empty result.
            StringBuilder echo = new StringBuilder();

            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == src)
                {
                    echo.Append(des);
                }
                else
                    echo.Append(str[i]);
            }
            return echo.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(12, 50);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(358, 51);
            this.textBox1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(264, 129);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(106, 21);
            this.button1.TabIndex = 1;
            this.button1.Text = "导入下载文件";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "下载文件路径：";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(92, 193);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(182, 47);
            this.button2.TabIndex = 3;
            this.button2.Text = "下载到单片机";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // 下载程序
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 448);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "下载程序";
            this.Text = "下载程序";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}

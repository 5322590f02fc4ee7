/*
 * Drives a target chip through the JLink and JLinkData classes. The connect button opens the
 * probe, locates three marker-tagged arrays in target RAM and resets them. The send buttons write
 * into the download array only while its flag byte reads '1'. On every tick a timer closes any
 * window that findWindowError reports; once connected and the arrays are found, it also logs
 * brace-delimited pairs from the upload array and texts from the message array, then resets each
 * array. JLinkData's static DataStatus gates every exchange, so connecting must come first.
 */
using System;
using System.Text;
using System.Windows.Forms;
namespace UART_Control
{
    /// <summary>
    /// 主窗口：选择芯片并连接，收发 RAM 交换数组中的数据与消息，内嵌下载程序页面。
    /// </summary>
    public class 主窗口 : Form
    {
        /// <summary>
        /// Holds the most recently constructed window, assigned in the constructor after the
        /// controls exist.
        /// </summary>
        public static 主窗口 form1;
        public ComboBox comboBox1;
        public TextBox textBox1;
        private TextBox textBox2;
        private Button button1;
        private Button button2;
        private Button button3;
        private Button button4;
        private Label label1;
        private Label label2;
        private GroupBox groupBox1;
        private Timer timer1;
        private 下载程序 download;
        /// <summary>
        /// Created with the form so every timer tick can look for the probe's selection dialog and
        /// dismiss it.
        /// </summary>
        private FindWindowError findWindowError = new FindWindowError();
        private System.ComponentModel.IContainer components = null;

        public 主窗口()
        {
            InitializeComponent();
            form1 = this;
        }

        /// <summary>
        /// 连接芯片，找到交换数组后初始化它们
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // init reports its outcome as text and sets both status flags through the references;
            // the text is logged whether or not it succeeded.
            textBox1.AppendText(JLink.init(ref JLinkData.OpenStatus, ref JLinkData.ConnectStatus) + "\r\n");
            if (JLinkData.OpenStatus && JLinkData.ConnectStatus)
            {
                // The three addresses are logged whether or not the search for the arrays
                // succeeded.
                JLinkData.DataStatus = JLinkData.Init();
                textBox1.AppendText("上传数组地址：0x" + JLinkData.UploadArrayAddress.ToString("X8") + "\r\n");
                textBox1.AppendText("下载数组地址：0x" + JLinkData.DownloadArrayAddress.ToString("X8") + "\r\n");
                textBox1.AppendText("消息数组地址：0x" + JLinkData.MessageArrayAddress.ToString("X8") + "\r\n");
                if (JLinkData.DataStatus)
                {
                    JLinkData.ResetUploadData();
                    JLinkData.ResetDownloadData();
                    JLinkData.ResetMessageData("");
                    textBox1.AppendText("数组初始化成功\r\n");
                }
                else
                    textBox1.AppendText("未找到数组\r\n");
            }
        }

        /// <summary>
        /// 发送指令
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // A download flag of '1' means the target has taken the last command; any other byte
            // counts as busy, and nothing is written.
            if (JLinkData.DataStatus && JLinkData.ReadDownloadFlag() == '1')
                JLinkData.DownloadData(textBox2.Text);
            else
                textBox1.AppendText("单片机忙，未发送\r\n");
        }

        /// <summary>
        /// 发送temp数据
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            if (JLinkData.DataStatus && JLinkData.ReadDownloadFlag() == '1')
                JLinkData.TempData(textBox2.Text);
            else
                textBox1.AppendText("单片机忙，未发送\r\n");
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            if (JLinkData.DataStatus)
                JLinkData.QuestData();
        }

        /// <summary>
        /// 关闭仿真器选择窗口，读取上传数据与消息
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Runs before the connection check, so the dialog is dismissed even while not
            // connected.
            IntPtr error = findWindowError.findError();
            if (error != IntPtr.Zero)
                findWindowError.closeError(error);

            if (!JLinkData.DataStatus || !JLink.GetConnectStatus())
                return;

            byte flag = JLinkData.ReadUploadFlag();
            // 0, '1' and 'Q' mark an upload array with nothing new (empty, reset, or holding an
            // unanswered query); any other byte means the target wrote data there.
            if (flag != 0 && flag != '1' && flag != 'Q')
            {
                // Skips the 8-byte marker and decodes the next 504 bytes with the default
                // encoding, so the flag byte is parsed as part of the payload.
                string receive = Encoding.Default.GetString(JLinkData.ReadData("upload"), 8, 504);
                StringBuilder cmd = new StringBuilder();
                StringBuilder content = new StringBuilder();
                // pos holds the indices of '{' and '}'; for "{temp:25}{speed:3}" the first call
                // gives 0 and 8 with cmd temp and content 25, the next search starts at 9, and -1
                // ends the loop.
                int[] pos = json.FindReceive(receive, 0, receive.Length, ref cmd, ref content);
                while (pos[1] != -1)
                {
                    textBox1.AppendText("收到数据 " + cmd + ":" + content + "\r\n");
                    cmd.Clear();
                    content.Clear();
                    pos = json.FindReceive(receive, pos[1] + 1, receive.Length, ref cmd, ref content);
                }
                // Resetting after parsing keeps the same data from being logged again on the next
                // tick.
                JLinkData.ResetUploadData();
            }

            if (JLinkData.ReadMessageFlag() != 0)
            {
                string message = Encoding.Default.GetString(JLinkData.ReadData("message"), 8, 504);
                StringBuilder text = new StringBuilder();
                // Returns the index of the closing brace or -1; each later search resumes just
                // past that brace.
                int end = json.MessageReceive(message, 0, message.Length, ref text);
                while (end != -1)
                {
                    textBox1.AppendText("收到消息 " + text + "\r\n");
                    text.Clear();
                    end = json.MessageReceive(message, end + 1, message.Length, ref text);
                }
                // Clearing the message array returns its flag to zero, so these messages are not
                // read again.
                JLinkData.ResetMessageData("");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo box starts on its first chip, and the download page is a non-top-level form
        /// hosted in the group box. The timer is enabled at its default interval, so polling begins
        /// as soon as the window runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.download = new 下载程序();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "芯片：";
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "STM32F105RC",
            "M487JIDAE",
            "STM32F407VE"});
            this.comboBox1.Location = new System.Drawing.Point(59, 12);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(160, 20);
            this.comboBox1.TabIndex = 1;
            this.comboBox1.SelectedIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(235, 10);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(90, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "连接";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(12, 45);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(440, 330);
            this.textBox1.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 392);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "发送：";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(59, 389);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(393, 21);
            this.textBox2.TabIndex = 5;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(59, 420);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(120, 23);
            this.button2.TabIndex = 6;
            this.button2.Text = "发送指令";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(195, 420);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(120, 23);
            this.button3.TabIndex = 7;
            this.button3.Text = "发送temp数据";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(331, 420);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(121, 23);
            this.button4.TabIndex = 8;
            this.button4.Text = "查询数据";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // download
            // 
            this.download.Location = new System.Drawing.Point(3, 17);
            this.download.TopLevel = false;
            this.download.Visible = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.download);
            this.groupBox1.Location = new System.Drawing.Point(470, 10);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(406, 433);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "下载程序";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // 主窗口
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(890, 455);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label1);
            this.Name = "主窗口";
            this.Text = "UART_Control";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}

/*
 * Exercises the main window end to end. Each test builds a 64 KiB zero file, writes the three
 * array markers into it and points JLINK_RAM at it. It then clicks buttons or runs a timer tick,
 * playing the target by poking and peeking bytes in that file. JLinkData and the environment
 * variable are process-wide, so tests run one at a time and each constructor resets DataStatus
 * before making a window.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using UART_Control;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Works the main window's buttons and timer against the probe stand-in (stubs/), whose target RAM is
/// a file made here; the test plays the firmware by writing into that file.
/// </summary>
public class MainWindowTests : IDisposable
{
    /// <summary>
    /// File offsets of the three markers; with the default chip they appear in the log as
    /// 0x20000100, 0x20000300 and 0x20000500.
    /// </summary>
    const int Upload = 0x100, Download = 0x300, Message = 0x500;
    readonly string ram = Path.GetTempFileName();
    readonly 主窗口 window;

    public MainWindowTests()
    {
        File.WriteAllBytes(ram, new byte[0x10000]);
        Poke(Upload, "JLINKUTT");
        Poke(Download, "JLINKDTT");
        Poke(Message, "JLINKMES");
        // Set before the window exists, so the connect click reads this test's file.
        Environment.SetEnvironmentVariable("JLINK_RAM", ram);
        // Clears a DataStatus left true by an earlier test, so a failed connect is not mistaken
        // for success.
        JLinkData.DataStatus = false;
        window = new 主窗口();
        // Showing the window makes the buttons visible, which PerformClick needs before it raises
        // Click.
        window.Show();
    }

    public void Dispose()
    {
        window.Dispose();
        File.Delete(ram);
        File.Delete(ram + ".flash");
    }

    void Poke(int offset, string text)
    {
        // The ReadWrite share mode lets this write open the file alongside other handles on it.
        using (FileStream f = new FileStream(ram, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
        {
            f.Seek(offset, SeekOrigin.Begin);
            byte[] b = Encoding.ASCII.GetBytes(text);
            f.Write(b, 0, b.Length);
        }
    }

    string Peek(int offset, int count)
    {
        return Encoding.ASCII.GetString(File.ReadAllBytes(ram), offset, count);
    }

    string Log { get { return window.textBox1.Text; } }

    void Click(string text)
    {
        // Also searches nested controls, which reaches the buttons on the embedded download page.
        Button button = Controls(window).OfType<Button>().Single(b => b.Text == text);
        button.PerformClick();
    }

    static Control[] Controls(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c))).ToArray();
    }

    void Tick()
    {
        // The handler is private, so it is invoked through reflection to run one poll
        // synchronously rather than waiting for the timer.
        typeof(主窗口).GetMethod("timer1_Tick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(window, new object[] { null, EventArgs.Empty });
    }

    void Connect()
    {
        Click("连接");
        // The log serves as the failure message, showing what connect reported.
        Assert.True(JLinkData.DataStatus, Log);
    }

    [Fact]
    public void ConnectFindsAndResetsTheBuffers()
    {
        Connect();
        Assert.Contains("open:True", Log);
        Assert.Contains("Connect:True", Log);
        Assert.Contains("0x20000100", Log);
        Assert.Contains("0x20000300", Log);
        Assert.Contains("0x20000500", Log);
        // After a reset, each marker is followed by '1' and then a zero byte.
        Assert.Equal("JLINKUTT1\0", Peek(Upload, 10));
        Assert.Equal("JLINKDTT1\0", Peek(Download, 10));
    }

    [Fact]
    public void ConnectWithoutProbeSaysNotOpen()
    {
        // A path to a file that does not exist makes the probe fail to open.
        Environment.SetEnvironmentVariable("JLINK_RAM", ram + ".missing");
        Click("连接");
        Assert.Contains("Not Open", Log);
        Assert.False(JLinkData.OpenStatus);
        Assert.DoesNotContain("0x", Log);
    }

    [Fact]
    public void TypedDeviceScansTheOtherWindowAndMissingMarkersFail()
    {
        // A name not in the list makes the search cover the window at 0x04000000, as the logged
        // addresses show.
        window.comboBox1.Text = "OTHER_DEVICE";
        Connect();
        Assert.Contains("0x04000100", Log);
        Assert.Contains("0x04000500", Log);

        // Breaking one marker is enough to make the array search fail.
        Poke(Message, "xxxxxxxx");
        Click("连接");
        Assert.False(JLinkData.DataStatus);
        Assert.Contains("未找到数组", Log);

        // Upload marker missing: nothing may be written at the window's start + 8.
        Poke(Message, "JLINKMES");
        Poke(Upload, "xxxxxxxx");
        Click("连接");
        Click("查询数据");
        Assert.False(JLinkData.DataStatus);
        Assert.Equal("\0", Peek(8, 1));
    }

    [Fact]
    public void SendsCommandTempAndQuery()
    {
        Connect();
        TextBox text = (TextBox)window.Controls.Find("textBox2", true).Single();
        text.Text = "run";
        Click("发送指令");
        // A command is written as 'D', then the text, then a terminating zero, over the '1' flag.
        Assert.Equal("Drun\0", Peek(Download + 8, 5));

        Poke(Download + 8, "1");  // the target took the command
        text.Text = "t1";
        Click("发送temp数据");
        Assert.Equal("Tt1\0", Peek(Download + 8, 4));

        Click("查询数据");
        // A query is a single 'Q' written at the upload array's flag byte.
        Assert.Equal("Q\0", Peek(Upload + 8, 2));
    }

    [Fact]
    public void SendWaitsWhileTargetIsBusy()
    {
        Connect();
        // A 'D' still in the flag byte means the target has not taken the command.
        Poke(Download + 8, "Dold");
        Click("发送指令");
        Click("发送temp数据");
        Assert.Equal("Dold\0", Peek(Download + 8, 5));
        Assert.Contains("单片机忙", Log);
    }

    [Fact]
    public void ReceivesDataPairsAndResetsUpload()
    {
        Connect();
        // The payload's first '{' lands on the flag byte, which is neither 0, '1' nor 'Q', so the
        // tick treats it as new data.
        Poke(Upload + 8, "{temp:25}{speed:3}");
        Tick();
        Assert.Contains("收到数据 temp:25\r\n收到数据 speed:3", Log);
        // After reading, the flag is back to '1' and the bytes after it are zero.
        Assert.Equal("1\0\0", Peek(Upload + 8, 3));
    }

    [Fact]
    public void ReceivesMessagesAndClearsThem()
    {
        Connect();
        // The message flag becomes the nonzero '{'.
        Poke(Message + 8, "{hello}{world}");
        Tick();
        Assert.Contains("收到消息 hello\r\n收到消息 world", Log);
        // All 14 payload bytes must be zeroed.
        Assert.Equal(new string('\0', 14), Peek(Message + 8, 14));
    }

    [Fact]
    public void FlashesAFileAndFailsOnAMissingOne()
    {
        Connect();
        string bin = ram + ".bin";
        File.WriteAllBytes(bin, new byte[] { 1, 2, 3, 4 });
        try
        {
            Assert.Equal("下载成功！", Flash(bin));
            // Flashing copies the file's bytes into the .flash file beside the RAM file.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(ram + ".flash"));
            Assert.Equal("下载失败，请重试！", Flash(ram + ".none"));
        }
        finally { File.Delete(bin); }
    }

    /// <summary>Clicks 下载到单片机 and closes the message box it shows, returning its text.</summary>
    string Flash(string path)
    {
        下载程序.form1.textBox1.Text = path;
        string said = null;
        // The download click blocks in a modal message box, so this timer ticks inside that modal
        // loop to read the box's text and close it.
        Timer closer = new Timer { Interval = 50 };
        closer.Tick += (s, e) =>
        {
            // A tick that fires before the box opens finds nothing and waits for the next one.
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box == null)
                return;
            said = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Close();
        };
        closer.Start();
        Click("下载到单片机");
        closer.Dispose();
        return said;
    }

    [Fact]
    public void ClosesTheEmulatorSelectionDialog()
    {
        // A form titled like the emulator selection dialog, which the window's tick is expected to
        // find and close.
        Form dialog = new Form { Text = "SEGGER J-Link V6.32h - Emulator selection" };
        dialog.Show();
        Application.DoEvents();
        Tick();
        // Pumps messages for up to about two seconds so the close request can be processed.
        for (int i = 0; i < 100 && !dialog.IsDisposed; i++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(20);
        }
        Assert.True(dialog.IsDisposed);
    }
}

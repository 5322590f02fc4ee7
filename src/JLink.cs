/*
 * Wraps the JLinkARM.dll native library through P/Invoke declarations and a few static helpers.
 * init opens the probe, logs DLL and hardware versions and serial number, selects the device named
 * in the main form's combo box, sets interface and speed, then connects. It returns the log as
 * text and reports open and connect state through its ref flags. GetValue and SetValue move raw
 * byte blocks to and from target memory; SetValue and WriteU32 also write a trace line to the main
 * form's text box.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace UART_Control
{
    class JLink
    {
        /// <summary>
        /// Every entry point is bound by its exact name with ANSI marshalling, so string arguments
        /// such as commands and file paths are passed as single-byte text.
        /// </summary>
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_Open", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void JLINKARM_Open();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_Close", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void JLINKARM_Close();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_GetDLLVersion", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern uint JLINKARM_GetDLLVersion();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_GetHardwareVersion", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern uint JLINKARM_GetHardwareVersion();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_GetSN", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern uint JLINKARM_GetSN();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_ExecCommand", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern bool JLINKARM_ExecCommand(string cmd, int a, int b);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_TIF_Select", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern uint JLINKARM_TIF_Select(int type);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_SetSpeed", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void JLINKARM_SetSpeed(int speed);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_GetId", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int JLINKARM_GetId();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_Connect", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern bool JLINKARM_Connect();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_IsConnected", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern bool JLINKARM_IsConnected();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_WriteU8", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int JLINKARM_WriteU8(uint addr, byte data);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_WriteU32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void JLINKARM_WriteU32(uint addr, uint data);
        /// <summary>
        /// WriteMem and ReadMem take a ref byte so a caller can pass the first element of a byte
        /// array; the native side then reads or writes count bytes from there, so the array must
        /// hold at least count bytes.
        /// </summary>
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_WriteMem", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int JLINKARM_WriteMem(uint addr, uint count, ref byte p);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_ReadMem", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int JLINKARM_ReadMem(uint addr, uint count, ref byte p);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_IsOpen", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern bool JLINKARM_IsOpen();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_ReadMemU32", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern void JLINKARM_ReadMemU32(uint addr, uint leng, ref uint buf, ref byte status);
        /// <summary>
        /// The download form treats a return of 0 from this call as success.
        /// </summary>
        [DllImport("JLinkARM.dll", EntryPoint = "JLINK_DownloadFile", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int JLINK_DownloadFile(string file, uint addr);
        /// <summary>
        /// Halt and IsHalted are private and are reached through the public wrappers at the end of
        /// the class.
        /// </summary>
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_Halt", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern int JLINKARM_Halt();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_IsHalted", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        private static extern bool JLINKARM_IsHalted();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_Go", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void JLINKARM_Go();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_ReadReg", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern uint JLINKARM_ReadReg(int index);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_WriteReg", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int JLINKARM_WriteReg(int index, uint data);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_SetLogFile", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void JLINKARM_SetLogFile(string file);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_EnableLogCom", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void JLINKARM_EnableLogCom(uint com);
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_Reset", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void JLINKARM_Reset();
        [DllImport("JLinkARM.dll", EntryPoint = "JLINKARM_SetResetType", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern void JLINKARM_SetResetType(int type);



        /// <summary>
        /// Runs the connection steps in a fixed order: the library is opened first, and the device
        /// command ("device = " plus the combo box text), interface selection and speed are all
        /// issued before GetId and Connect. Each step's result is appended as a "Name:value" line
        /// joined by CRLF, with booleans as True or False and numbers in decimal.
        /// </summary>
        public static string init(ref bool OpenStatus, ref bool ConnectStatus)
        {
            StringBuilder echo = new StringBuilder();
            JLINKARM_Open();

            OpenStatus=JLINKARM_IsOpen();
            echo.Append("open:" + OpenStatus.ToString());
            // If opening failed it returns "Not Open" at once, discarding the partial log and
            // leaving ConnectStatus as the caller passed it.
            if (OpenStatus == false)
            {
                return "Not Open";
            }

            //DLL版本号
            echo.Append("\r\nDLLVersion:" + (JLINKARM_GetDLLVersion()).ToString());
            //硬件版本号
            echo.Append("\r\nHardwareVersion:" + JLINKARM_GetHardwareVersion().ToString());
            //sn号
            echo.Append("\r\nSN:" + JLINKARM_GetSN().ToString());

            //device=STM32F105rc
            echo.Append("\r\nDevice:" + JLINKARM_ExecCommand("device = " + 主窗口.form1.comboBox1.Text, 0, 0).ToString());

            //接口信号选择
            echo.Append("\r\nSelect:" + JLINKARM_TIF_Select(1).ToString());

            //速度设置
            JLINKARM_SetSpeed(300);

            //获取ID号
            echo.Append("\r\nGetID:" + (JLINKARM_GetId()).ToString());

            //连接目标系统
            echo.Append("\r\nConnectHandle:" + JLINKARM_Connect().ToString());

            // The connection is confirmed by a separate IsConnected query rather than by Connect's
            // return value, and that query is what the caller receives in ConnectStatus.
            ConnectStatus = JLINKARM_IsConnected();
            echo.Append("\r\nConnect:" + ConnectStatus.ToString());
            return echo.ToString();
        }

        /// <summary>
        /// 获取连接状态
        /// </summary>
        /// <returns></returns>
        public static bool GetConnectStatus()
        {
            return JLINKARM_IsConnected();

        }

        /// <summary>
        /// 获取硬件版本号
        /// </summary>
        /// <returns></returns>
        public static uint getHardwareVersion()
        {
            return JLINKARM_GetHardwareVersion();
        }

        /// <summary>
        /// 获取sram 数据
        /// </summary>
        /// <param name="addr">地址</param>
        /// <param name="d">数组</param>
        /// <param name="len">长度</param>
        /// <returns></returns>
        public static int GetValue(uint addr, ref byte d,uint len)
        {
            // Returns the native ReadMem result unchanged; d must be the first element of a buffer
            // at least len bytes long, as ReadAllData and ReadData pass.
            return JLINKARM_ReadMem(addr, len, ref d);
        }
        /// <summary>
        /// 写sram 数据
        /// </summary>
        /// <param name="addr">地址</param>
        /// <param name="d">数组</param>
        /// <param name="len">长度</param>
        /// <returns></returns>
        public static int SetValue(uint addr, ref byte d, uint len)
        {
            // The trace shows the address in hex, so a 504-byte write to 0x20000108 logs
            // "1addr=20000108len504".
            主窗口.form1.textBox1.AppendText("1addr="+ addr.ToString("x") + "len"+len.ToString()+"\r\n");
            return JLINKARM_WriteMem(addr, len, ref d);
        }

        public static void WriteU32(uint addr, uint data)
        {
            // Unlike SetValue, this trace prints the address in decimal, so 0x20000000 appears as
            // 536870912.
            主窗口.form1.textBox1.AppendText("2addr=" + addr.ToString()  + "\r\n");
            JLINKARM_WriteU32(addr,data);
        }
        public static int Halt()
        {
            // Passes the native halt result through; the download form retries while it is
            // nonzero.
            return JLINKARM_Halt();
        }

        public static bool IsHalted()
        {
            return JLINKARM_IsHalted();
        }
    }
}

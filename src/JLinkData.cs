/*
 * Holds the state of a RAM-based exchange with target firmware over the debug probe. Init reads
 * the chip's RAM window in one block and searches it for three 8-byte markers, recording where the
 * upload, download and message buffers sit. All later reads and writes are addressed from those
 * static addresses, so Init must run first. Outgoing text is encoded, zero-padded to 504 bytes and
 * written just past a marker, while reads fetch either the 512-byte block starting at the marker
 * or the single flag byte after it.
 */
using System;
using System.Text;



namespace UART_Control
{
    class JLinkData
    {

        public static bool OpenStatus = false;
        public static bool ConnectStatus = false;
        public static bool DataStatus = false;
        public static bool JLinkRead = false;
        public static bool JLinkWrite = false;
        /// <summary>
        /// ReadAllData and ReadData declare locals of the same name and return new arrays, so they
        /// do not fill this field.
        /// </summary>
        public static byte[] ReceiveData = new byte[512];

        /// <summary>
        /// Base of the scanned RAM window; Init sets it per chip and adds it to each marker offset.
        /// </summary>
        public static uint StartAddress = 0x0400_0000;

        /// <summary>
        /// These stay 0 until Init runs; WriteData then sees 0 + 8 and skips the write.
        /// </summary>
        public static uint UploadArrayAddress = 0x00;
        public static uint DownloadArrayAddress = 0x00;
        public static uint MessageArrayAddress = 0x00;
        /// <summary>
        /// Number of bytes ReadAllData reads from StartAddress; the per-chip values below are
        /// 0x20000 (131072), 160*1024 (163840) and 0x10000 (65536).
        /// </summary>
        public static uint ALLDataCnt = 0x08000;
        /// <summary>
        /// Path for the download form, set from its file dialog or text box.
        /// </summary>
        public static String Filename = "";

        /// <summary>
        /// 初始化jlink
        /// </summary>
        /// <returns></returns>
        public static bool Init()
        {
            uint cnt = 0;
            // The selected chip decides the RAM window to scan: the three named chips scan from
            // 0x2000_0000, any other 0x08000 bytes from 0x04000000.
            if(主窗口.form1.comboBox1.Text == "STM32F105RC" || 主窗口.form1.comboBox1.Text == "M487JIDAE" || 主窗口.form1.comboBox1.Text == "STM32F407VE")
            {
                StartAddress = 0x2000_0000;
                if (主窗口.form1.comboBox1.Text == "STM32F407VE")
                {
                    ALLDataCnt = 0x20000;
                }
                else if (主窗口.form1.comboBox1.Text == "M487JIDAE")
                {
                    ALLDataCnt = 160 * 1024;
                }
                else if(主窗口.form1.comboBox1.Text == "STM32F105RC")
                {
                   ALLDataCnt = 0x010000;
                }
            }
            else
            {
                StartAddress = 0x04000000;
                ALLDataCnt = 0x08000;
            }
            
            // The window is read once and all three searches run over this copy, so markers the
            // target writes later are only seen when Init runs again.
            byte[] RData = ReadAllData();
            String Match = "JLINKUTT";

            byte[] MatchArray ;
            // 使用GetBytes方法将字符串转换为字节数组  
            MatchArray = Encoding.Default.GetBytes(Match);

            // A marker that is not found gives 0, which makes that buffer address equal
            // StartAddress, and Init returns false.
            cnt = SearchAddress(RData,  MatchArray);
            // A marker found at offset 0x120 in a window starting at 0x2000_0000 gives
            // 0x2000_0120.
            UploadArrayAddress = cnt + StartAddress;

            Match = "JLINKDTT";
            // 使用GetBytes方法将字符串转换为字节数组  
            MatchArray = Encoding.Default.GetBytes(Match);

            cnt = SearchAddress(RData, MatchArray);
            DownloadArrayAddress = cnt + StartAddress;

            Match = "JLINKMES";
            // 使用GetBytes方法将字符串转换为字节数组  
            MatchArray = Encoding.Default.GetBytes(Match);

            cnt = SearchAddress(RData, MatchArray);
            MessageArrayAddress = cnt + StartAddress;

            // Any buffer left equal to StartAddress, whether its marker was absent or sat at
            // offset 0, makes Init return false; the other addresses keep their new values.
            if (UploadArrayAddress == StartAddress || DownloadArrayAddress == StartAddress || MessageArrayAddress == StartAddress)
                return false;
            return true;
        }

        /// <summary>
        /// 初始化上传数组
        /// </summary>
        /// <returns></returns>
        public static int ResetUploadData()
        {
            // Writes the single byte '1' followed by 503 zeros into the upload payload.
            return SendStringData("1", "upload");
        }
        /// <summary>
        /// 初始化下载数组
        /// </summary>
        /// <returns></returns>
        public static int ResetDownloadData()
        {
            return SendStringData("1", "download");
        }
        /// <summary>
        /// 初始化消息数组
        /// </summary>
        /// <returns></returns>
        public static int ResetMessageData(string data)
        {
            byte[] byteArray;
            byteArray = Encoding.Default.GetBytes(data);

            
            byte[] SendBuf = new byte[504];
            for(int i=0;i<504;i++)
            {

                    SendBuf[i] = 0;
            }

            // Sends 504 zero bytes, clearing the whole message payload.
            return WriteData(SendBuf, "message");
        }



        /// <summary>
        /// 查询stm32的上传数组
        /// </summary>
        /// <returns></returns>
        public static int QuestData()
        {
            // 'Q' lands in the first payload byte, the same byte ReadUploadFlag reads back.
            return SendStringData("Q", "upload");
        }

        /// <summary>
        /// 上传temp数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int TempData(string data)
        {
            // 'T' + data is string concatenation, so data "25" sends the bytes of "T25".
            return SendStringData('T' + data, "download");
        }
        /// <summary>
        /// 下载指令到stm32
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int DownloadData(string data)
        {
            return SendStringData('D' + data, "download");

        }

        /// <summary>
        /// 发送数据到buf
        /// </summary>
        /// <returns></returns>
        public static int SendStringData(string data, string Direction)
        {
            // Text longer than the 504-byte payload is not sent.
            byte[] SendBuf = new byte[504];
            byte[] byteArray;
            // 使用GetBytes方法将字符串转换为字节数组  
            byteArray = Encoding.Default.GetBytes(data);
            // The limit applies to encoded bytes, so with a multi-byte code page fewer than 504
            // characters can already exceed it; the -1 return is separate from any WriteData
            // result.
            if (byteArray.Length > 504)
                return -1;

            // For "Q" this gives SendBuf[0] = 'Q', and the next loop leaves bytes 1 to 503 zero.
            for (int i = 0; i < byteArray.Length; i++)
            {
                SendBuf[i] = byteArray[i];
            }
            for (int i = byteArray.Length; i < 504; i++)
            {
                SendBuf[i] = 0;
            }

            return WriteData(SendBuf, Direction);
        }

        /// <summary>
        /// 读取数据的全部arraybuf
        /// </summary>
        /// <returns></returns>
        public static byte[] ReadAllData()
        {
            // Sized to ALLDataCnt; passing element 0 by ref lets the native read fill the whole
            // array in one call.
            byte[] ReceiveData = new byte[ALLDataCnt];
            JLink.GetValue(StartAddress, ref ReceiveData[0], ALLDataCnt);
            return ReceiveData;
        }


        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns></returns>
        public static byte[] ReadData(string Direction)
        {
            // This local shadows the static StartAddress; an unrecognised direction leaves it 0
            // and reads from address 0.
            uint StartAddress=0x00;
            if (Direction == "download")
            {
                StartAddress = DownloadArrayAddress;
            }
            else if (Direction == "upload")
            {
                StartAddress = UploadArrayAddress;
            }
            else if (Direction == "message")
            {
                StartAddress = MessageArrayAddress;
            }
            // 512 bytes from the marker address cover the 8-byte marker plus the 504-byte payload
            // that WriteData writes.
            uint length = 512;
            byte[] ReceiveData = new byte[length];
            JLink.GetValue(StartAddress, ref ReceiveData[0], length);
            return ReceiveData;
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>

        public static int WriteData(byte[] data, string Direction)
        {
            uint StartAddress=0x00;
            if (Direction == "download")
            {
                主窗口.form1.textBox1.AppendText("download\r\n");
                // The payload starts 8 bytes past the marker, so the marker text is not
                // overwritten and Init can find it again.
                StartAddress = DownloadArrayAddress + 8;
            }
            else if (Direction == "upload")
            {
                主窗口.form1.textBox1.AppendText("upload\r\n");
                StartAddress = UploadArrayAddress + 8;
            }
            else if (Direction == "message")
            {
                主窗口.form1.textBox1.AppendText("message\r\n");
                StartAddress = MessageArrayAddress + 8;
            }
            // An unrecognised direction (0) and an address still 0 before Init (0 + 8) both fail
            // this test, so nothing is written and 0 is returned.
            if (StartAddress > 0x08)
                return (JLink.SetValue(StartAddress, ref data[0], (uint)data.Length));
            return 0;
        }


      
        /// <summary>
        /// 读取上传标志位
        /// </summary>
        /// <returns></returns>
        public static byte ReadUploadFlag()
        {
            // The flag is the first payload byte, the one SendStringData fills with a command's
            // first character.
            uint StartAddress = UploadArrayAddress+8;
            uint length = 1;
            byte ReceiveData=0;
            JLink.GetValue(StartAddress, ref ReceiveData, length);
            return ReceiveData;
        }
        /// <summary>
        /// 读取发送标志位
        /// </summary>
        /// <returns></returns>
        public static byte ReadMessageFlag()
        {
            uint StartAddress = MessageArrayAddress + 8;
            uint length = 1;
            byte ReceiveData = 0;
            JLink.GetValue(StartAddress, ref ReceiveData, length);
            return ReceiveData;
        }

        /// <summary>
        /// 读取下载标志位
        /// </summary>
        /// <returns></returns>
        public static byte ReadDownloadFlag()
        {
            uint StartAddress = DownloadArrayAddress+8;
            uint length = 1;
            byte ReceiveData = 0;
            JLink.GetValue(StartAddress, ref ReceiveData, length);
            return ReceiveData;
        }

        /// <summary>
        /// 返回匹配内容位置
        /// </summary>
        /// <param name="data"></param>
        /// <param name="CompareDes"></param>
        /// <returns></returns>
        public static uint SearchAddress(byte[] data, byte[] CompareDes)
        {
            // Returns an offset from the start of data, not an absolute address; Init adds
            // StartAddress.
            return CompareArray(data, CompareDes);
        }



        /// <summary>
        /// Tries each start offset where the whole pattern still fits and compares byte by byte,
        /// returning the first offset that matches. Example: src "xxJLINKMES" with des "JLINKMES"
        /// returns 2. When nothing matches it returns 0, the same value as a match at offset 0.
        /// </summary>
        public static uint CompareArray(byte[] src, byte[] des)
        {
            byte match=0;
            uint srccnt;
            byte descnt;
            // The bound keeps srccnt + descnt inside src, so a pattern longer than src returns 0
            // without indexing.
            for (srccnt = 0; srccnt + des.Length <= src.Length; srccnt++)
            {

                for (descnt = 0; descnt < des.Length; descnt++)
                {
                    if (src[srccnt + descnt] != des[descnt])
                    {
                        // match counts equal bytes at the current offset and is cleared at the
                        // first mismatch before the next offset is tried.
                        match = 0;
                        break;
                    }
                    else
                    {
                        match++;
                        if (match == des.Length)
                        {

                            return srccnt;
                        }
                    }

                }
            }
            return 0;
        }
    }
}

/*
 * Extracts "{cmd:content}" or "{content}" items from received text within an index range. Each
 * method finds the first '{', ':' and '}' in the range independently and rejects them when they
 * are out of order. On success it appends the text between them to the caller's builders and
 * returns the closing brace position, so the caller can continue scanning after it.
 */
using System;
using System.Text;

namespace UART_Control
{
    class json
    {
        /// <summary>
        /// Parses "{cmd:content}" within receive[start, end) and appends both parts. Returns the
        /// index of '}', or -1 if a delimiter is missing or out of order.
        /// </summary>
        static public int Receive(String receive,int start,int end,ref StringBuilder cmd,ref StringBuilder content)
        {
            // IndexOf with a start and count throws ArgumentOutOfRangeException if end is before
            // start or past the string's length.
            int count = end - start;
            int open, colon, close;
            open = receive.IndexOf('{', start, count);
            if (open == -1)
                return -1;
            colon = receive.IndexOf(':', start, count);
            if (colon == -1)
                return -1;
            close = receive.IndexOf('}', start, count);
            if (close == -1)
                return -1;
            // Because each delimiter is the first of its kind, "{a}{b:c}" gives open 0, close 2
            // and colon 5, so it is rejected although it holds a valid pair.
            if ((colon < open) || (close < colon) || (close < open))
                return -1;
            // Example: "{T:25}" over [0,6) appends "T" and "25" and returns 5.
            cmd.Append(receive.Substring(open+1, colon-1-open));
            content.Append(receive.Substring(colon+1, close-1-colon));
            return close;
        }

        static public int[] FindReceive(String receive, int start, int end, ref StringBuilder cmd, ref StringBuilder content)
        {
            // pos holds the open and close indices, both -1 on any failure; the builders are only
            // appended to on success.
            int[] pos=new int[2];
            int count = end - start;
            int open, colon, close;
            open = receive.IndexOf('{', start, count);
            if (open == -1)
            {
                pos[0] = -1;
                pos[1] = -1;
                return pos;
            }
            colon = receive.IndexOf(':', start, count);
            if (colon == -1)
            {
                pos[0] = -1;
                pos[1] = -1;
                return pos;
            }
            close = receive.IndexOf('}', start, count);
            if (close == -1)
            {
                pos[0] = -1;
                pos[1] = -1;
                return pos;
            }
            if ((colon < open) || (close < colon) || (close < open))
            {
                pos[0] = -1;
                pos[1] = -1;
                return pos;
            }
                


            cmd.Append(receive.Substring(open+1, colon-1-open));
            content.Append(receive.Substring(colon+1, close-1-colon));
            pos[0] = open;
            pos[1] = close;
            return pos;
            
            
        }

        /// <summary>
        /// 获得message消息
        /// </summary>
        /// <param name="receive"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        static public int MessageReceive(String receive, int start, int end, ref StringBuilder content)
        {
            int count = end - start;
            int open,  close;
            open = receive.IndexOf('{', start, count);
            if (open == -1)
                return -1;
            close = receive.IndexOf('}', start, count);
            if (close == -1)
                return -1;
            if ( close < open)
                return -1;
            // Any ':' stays inside content, so "{a:b}" yields "a:b".
            content.Append(receive.Substring(open + 1, close-1-open));
            return close;
        }
    }
}

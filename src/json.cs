using System;
using System.Text;

namespace UART_Control
{
    class json
    {
        /// <summary>
        /// Parses "{cmd:content}" within receive[start, length) and appends both parts. Returns the
        /// index of '}', or -1 if a delimiter is missing or out of order.
        /// </summary>
        static public int Receive(String receive,int start,int length,ref StringBuilder cmd,ref StringBuilder content)
        {
            // length is an end index, not a count: start 2 and length 10 search 8 characters.
            int leg = length - start;
            int one, two, three;
            one = receive.IndexOf('{', start, leg);
            if (one == -1)
                return -1;
            // The first ':' found after start is used even if it comes before '{'; that case then
            // fails the order test below.
            two = receive.IndexOf(':', start, leg);
            if (one == -1)
                return -1;
            three = receive.IndexOf('}', start, leg);
            if (three == -1)
                return -1;
            // A ':' inside the content does not matter, since only the first ':' splits cmd from
            // content.
            if ((two < one) || (three < two) || (three < one))
                return -1;
            cmd.Append(receive.Substring(one+1, two-1-one));
            content.Append(receive.Substring(two+1, three-1-two));
            return three;
        }

        /// <summary>
        /// Parses the same "{cmd:content}" form and returns an array with -1 in both slots when
        /// parsing fails.
        /// </summary>
        static public int[] FindReceive(String receive, int start, int length, ref StringBuilder cmd, ref StringBuilder content)
        {
            int[] pos=new int[2];
            int leg = length - start;
            int one, colon, two;
            one = receive.IndexOf('{', start, leg);
            if (one == -1)
            {
                pos[0] = -1;
                pos[1] = -1;
                return pos;
            }
            colon = receive.IndexOf(':', start, leg);
            if (one == -1)
            {
                pos[0] = -1;
                pos[1] = -1;
                return pos;
            }
            two = receive.IndexOf('}', start, leg);
            if (two == -1)
            {
                pos[0] = -1;
                pos[1] = -1;
                return pos;
            }
            if ((colon < one) || (two < colon) || (two < one))
            {
                pos[0] = -1;
                pos[1] = -1;
                return pos;
            }
                


            cmd.Append(receive.Substring(one+1, colon-1-one));
            content.Append(receive.Substring(colon+1, two-1-colon));
            pos[0] = one;
            pos[1] = two;
            return pos;
            
            
        }

        /// <summary>
        /// 获得message消息
        /// </summary>
        /// <param name="receive"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        static public int MessageReceive(String receive, int start, int length, ref StringBuilder content)
        {
            int leg = length - start;
            int one,  three;
            one = receive.IndexOf('{', start, leg);
            if (one == -1)
                return -1;
            three = receive.IndexOf('}', start, leg);
            if (three == -1)
                return -1;
            if ( three < one)
                return -1;
            content.Append(receive.Substring(one + 1, three-1-one));
            return three;
        }
    }
}

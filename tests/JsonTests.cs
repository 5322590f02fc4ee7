/*
 * Checks the brace parsers on strings and the marker search on a byte array; each parser test
 * feeds the next call the end index returned by the previous one.
 */
using System.Text;
using UART_Control;
using Xunit;

public class JsonTests
{
    [Fact]
    public void FindReceiveGivesBracePositionsPairAfterPair()
    {
        string s = "xx{temp:25}{speed:3}";
        StringBuilder cmd = new StringBuilder(), content = new StringBuilder();
        int[] pos = json.FindReceive(s, 0, s.Length, ref cmd, ref content);
        // '{' sits at index 2 and '}' at index 10; the colon splits cmd from content.
        Assert.Equal(new[] { 2, 10 }, pos);
        Assert.Equal("temp", cmd.ToString());
        Assert.Equal("25", content.ToString());

        cmd.Clear(); content.Clear();
        pos = json.FindReceive(s, pos[1] + 1, s.Length, ref cmd, ref content);
        Assert.Equal(new[] { 11, 19 }, pos);
        // The second search starts at 11, just after the first '}', and only the first colon
        // splits the pair.
        Assert.Equal("speed:3", cmd + ":" + content);

        Assert.Equal(new[] { -1, -1 }, json.FindReceive(s, pos[1] + 1, s.Length, ref cmd, ref content));
    }

    /// <summary>
    /// Each case lacks a delimiter or puts one out of order, so no pair may be reported.
    /// </summary>
    [Theory]
    [InlineData("{temp:25")]   // no '}'
    [InlineData("temp:25}")]   // no '{'
    [InlineData("}temp:{25")]  // '}' before '{'
    [InlineData("a:{temp}")]   // ':' before '{'
    public void FindReceiveRefusesMissingOrMisorderedDelimiters(string s)
    {
        StringBuilder cmd = new StringBuilder(), content = new StringBuilder();
        Assert.Equal(new[] { -1, -1 }, json.FindReceive(s, 0, s.Length, ref cmd, ref content));
        // Refused input must leave both builders empty.
        Assert.Equal("", cmd.ToString() + content);
    }

    [Fact]
    public void MessageReceiveTakesEachTextInTurn()
    {
        string s = "{hello}{wo:rld}\0\0";
        StringBuilder text = new StringBuilder();
        int end = json.MessageReceive(s, 0, s.Length, ref text);
        // The closing brace of "{hello}" is at index 6.
        Assert.Equal(6, end);
        Assert.Equal("hello", text.ToString());
        text.Clear();
        end = json.MessageReceive(s, end + 1, s.Length, ref text);
        // A colon inside a message stays in its text.
        Assert.Equal("wo:rld", text.ToString());
        Assert.Equal(-1, json.MessageReceive(s, end + 1, s.Length, ref text));
        Assert.Equal(-1, json.MessageReceive("}x{", 0, 3, ref text));
    }

    [Fact]
    public void SearchAddressGivesMarkerOffsetOrZero()
    {
        byte[] ram = new byte[64];
        Encoding.ASCII.GetBytes("JLINKUTJLINKUTT").CopyTo(ram, 20);
        // "JLINKUT" fills offsets 20 to 26, so the full marker starts at 27, and that offset is
        // returned.
        Assert.Equal(27u, JLinkData.SearchAddress(ram, Encoding.ASCII.GetBytes("JLINKUTT")));
        // An absent marker yields zero.
        Assert.Equal(0u, JLinkData.SearchAddress(ram, Encoding.ASCII.GetBytes("JLINKMES")));
    }
}

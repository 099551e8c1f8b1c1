using System.IO;
using pRoof;
using Xunit;

public class IsNumberTests
{
    [Fact]
    public void Numbers()
    {
        Assert.True(IsNumber.IsNumSpeed("0.8"));
        Assert.True(IsNumber.IsNumSpeed("1.5"));
        Assert.True(IsNumber.IsNumSpeed("2.0"));
        Assert.False(IsNumber.IsNumSpeed(""));
        // Speeds must fall between 0.8 and 2.0.
        Assert.False(IsNumber.IsNumSpeed("0.5"));
        Assert.False(IsNumber.IsNumSpeed("2.5"));
        Assert.False(IsNumber.IsNumSpeed("3"));

        Assert.True(IsNumber.IsNumSetp("3.25"));
        // A trailing dot is accepted, but a minus sign is not.
        Assert.True(IsNumber.IsNumSetp("3."));
        Assert.False(IsNumber.IsNumSetp(""));
        Assert.False(IsNumber.IsNumSetp("-3"));

        // A trailing line break is accepted, and so are leading zeros, but zero itself is not.
        Assert.True(IsNumber.IsNum("12\r\n"));
        Assert.True(IsNumber.IsNum("007"));
        Assert.False(IsNumber.IsNum("0"));
        Assert.False(IsNumber.IsNum("1a"));
    }

    [Fact]
    public void TimeMarks()
    {
        // Only the full-width brackets and colons count.
        Assert.True(IsNumber.IsTimeMark("（1：02：03）"));
        Assert.False(IsNumber.IsTimeMark("(1:02:03)"));

        Assert.True(IsNumber.IsTime("28：46英方言音"));
        Assert.True(IsNumber.IsTime("01：100：48英"));
        // The same trailing characters in another order fail.
        Assert.False(IsNumber.IsTime("28：46音英"));
        Assert.False(IsNumber.IsTime("28:46"));

        Assert.True(IsNumber.IsLeftParentheses("（"));
        Assert.False(IsNumber.IsLeftParentheses("("));
        Assert.True(IsNumber.IsRightParentheses("）"));
        Assert.False(IsNumber.IsRightParentheses(")"));
    }

    [Fact]
    public void Pattern()
    {
        Assert.True(IsNumber.IsPattern("a[x]b"));
        // Empty brackets are not a pattern.
        Assert.False(IsNumber.IsPattern("a[]b"));
    }
}

public class IniFileTests
{
    [Fact]
    public void WritesAndReadsBack()
    {
        string path = Path.GetTempFileName();
        // GetTempFileName creates the file; it is deleted so reading starts from a missing file.
        File.Delete(path);
        var ini = new IniFile(path);
        Assert.Equal("", ini.IniReadValue("Main", "Speed"));

        ini.IniWriteValue("Main", "Speed", "1.5");
        ini.IniWriteValue("Other", "Speed", "0.8");
        ini.IniWriteValue("Main", "Step", "3");
        ini.IniWriteValue("main", "speed", "2.0");

        // Sections and keys match regardless of case, so the last write replaced "1.5".
        Assert.Equal("2.0", ini.IniReadValue("Main", "Speed"));
        Assert.Equal("3", ini.IniReadValue("Main", "Step"));
        Assert.Equal("0.8", ini.IniReadValue("Other", "Speed"));
        Assert.Equal("", ini.IniReadValue("Main", "Missing"));
        File.Delete(path);
    }
}

/*
 * With no arguments or an unknown command, the sample prints its banner and usage list.
 */
using System;
using Xunit;

namespace isotest.Tests
{
public class UsageTests
{
    [Fact]
    public void noCommandAndUnknownCommandPrintBannerAndUsage()
    {
        foreach(string[] args in new string[][]{new string[0], new string[]{"nosuchcmd"}})
        {
            string o = Run.main(args);
            Assert.StartsWith("ISO-8583 Test samples", o);
            Assert.Contains("Usage: isotest cmd opt1 opt2 opt3 opt4", o);
            Assert.Contains(" test5: isotest test5 n" + Environment.NewLine, o);
            Assert.Contains(" testbitmap: isotest testbitmap n" + Environment.NewLine, o);
            // Each usage line must name its own command, so the test4 and testlvarx lines must not
            // carry another command's text.
            Assert.DoesNotContain("test4: isotest test5", o);
            Assert.DoesNotContain("testlvarx: isotest testbitmap", o);
        }
    }
}
}

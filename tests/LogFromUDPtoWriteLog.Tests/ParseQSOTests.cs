/*
 * Pins down ParseQSO.Parse on ADIF text: tag names come back lowercased, each value takes exactly
 * the count its tag gives, a type letter after the count is dropped, leading whitespace is
 * skipped, and a LOG command yields the fields inside its parameters.
 */
using System;
using System.Linq;
using LogFromUDPtoWriteLog;
using Xunit;

namespace LogFromUDPtoWriteLog.Tests
{
    public class ParseQSOTests
    {
        [Theory]
        [InlineData("<command:3>LOG<parameters:12><call:4>W1AW", "call=W1AW")]
        [InlineData("<command:4>PING<parameters:4>ABCD", "command=PING;parameters=ABCD")]
        [InlineData("<CALL:4>W1AW<Mode:4>RTTY", "call=W1AW;mode=RTTY")]
        [InlineData("<call:4>W1AW<eor>", "call=W1AW;eor=")]
        [InlineData("<qso_date:8:D>20260103", "qso_date=20260103")]
        [InlineData(" \r\n<call:4>W1AW", "call=W1AW")]
        public void Parse_FollowsAdifRules(string datagram, string expected)
        {
            var values = ParseQSO.Parse(datagram);
            // Keys are sorted so the check holds whatever order Parse returns them in.
            Assert.Equal(expected, string.Join(";", values.OrderBy(v => v.Key).Select(v => v.Key + "=" + v.Value)));
        }

        [Fact]
        public void Parse_TextBeforeFirstKey_Throws()
        {
            var x = Assert.Throws<Exception>(() => ParseQSO.Parse("W1AW<call:4>W1AW"));
            Assert.Equal("String had no key", x.Message);
        }
    }
}

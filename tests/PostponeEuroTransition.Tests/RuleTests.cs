/*
 * Checks the texts CommunicationException builds from device codes and how VersionInfo parses,
 * compares and prints versions.
 */
using System;
using Telbetec.Utils;
using Xunit;

namespace Telbetec.PostponeEuroTransition
{
    public class RuleTests
    {
        [Fact]
        public void DeviceCodesHaveTheirTexts()
        {
            String cannotSet = Properties.Resources.canNotSetValue + "\n";
            Assert.Equal(Properties.Resources.coverOpen, new CommunicationException(unchecked((Int32)0x810100C9)).Message);
            // Two different codes share one text: canNotSetValue, a line break, then fcuBusy.
            Assert.Equal(cannotSet + Properties.Resources.fcuBusy, new CommunicationException(unchecked((Int32)0x81010209)).Message);
            Assert.Equal(cannotSet + Properties.Resources.fcuBusy, new CommunicationException(unchecked((Int32)0x82020007)).Message);
            Assert.Equal(Properties.Resources.unknownError, new CommunicationException(unchecked((Int32)0x8007000A)).Message);
        }

        [Fact]
        public void VersionsCompareByLevelAndSuffix()
        {
            VersionInfo deep = new VersionInfo("1.1.4");
            // SubLevelCnt counts the levels after the first, so "1.1.4" gives 2.
            Assert.Equal(2, deep.SubLevelCnt);
            Assert.Equal("4", deep[2]);
            Assert.True(new VersionInfo("1.1b", true) > new VersionInfo("1.1a", true));
            // A letter suffix parses only when the second argument is true.
            Assert.Throws<FormatException>(() => new VersionInfo("1.1a"));
            Assert.True(new VersionInfo("1.1.0") > new VersionInfo("1.1"));
            Assert.True(new VersionInfo("1.1.5", true) > deep);
            Assert.True(new VersionInfo("1.1", true) == new VersionInfo("1.1"));
            // CompareTo treats 1.01 and 1.1 as equal, yet == does not.
            Assert.Equal(0, new VersionInfo("1.01").CompareTo(new VersionInfo("1.1")));
            Assert.False(new VersionInfo("1.01") == new VersionInfo("1.1"));
            // Two nulls compare false, but a null right operand beside a value throws.
            Assert.False((VersionInfo)null > null);
            Assert.Throws<ArgumentNullException>(() => deep > null);
            // The suffix prints in lower case.
            Assert.Equal("1-1b", new VersionInfo("1.1B", true).ToString("-"));
        }
    }
}

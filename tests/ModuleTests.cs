/*
 * Checks the text helpers: lenient number parsing where empty or non-numeric text gives zero and
 * "2.9" truncates to 2, eight-digit year-month-day dates, and field extraction and counting by
 * separator.
 */
using MSSDUtils;
using System;
using Xunit;

namespace MSSSage50c.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void TextNumbersDatesAndSeparatedFields()
        {
            Assert.Equal((0.0, 0.0, 1.5, 2), (cConversions.sysStringToDouble(""), cConversions.sysStringToDouble("abc"), cConversions.sysStringToDouble("1.5"), cConversions.sysStringToInt("2.9")));
            Assert.Equal(new DateTime(2026, 12, 14), cConversions.sysMSSDateToDateTime("20261214"));
            string acl = "a" + cStrings.sMSSSEPACL + "b" + cStrings.sMSSETX;
            // The last field keeps the trailing terminator character, and asking past the last
            // field gives an empty string.
            Assert.Equal(("a", "b\u0003", ""), (cStrings.sysExtractString(acl, 1, cStrings.sMSSSEPACL), cStrings.sysExtractString(acl, 2, cStrings.sMSSSEPACL), cStrings.sysExtractString(acl, 3, cStrings.sMSSSEPACL)));
            Assert.Equal((2, 0), (cStrings.sysStringCount("A`B`C", "`"), cStrings.sysStringCount("ABC", "`")));
        }
    }
}

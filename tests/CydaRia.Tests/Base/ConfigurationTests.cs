/*
 * Tests how text configuration is parsed. IniFile must keep sections in file order, match section
 * and key names ignoring case, skip comment and blank lines, and give null for a missing section.
 * KeyValueFile.Parse must split each line at its first equals sign. IniValues.ParseDouble and
 * ParseBool must turn text into numbers and flags, using the fallback when the text can't be read.
 * TempIni writes the given lines to a temporary file for IniFile to load.
 */
using System.IO;
using System.Linq;
using CydaRia.Base.Configuration;
using Xunit;

namespace CydaRia.Tests.Base
{
    internal static class TempIni
    {
        /// <summary>The ini file of these lines, read back from a temporary file.</summary>
        public static IniFile Load(params string[] lines)
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(path, lines);
                return IniFile.Load(path);
            }
            finally
            {
                // The file is gone once Load returns, so these tests pass only if IniFile.Load
                // reads everything before returning.
                File.Delete(path);
            }
        }
    }

    public class ConfigurationTests
    {
        [Fact]
        public void IniFileKeepsSectionOrderAndSkipsComments()
        {
            // "orphan=1" comes before any section, so no section holds it and the lookup in
            // "first" falls back to "none". " Key = a=b " shows that key and value are trimmed and
            // split at the first equals sign only.
            IniFile ini = TempIni.Load(
                "orphan=1", "[Second]", "; note", "# note", "", " Key = a=b ", "[first]", "x=1");

            Assert.Equal(new[] { "Second", "first" }, ini.Sections.Select(s => s.Name));
            Assert.Equal("a=b", ini.Get("SECOND").Get("key", null));
            Assert.Equal("none", ini.Get("first").Get("orphan", "none"));
            Assert.Null(ini.Get("third"));
        }

        [Fact]
        public void KeyValueParseSplitsAtFirstEqualsIgnoringCaseOfKeys()
        {
            var values = KeyValueFile.Parse(new[]
            {
                "; Desc_Size=9", "#Group=F", "", "no equals here", " Desc_Size = 2,5 ", "Name=a=b", "name=c=d",
            });

            // The comment lines, the blank line and "no equals here" are dropped. "Name" and
            // "name" are the same key, so the later line wins and the count is 2.
            Assert.Equal(2, values.Count);
            Assert.Equal("2,5", values["DESC_SIZE"]);
            Assert.Equal("c=d", values["Name"]);
        }

        [Theory]
        [InlineData("0.15", 0.15)]
        [InlineData(" 2,5 ", 2.5)]
        [InlineData("abc", -1.0)]
        [InlineData(null, -1.0)]
        public void ParseDoubleReadsEitherDecimalMark(string text, double expected)
        {
            // Either a dot or a comma is read as the decimal mark, so " 2,5 " gives 2.5. Text that
            // can't be read, and null, give the fallback -1.
            Assert.Equal(expected, IniValues.ParseDouble(text, -1.0));
        }

        [Theory]
        [InlineData("T", false, true)]
        [InlineData("false", true, false)]
        [InlineData("yes", true, true)]
        public void ParseBoolReadsFlagWords(string text, bool fallback, bool expected)
        {
            // "T" and "yes" read as true and "false" as false, whatever the fallback is.
            Assert.Equal(expected, IniValues.ParseBool(text, fallback));
        }
    }
}

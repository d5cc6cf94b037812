/*
 * Exercises IniFile on a fresh temporary file for each test: a write into a new file, replacing a
 * key in place, inserting a new key into its section, and reading missing values as empty.
 */
using SolmeRio.Util;
using System;
using System.IO;
using Xunit;

namespace SolmeRio.Tests
{
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

        public void Dispose()
        {
            // File.Delete does not throw when a test never created the file.
            File.Delete(path);
        }

        [Fact]
        public void UrlWrittenToNewFileIsReadBack()
        {
            IniFile.WriteIniFile(path, "Info", "Url", "https://driverhub.example");

            Assert.Equal("https://driverhub.example", IniFile.ReadIniFile(path, "Info", "Url"));
        }

        [Fact]
        public void ExistingKeyIsReplacedAndOtherLinesStay()
        {
            // Section and key differ in case from the call, and the key has spaces around '=', so
            // both matches must ignore them; the replaced line takes the caller's spelling.
            File.WriteAllLines(path, new[] { "[Other]", "Url=keep", "[info]", "url = old", "Lang=de" });

            IniFile.WriteIniFile(path, "Info", "Url", "https://new.example");

            Assert.Equal(new[] { "[Other]", "Url=keep", "[info]", "Url=https://new.example", "Lang=de" }, File.ReadAllLines(path));
            Assert.Equal("https://new.example", IniFile.ReadIniFile(path, "INFO", "URL"));
        }

        [Fact]
        public void NewKeyGoesIntoItsOwnSection()
        {
            // The key must land after Lang=de, the last non-blank line of Info, so the blank line
            // still separates Info from Other.
            File.WriteAllLines(path, new[] { "[Info]", "Lang=de", "", "[Other]", "Url=keep" });

            IniFile.WriteIniFile(path, "Info", "Url", "https://new.example");

            Assert.Equal(new[] { "[Info]", "Lang=de", "Url=https://new.example", "", "[Other]", "Url=keep" }, File.ReadAllLines(path));
        }

        [Fact]
        public void MissingFileSectionOrKeyGivesEmpty()
        {
            Assert.Equal("", IniFile.ReadIniFile(path, "Info", "Url"));

            // Url exists only under Other, so reading it from Info must not cross sections.
            File.WriteAllLines(path, new[] { "[Other]", "Url=elsewhere", "[Info]", "Lang=de" });

            Assert.Equal("", IniFile.ReadIniFile(path, "Info", "Url"));
            Assert.Equal("", IniFile.ReadIniFile(path, "Missing", "Lang"));
        }
    }
}

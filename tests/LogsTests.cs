/*
 * Checks that the shared logger writes a message to its log file while enabled and drops one while
 * disabled. Afterwards it deletes every file whose path starts with the logger's temp path plus
 * the process name.
 */
using LogsSpace;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace SolmeRio.Tests
{
    public class LogsTests
    {
        // On Linux the logger's backslash-joined path is one file name in the folder before the
        // first backslash, so the files are found by that prefix.
        private static string[] LogFiles(string prefix)
        {
            // Files are listed from the prefix's folder and kept only when their full path begins
            // with the prefix.
            return Directory.GetFiles(Path.GetDirectoryName(prefix)).Where(f => f.StartsWith(prefix)).ToArray();
        }

        [Fact]
        public void MessageReachesTheLogFileOnlyWhileEnabled()
        {
            logs logger = logs.Instance;
            // Log file paths begin with this prefix, so the test finds them without knowing the
            // full name.
            string prefix = logger.GetTempPath() + Process.GetCurrentProcess().ProcessName;
            try
            {
                logger.setLoggerEnabled(true);
                logger.log("written while enabled");
                logger.setLoggerEnabled(false);
                logger.log("dropped while disabled");

                // Only .log files are read and their text joined, so the check holds whichever of
                // them received the message.
                string text = string.Concat(LogFiles(prefix).Where(f => f.EndsWith(".log")).Select(File.ReadAllText));
                Assert.Contains("written while enabled", text);
                Assert.DoesNotContain("dropped while disabled", text);
            }
            finally
            {
                // Runs even when an assertion fails, so no log files are left behind for later
                // runs.
                foreach (string file in LogFiles(prefix))
                {
                    File.Delete(file);
                }
            }
        }
    }
}

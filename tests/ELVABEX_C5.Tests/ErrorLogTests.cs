/*
 * Checks that ErrorLog.Log appends lines of the form "yyyy-MM-dd HH:mm:ss message" to ErrorLog.txt
 * in call order, with toTrace set or not.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LogHandler;
using Xunit;

namespace ELVABEX_C5.Tests
{
    [Collection("Shared singletons")]
    public class ErrorLogTests
    {
        [Fact]
        public void LogAppendsTimestampedLines()
        {
            // GUIDs make each message unique, so lines left in the log file by earlier runs cannot
            // match.
            string first = "ErrorLogTests " + Guid.NewGuid();
            string second = "ErrorLogTests " + Guid.NewGuid();

            ErrorLog.Instance.Log(first, false);
            ErrorLog.Instance.Log(second);

            string[] lines = File.ReadAllLines(ErrorLog.Instance.LogPath + "ErrorLog.txt");
            int firstIndex = Array.FindIndex(lines, l => l.EndsWith(" " + first));
            Assert.True(firstIndex >= 0);
            Assert.Matches(new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} " + first + "$"), lines[firstIndex]);
            // Other lines may sit between the two, so the check takes the next line after the
            // first that carries the test's prefix.
            Assert.EndsWith(" " + second, lines.Skip(firstIndex + 1).First(l => l.Contains("ErrorLogTests")));
        }
    }
}

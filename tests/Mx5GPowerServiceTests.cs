/*
 * Drives the power service's protected OnStart through a subclass against a fresh Board folder.
 * The tests check the board's power0 file, the last line of the daily log beside the test binary,
 * and entries in a Mono local event log. Logger and WindowsEventLogger are also tested directly.
 * xUnit builds a new instance for every test, so each test gets its own board and scratch path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Mx5GPowerService;
using Xunit;

namespace Tests
{
    /// <summary>
    /// OnStart is protected, so this subclass exposes it to the tests.
    /// </summary>
    class PowerService : Mx5GPowerService.Mx5GPowerService
    {
        public void Start() { OnStart(new string[0]); }
    }

    public class Mx5GPowerServiceTests
    {
        readonly Board board = new Board();
        readonly string scratch = Path.Combine(Path.GetTempPath(), "power-" + Guid.NewGuid().ToString("N"));

        public Mx5GPowerServiceTests()
        {
            // The local: setting points Mono's EventLog at a folder under this test's scratch
            // path, so each test reads only its own entries.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(scratch, "eventlog"));
        }

        static string DailyLog(string dir)
        {
            // The layout is <dir>/yyyy/MM/yyyy-MM-dd.txt, taken from the local clock.
            return Path.Combine(dir, DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("MM"), DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
        }

        static EventLogEntry[] Entries(string log)
        {
            return new EventLog(log).Entries.Cast<EventLogEntry>().ToArray();
        }

        [Theory]
        [InlineData("0", "returned 0", EventLogEntryType.Information)]
        [InlineData(null, "returned -1", EventLogEntryType.Error)] // power0 is a folder, which can't be written
        public void StartSwitchesThePowerOnAndLogsTheResult(string power, string result, EventLogEntryType type)
        {
            if (power == null)
                Directory.CreateDirectory(Path.Combine(board.Dir, "power0"));
            else
                board["power0"] = power;
            new PowerService().Start();

            Assert.Equal(power == null ? null : "1", board["power0"]);
            // The result line is written after the model line, so it is the last line.
            Assert.Contains("SetPowerStatus(0, 1) " + result, File.ReadAllLines(DailyLog(AppDomain.CurrentDomain.BaseDirectory)).Last());
            // Single holds because only the SetPowerStatus branch writes an event.
            EventLogEntry entry = Entries("Application").Single();
            Assert.Equal("Mx5GPowerService", entry.Source);
            Assert.Equal(type, entry.EntryType);
            Assert.Contains(result, entry.Message);
        }

        [Fact]
        public void StartLeavesThePowerThatIsOnAlone()
        {
            board["power0"] = "1";
            new PowerService().Start();
            // With power already at 1 the branch is skipped, so the model line from the copied
            // board files stays last.
            Assert.EndsWith("Model BOARD-X1, serial number SN0001", File.ReadAllLines(DailyLog(AppDomain.CurrentDomain.BaseDirectory)).Last());
            Assert.Empty(Entries("Application"));
        }

        [Fact]
        public void LoggerAppendsTimestampedUnicodeLinesWhereItIsPointed()
        {
            Directory.CreateDirectory(scratch);
            // The daily log is expected relative to the current directory, so moving there places
            // it under scratch.
            Directory.SetCurrentDirectory(scratch);
            var logger = new Logger();
            logger.LogEvent("{0} + {1}", 1, 2);

            byte[] bytes = File.ReadAllBytes(DailyLog(scratch));
            // 0xFF 0xFE is the UTF-16 little-endian byte order mark that Encoding.Unicode writes.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
            // The line is a date, a time, then the formatted "1 + 2", with "other" still uncreated
            // at this point.
            Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d 1 \+ 2\r?\n$", Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));

            string other = Path.Combine(scratch, "other", "log.txt");
            // After SetLogPath, lines go to this exact file, and its folder is created on the way.
            logger.SetLogPath(other);
            logger.LogEvent("moved");
            Assert.EndsWith(" moved" + Environment.NewLine, File.ReadAllText(other));
        }

        [Fact]
        public void EventLoggerWritesEntriesAndDeletesItsSource()
        {
            var eventLogger = new WindowsEventLogger("TestSource", "TestLog", 7);
            eventLogger.WriteToWindowsEvent("hello", EventLogEntryType.Warning);

            EventLogEntry entry = Entries("TestLog").Single();
            Assert.Equal("TestSource", entry.Source);
            Assert.Equal("hello", entry.Message);
            Assert.Equal(EventLogEntryType.Warning, entry.EntryType);
            // 7 is the id given to the constructor and surfaces as InstanceId.
            Assert.Equal(7, entry.InstanceId);

            eventLogger.DeleteEventLogger("TestSource");
            Assert.False(EventLog.SourceExists("TestSource"));
        }
    }
}

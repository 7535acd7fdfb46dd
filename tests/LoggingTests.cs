/*
 * Exercises the logging library through XML configuration. A handler is built from logSink
 * elements, each of which names a sink class, optionally from another assembly, together with its
 * config. The tests cover the file, console and event log sinks, level, filter and formatter
 * settings, and file naming and rotation. They also cover dropping a sink that fails, the handler
 * taken from the config section, and forwarding of Trace output. Most tests log into a fresh
 * folder from TestData.NewFolder, so files from other tests or runs do not affect the asserts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.GZip;
using SolvoTro.Logging;
using Xunit;

namespace SolvoTro.Tests
{
    /// <summary>A sink in another assembly that fails for good on its first record.</summary>
    public class ThrowingSink : BaseLogSink
    {
        /// <summary>
        /// The counter is static and shared across runs, so the test that uses it resets it to 0
        /// first.
        /// </summary>
        public static int Calls;

        public override void Log(LogRecord record)
        {
            Calls++;
            // SinkThatAsksToBeRemovedIsDroppedAndOthersGoOn logs two records and expects this to
            // run only once, so the true flag here is what gets the sink dropped.
            throw new InvalidLogSinkException("broken", true);
        }
    }

    public class NoSecretsFilter : ILogFilter
    {
        public bool Loggable(LogRecord record)
        {
            // Drops any record whose message contains "secret". It is loaded by type name, with an
            // assembly attribute, in LevelsCustomFiltersAndFormattersComeFromTypeNames.
            return !record.Message.Contains("secret");
        }
    }

    public class LoggingTests
    {
        private static string FileSink(string dir, string config)
        {
            // The extra config is appended after the path. For example, FileSink("d",
            // "<name>x.log</name>") gives a FileLogSink whose config is
            // <path>d</path><name>x.log</name>.
            return "<logSink><className>SolvoTro.Logging.FileLogSink</className><config><path>" + dir
                + "</path>" + config + "</config></logSink>";
        }

        private static LogHandler Handler(string sinks)
        {
            // Builds a standalone handler named h straight from XML. It is not registered with
            // LogManager, so LogManager.Log cannot reach it.
            return LogHandler.Configure(TestData.Xml("<logHandler name='h'>" + sinks + "</logHandler>"));
        }

        private static void Log(LogHandler handler, params string[] messages)
        {
            // Every message is logged at INFO, so a sink's level decides whether these calls are
            // written at all.
            foreach (string message in messages)
                handler.Log(Level.INFO, message);
        }

        /// <summary>
        /// Logs on a thread of its own, then collects its sink, so its file is closed as at the end of
        /// a process.
        /// </summary>
        private static void FirstRun(string sink)
        {
            // The handler is reachable only inside the lambda. Once Join returns, nothing refers
            // to it, so the collection that follows can finalize its sink.
            System.Threading.Thread run = new System.Threading.Thread(() => Log(Handler(sink), "first run"));
            run.Start();
            run.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void ConfigSectionConfiguresOnceAndLogsByHandlerName()
        {
            // Fresh GUIDs keep the asserts from passing on text left in logs/config-0.log by
            // earlier runs, since that file is not in a fresh folder.
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            LogHandler handler = LogManager.Instance.GetHandler("config");
            Assert.NotNull(handler);

            LogManager.Log("config", Level.INFO, first);
            LogManager.Log("config", Level.INFO, second);

            // Getting the config handler again returns the same object, so the config section is
            // read only once.
            Assert.Same(handler, LogManager.Instance.GetHandler("config"));
            string text = File.ReadAllText(Path.Combine("logs", "config-0.log"));
            Assert.Contains(first, text);
            Assert.Contains(second, text);
        }

        [Fact]
        public void ManagerConfiguresHandlersAndCanLogByName()
        {
            string dir = TestData.NewFolder();
            // The g1 sink takes info and higher, which the CanLog checks below confirm: INFO is
            // true and DEBUG is false.
            LogManager.Configure(TestData.Xml("<logging><logHandler name='g1'>"
                + FileSink(dir, "<level>info</level><name>g1.log</name>") + "</logHandler></logging>"));

            Assert.True(LogManager.CanLog("g1", Level.INFO));
            Assert.False(LogManager.CanLog("g1", Level.DEBUG));
            // An unknown handler name gives false. Logging to it writes nothing and does not
            // throw.
            Assert.False(LogManager.CanLog("unknown", Level.ERROR));
            LogManager.Log("g1", Level.INFO, "kept");
            LogManager.Log("g1", Level.DEBUG, "dropped");
            LogManager.Log("unknown", Level.ERROR, "nowhere");

            string text = File.ReadAllText(Path.Combine(dir, "g1.log"));
            Assert.Contains("kept", text);
            Assert.DoesNotContain("dropped", text);
            // A logHandler without a name, and a logSink without a className, are both refused
            // with XmlException.
            Assert.Throws<XmlException>(() => LogManager.Configure(TestData.Xml("<logging><logHandler/></logging>")));
            Assert.Throws<XmlException>(() => Handler("<logSink><config/></logSink>"));

            StringWriter traced = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(traced);
            Trace.Listeners.Add(listener);
            try
            {
                // A class name that cannot be loaded does not throw. The handler is built with no
                // working sink, so it cannot log even at ERROR, and the failure is reported only
                // through Trace.
                Assert.False(Handler("<logSink><className>SolvoTro.Logging.NoSuchSink</className></logSink>").CanLog(Level.ERROR));
            }
            finally
            {
                // The listener is removed in finally so it does not keep capturing Trace output in
                // later tests.
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("Failed to create log sink SolvoTro.Logging.NoSuchSink", traced.ToString());
        }

        [Fact]
        public void LevelsCustomFiltersAndFormattersComeFromTypeNames()
        {
            string dir = TestData.NewFolder();
            // Two file sinks share the handler. g2.log has a numeric level, the secret filter and
            // a date formatter; warn.log has the level name warn and none of these.
            LogHandler handler = Handler(FileSink(dir, "<name>g2.log</name><level>15</level>"
                + "<filter assembly='SolvoTro.Tests'>SolvoTro.Tests.NoSecretsFilter</filter>"
                + "<formatter>SolvoTro.Logging.DateTimeLogFormatter</formatter>")
                + FileSink(dir, "<name>warn.log</name><level>warn</level>"));

            handler.Log(Level.INFO, "info");
            handler.Log(Level.WARNING, "a warning");
            handler.Log(Level.ERROR, "a secret");

            string[] lines = File.ReadAllLines(Path.Combine(dir, "g2.log"));
            // g2.log gets two lines, info and a warning. The secret message passes the level but
            // is dropped by the filter.
            Assert.Equal(2, lines.Length);
            // The formatter's output starts with "[" and today's short date and ends with "] "
            // before the message.
            Assert.StartsWith("[" + DateTime.Today.ToShortDateString(), lines[1]);
            Assert.EndsWith("] a warning", lines[1]);
            string warn = File.ReadAllText(Path.Combine(dir, "warn.log"));
            Assert.DoesNotContain("info", warn);
            // warn.log has no filter, so it keeps the ERROR message that g2.log dropped, and its
            // level keeps out INFO.
            Assert.Contains("a secret", warn);
            // A level name the sink does not know is refused with XmlException.
            Assert.Throws<XmlException>(() => new ConsoleLogSink().Configure(TestData.Xml("<config><level>loud</level></config>")));
        }

        [Fact]
        public void ConsoleSinkWritesToStdoutOrStderr()
        {
            StringWriter stdout = new StringWriter(), stderr = new StringWriter();
            TextWriter oldOut = Console.Out, oldErr = Console.Error;
            Console.SetOut(stdout);
            // The console writers are swapped for StringWriters so the test can read what each
            // sink wrote, and they are restored in finally.
            Console.SetError(stderr);
            try
            {
                Log(Handler("<logSink><className>SolvoTro.Logging.ConsoleLogSink</className><config><useStdErr>True</useStdErr></config></logSink>"), "to stderr");
                // useStdErr set to True goes to stderr, while an empty useStdErr goes to stdout.
                // Each message is written bare with only a newline, because no formatter is
                // configured.
                Log(Handler("<logSink><className>SolvoTro.Logging.ConsoleLogSink</className><config><useStdErr/></config></logSink>"), "to stdout");
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldErr);
            }
            Assert.Equal("to stdout" + Environment.NewLine, stdout.ToString());
            Assert.Equal("to stderr" + Environment.NewLine, stderr.ToString());
        }

        [Fact]
        public void FileSinkExpandsTheNameAndAppendsFromTheFirstIndex()
        {
            string dir = TestData.NewFolder();
            // Each placeholder is expanded from the current time, as the expected name below
            // spells out.
            string sink = FileSink(dir, "<name>app-%y-%m-%d-%j-%D-%u.log</name>");
            FirstRun(sink);
            Log(Handler(sink), "second run");

            DateTime now = DateTime.Now;
            // %y, %m and %d give the four-digit year and two-digit month and day, and %D gives all
            // three run together. %j gives the day of year padded to at least two digits: day 7
            // gives 07 and day 123 stays 123. %u gives index 0.
            string name = String.Format("app-{0:yyyy}-{0:MM}-{0:dd}-{1:00}-{0:yyyyMMdd}-0.log", now, now.DayOfYear);
            // Exactly one file exists, so the second run appended to index 0 rather than starting
            // a new file.
            Assert.Equal(new string[] { name }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName));
            string text = File.ReadAllText(Path.Combine(dir, name));
            Assert.Contains("first run", text);
            Assert.Contains("second run", text);
        }

        [Fact]
        public void FileSinkRotatesOnStartup()
        {
            string dir = TestData.NewFolder();
            // With startup set, each new sink rotates before it writes.
            string sink = FileSink(dir, "<name>app-%u.log</name><startup>true</startup>");
            FirstRun(sink);
            Log(Handler(sink), "second run");

            Assert.Contains("first run", File.ReadAllText(Path.Combine(dir, "app-0.log")));
            // After the second run rotates, the first run stays in app-0.log and app-1.log holds
            // only the second run.
            Assert.DoesNotContain("first run", File.ReadAllText(Path.Combine(dir, "app-1.log")));
        }

        [Fact]
        public void FileSinkRotatesBySizeWithinMaxFilesAndCompresses()
        {
            string dir = TestData.NewFolder();
            // A 60-byte limit is exceeded within a few of these short messages, and maxLog 2
            // allows only two indexes.
            Log(Handler(FileSink(dir, "<name>app-%u.log</name><maxSize>60</maxSize><maxLog>2</maxLog><compress>true</compress>")),
                "message one", "message two", "message three", "message four", "message five", "message six");

            string[] files = Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName);
            Array.Sort(files);
            // Only indexes 0 and 1 exist, each with a compressed copy next to it. No index 2
            // appears, however many rotations happened.
            Assert.Equal(new string[] { "app-0.log", "app-0.log.gz", "app-1.log", "app-1.log.gz" }, files);
            // The newest message ends up in app-0.log.
            Assert.Contains("message six", File.ReadAllText(Path.Combine(dir, "app-0.log")));
            // The compressed file is read back through GZipInputStream and contains the marker
            // line written when the size limit triggered rotation.
            using (StreamReader gz = new StreamReader(new GZipInputStream(File.OpenRead(Path.Combine(dir, "app-1.log.gz")))))
                Assert.Contains("[Log size limit reached", gz.ReadToEnd());
        }

        [Fact]
        public void FileSinkRotatesDailyWhenTheMonthChanges()
        {
            string dir = TestData.NewFolder();
            string old = Path.Combine(dir, "app-0.log");
            File.WriteAllText(old, "last month" + Environment.NewLine);
            // Both the write time and the creation time are set back a month, so the file looks as
            // if it was written last month.
            File.SetLastWriteTime(old, DateTime.Now.AddMonths(-1));
            File.SetCreationTime(old, DateTime.Now.AddMonths(-1));

            Log(Handler(FileSink(dir, "<name>app-%u.log</name><daily>true</daily>")), "today");

            // The old file receives a daily rotation marker, and the new record goes to index 1.
            Assert.Contains("[Log daily rotation", File.ReadAllText(old));
            Assert.Contains("today", File.ReadAllText(Path.Combine(dir, "app-1.log")));
        }

        [Fact]
        public void EventLogSinkWritesUnderItsSource()
        {
            // Event logs keep entries across runs, so a GUID makes the message unique to this run.
            string message = "event " + Guid.NewGuid();
            Log(Handler("<logSink><className>SolvoTro.Logging.EventLogSink</className><config>"
                + "<eventSource>SolvoTroTests</eventSource><logName>SolvoTroTestLog</logName></config></logSink>"), message);

            EventLogEntry found = null;
            foreach (EventLogEntry entry in new EventLog("SolvoTroTestLog").Entries)
                if (entry.Message.Contains(message))
                    found = entry;
            Assert.NotNull(found);
            Assert.Equal("SolvoTroTests", found.Source);
            // Without an eventSource the sink throws ArgumentNullException, not the XmlException
            // raised for other bad config.
            Assert.Throws<ArgumentNullException>(() => new EventLogSink().Configure(TestData.Xml("<config><logName>x</logName></config>")));
        }

        [Fact]
        public void SinkThatAsksToBeRemovedIsDroppedAndOthersGoOn()
        {
            string dir = TestData.NewFolder();
            // The counter is static, so it is reset here to count only this test's calls.
            ThrowingSink.Calls = 0;
            LogHandler handler = Handler("<logSink><className assembly='SolvoTro.Tests'>SolvoTro.Tests.ThrowingSink</className></logSink>"
                + FileSink(dir, "<name>g6.log</name>"));

            Log(handler, "one", "two");

            // One call for two records shows the failing sink was dropped after the first, while
            // the file sink still received both.
            Assert.Equal(1, ThrowingSink.Calls);
            string text = File.ReadAllText(Path.Combine(dir, "g6.log"));
            Assert.Contains("one", text);
            Assert.Contains("two", text);
        }

        [Fact]
        public void TraceListenerForwardsToItsHandler()
        {
            string dir = TestData.NewFolder();
            LogManager.Configure(TestData.Xml("<logging><logHandler name='g7'>" + FileSink(dir, "<name>g7.log</name>") + "</logHandler></logging>"));
            SimpleTraceListener listener = new SimpleTraceListener("g7");
            Trace.Listeners.Add(listener);
            try
            {
                // Trace output reaches the g7 handler by name through the listener and is written
                // to g7.log.
                Trace.WriteLine("traced line");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("traced line", File.ReadAllText(Path.Combine(dir, "g7.log")));
        }
    }
}

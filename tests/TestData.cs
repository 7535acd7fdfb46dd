using System;
using System.IO;
using System.Xml;
using Xunit;

// Console, Trace and the config-file logging are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolvoTro.Tests
{
    static class TestData
    {
        public static XmlElement Xml(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            return doc.DocumentElement;
        }

        /// <summary>A new empty folder for one test's files.</summary>
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "solvotro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string DataFile(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(TestData).Assembly.Location), "data", name);
        }
    }
}

/*
 * Helpers shared by the tests: they parse XML text, create private temporary folders, load dump
 * files through DumpFileParser, and reach non-public fields and methods of forms by reflection. A
 * status listener records every call made to it as a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using SchemaExplorer.ACORD;
using SchemaExplorer.Model;
using SolvoTro.Util;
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
            // A GUID-named folder under the temp directory keeps tests from sharing files; nothing
            // here deletes it.
            string dir = Path.Combine(Path.GetTempPath(), "solvotro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Loads a dump file as MainWindow does, with a listener that records what it is told.</summary>
        public static AcordSchema Load(string path, StatusRecorder listener)
        {
            DumpFileParser parser = new DumpFileParser();
            parser.FileName = path;
            parser.StatusListener = listener;
            parser.Parse();
            return parser.Schema;
        }

        public static T Field<T>(object owner, string name)
        {
            // Only instance non-public fields declared on the runtime type are found. A public
            // field or one private to a base class makes GetField return null, and the call then
            // throws NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            // Methods are looked up by name alone, so an overloaded name throws
            // AmbiguousMatchException. Exceptions thrown by the called method arrive wrapped in
            // TargetInvocationException.
            return owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).Invoke(owner, args);
        }

        public static string DataFile(string name)
        {
            // Data files must be copied into a data folder beside the test binaries.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }
    }

    public class StatusRecorder : IStatusListener
    {
        /// <summary>
        /// Each entry is the kind of call and its message; the category is dropped.
        /// </summary>
        public List<string> Calls = new List<string>();

        public void StatusStarted(string category, string message) { Calls.Add("started: " + message); }
        public void StatusUpdate(string category, string message) { Calls.Add("update: " + message); }
        public void StatusStopped(string category, string message) { Calls.Add("stopped: " + message); }
    }
}

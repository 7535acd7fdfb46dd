/*
 * Loads an ACORD dump file into an XmlDocument, works out its version from the DOCTYPE, and picks
 * the parser class named in the application settings for that version, which then fills a new
 * AcordSchema. Progress goes to the optional status listener, and Schema is set only when the
 * whole load succeeds.
 */
using System;
using System.IO;
using System.Xml;
using System.Configuration;

using SolvoTro.Util;
using SolvoTro.Util.Xml;

using SchemaExplorer.Model;
using SchemaExplorer.Data;

namespace SchemaExplorer.ACORD {
	/// <summary>
	/// Loads an ACORD XML dump file with the parser configured for its version.
	/// </summary>
	public class DumpFileParser : AbstractBaseParser {
		/// <summary>
		/// Subscribes to the document's NodeInserted event so that each node added during loading
		/// sends a progress update; the event handler keeps the proxy alive, so the created
		/// instance does not need to be stored.
		/// </summary>
		internal class XmlEventProxy {
			IStatusListener _listener;
			public XmlEventProxy(XmlDocument doc, IStatusListener listener) {
				doc.NodeInserted += new XmlNodeChangedEventHandler(XmlNodeInserted);
				_listener = listener;
			}
			public void XmlNodeInserted(object sender, XmlNodeChangedEventArgs args) {
				_listener.StatusUpdate("ACORD","Reading specification file");
			}

		}
		public DumpFileParser() {
		}

		public override void Parse() {
			AcordSchema schema = new AcordSchema();
			XmlDocument doc = new XmlDocument();

			if (StatusListener != null) StatusListener.StatusStarted("ACORD", "Reading specification file");

			if (StatusListener != null) new XmlEventProxy(doc, StatusListener);

			// With no resolver, the DTD named in the DOCTYPE is not fetched, but DocumentType and
			// its SystemId are still read.
			doc.XmlResolver = null;
			doc.Load(FileName);

			if (StatusListener != null) StatusListener.StatusUpdate("ACORD", "Internalizing specification");

			if ( doc.DocumentType == null ) {
				if (StatusListener != null) StatusListener.StatusUpdate("ACORD","Non-ACORD Dump File");
				throw new XmlException("None ACORD-XML dump file.");
			}

			string version = doc.DocumentType.SystemId;
			string parserClass = null;

			// With no system ID, the root's version attribute picks the key
			// ACORD.v{version}.Parser; otherwise the last path segment is used, so "dtd/v113/"
			// becomes "v113" and the key "Parser.v113".
			if ( version == null ) {
				XmlNodeList nodes = doc.SelectNodes("ACORD-XML-DOC");
				if ( nodes.Count == 0 ) {
					throw new XmlException("Missing ACORD-XML-DOC root element.");
				}
				XmlElement docVersion = nodes[0] as XmlElement;
				version = docVersion.GetAttribute("version");
				parserClass = ConfigurationSettings.AppSettings["ACORD.v"+version+".Parser"];
			} else {
				if ( version.IndexOf('/') > -1 ) {
					if ( version.EndsWith("/") ) {
						version = version.Substring(0,version.Length - 1);
					}
					version = version.Substring(version.LastIndexOf('/')+1);
				}
				if ( version.IndexOf('\\') > -1 ) {
					if ( version.EndsWith("\\") ) {
						version = version.Substring(0,version.Length - 1);
					}
					version = version.Substring(version.LastIndexOf('\\')+1);
				}
				parserClass = ConfigurationSettings.AppSettings["Parser."+version];
			}

			if ( parserClass == null ) {
				throw new XmlException("DumpFile parser does not support system: "+version,null);
			}

			try {

				// Any failure here is printed and reported as a configuration error: an unknown
				// type name, a class that does not implement IDumpFileParser, or an error raised
				// by Load itself.
				Type cls = System.Type.GetType(parserClass);
				IDumpFileParser parser = (IDumpFileParser) Activator.CreateInstance(cls);
				parser.Load(schema,doc,StatusListener);
			} catch(Exception e) {
				Console.WriteLine(e.ToString());
				throw new XmlException("Application is not configured for dump file version "+version,null);
			}
			if ( StatusListener != null ) 
				StatusListener.StatusStopped("ACORD", "Completed XML load");

			Schema = schema;
		}
	}
}

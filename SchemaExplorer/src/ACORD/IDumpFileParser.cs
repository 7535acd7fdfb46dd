using System.Xml;
using SolvoTro.Util;
using SchemaExplorer.Model;

namespace SchemaExplorer.ACORD {
	/// <summary>
	/// Reads one version of the dump file format from a loaded document into the schema.
	/// </summary>
	public interface IDumpFileParser {
		void Load(AcordSchema schema, XmlDocument doc, IStatusListener listener);
	}
}

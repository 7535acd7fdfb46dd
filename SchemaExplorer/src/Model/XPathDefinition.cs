/*
 * Models an XPath as an ordered list of steps, each a tag with an optional XPathAxis filter of
 * attribute values and element values, and renders it as a path string. XPathAxis keeps attributes
 * by name, and keeps elements in two maps, path to tag and tag to value, guarded by locks on the
 * maps.
 */
using System;
using System.Collections;
using System.Text;
using SolvoTro.Util.Xml;

namespace SchemaExplorer.Model {
	public class XPathDefinition : System.Collections.Generic.List<XPathElement> {

		/// <summary>
		/// Each step adds "/" and the tag name, then a predicate with attribute tests first and
		/// element tests after, joined by " and ". For example, tags Root and Item, with attribute
		/// id='x' and path Code='5' on Item, give "/Root/Item[id='x' and Code='5']".
		/// </summary>
		public override string ToString() {
			StringBuilder result = new StringBuilder();
			foreach ( XPathElement elem in this ) {
				AcordTag tag = elem.Tag;
				result.Append('/');
				result.Append(tag.Name);
				XPathAxis filter = elem.Axis;
				if ( filter != null && filter.Count > 0 ) {
					string sep = "[";
					foreach(object attrName in filter.Attributes) {
						if ( attrName == null ) continue;
						string attrValue = filter.GetAttributeValue((string)attrName);
						if ( attrValue == null ) continue;
						result.Append(sep);
						result.Append(attrName);
						result.Append('=');
						result.Append('\'');
						result.Append(attrValue);
						result.Append('\'');
						sep = " and ";
					}
					foreach(string path in filter.Paths) {
						string eltValue = filter.GetElementValue(path);
						if ( eltValue == null ) continue;
						result.Append(sep);
						result.Append(path);
						result.Append('=');
						result.Append('\'');
						result.Append(eltValue);
						result.Append('\'');
						sep = " and ";
					}
					// The bracket closes only when at least one test was written; if every value
					// was null, nothing is emitted, not even "[".
					if ( sep.Equals(" and ") ) {
						result.Append(']');
					}
				}
			}
			return result.ToString();
		}
	}
	public class XPathAxis {
		private Hashtable _attributes = new Hashtable();
		private Hashtable _elements = new Hashtable();
		/// <summary>
		/// Values are stored per tag, not per path, so two paths set to the same tag share one
		/// value, and Count may be lower than the number of paths.
		/// </summary>
		private Hashtable _paths = new Hashtable();

		public XPathAxis() {
		}
		public ICollection Attributes {
			get {
				return _attributes.Keys;
			}
		}
		public ICollection Elements {
			get {
				return _paths.Keys;
			}
		}
		public int Count {
			get {
				return _attributes.Count + _elements.Count;
			}
		}
		public string GetAttributeValue(string name) {
			return (string) _attributes[name];
		}

		public void RemoveAttributeValue(string name) {
			lock(_attributes.SyncRoot) {
				_attributes.Remove(name);
			}
		}
		public void SetAttributeValue(string name, string val) {
			lock(_attributes.SyncRoot) {
				_attributes[name] = val;
			}
		}

		public bool HasElement(string path) {
			lock (_paths.SyncRoot) {
				return _paths.ContainsKey(path);
			}
		}

		/// <summary>
		/// Removing a path also drops the value of its tag, so any other path mapped to that tag
		/// loses its value too.
		/// </summary>
		public void RemoveElementValue(string path) {
			lock(_paths.SyncRoot) {
				if ( GetPathTag(path) != null ) {
					_elements.Remove(GetPathTag(path));
					_paths.Remove(path);
				}
			}
		}

		public void SetElementValue(string path, AcordTag tag, string val) {
			lock(_paths.SyncRoot) {
				_paths[path] = tag;
				_elements[tag] = val;
			}
		}

		public string GetElementValue(AcordTag tag) {
			lock(_paths.SyncRoot) {
				return (string) _elements[tag];
			}
		}
		public string GetElementValue(string path) {
			lock(_paths.SyncRoot) {
				if ( GetPathTag(path) != null ) {
					return (string) _elements[GetPathTag(path)];
				}
			}
			return null;
		}

		public ICollection Paths {
			get {
				return _paths.Keys;
			}
		}

		public AcordTag GetPathTag(string path) {
			lock (_paths.SyncRoot) {
				return (AcordTag) _paths[path];
			}
		}
		/// <summary>
		/// Gives the same result as GetElementValue(path); the nested lock on the same object is
		/// reentrant.
		/// </summary>
		public string GetPathValue(string path) {
			lock (_paths.SyncRoot) {
				return GetElementValue(path);
			}
		}
	}
}

/*
 * Reads an ACORD XML dump document into an AcordSchema in four passes run by Load: tags, then tag
 * usages, then attribute definitions, then code lists. Tags must be read first, because the usage
 * pass looks up each usage ID and content ID among the loaded tags to link parent tags to child
 * tags. The tag and usage passes throw an XmlException when their section is empty, but missing
 * attribute or code list sections are skipped. Entries are stored by ID, so a repeated ID replaces
 * the earlier entry.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using SolvoTro.Util;
using SolvoTro.Util.Xml;
using SchemaExplorer.Model;

namespace SchemaExplorer.ACORD {
	public class Acord113DumpFileParser : IDumpFileParser {
		public Acord113DumpFileParser() {
		}
		private void ReadTagElements(AcordSchema schema, XmlDocument doc, IStatusListener listener) {
			// A document with no Tag entries under this path is rejected before anything is added
			// to the schema.
			XmlNodeList nodes = doc.SelectNodes("ACORD-XML-DOC/Tags/Tag");
			if ( nodes.Count == 0 ) {
				throw new XmlException("Document is not a valid ACORD XML Dump file.",null);
			}
			foreach ( XmlElement node in nodes ) {
				AcordTag t = new AcordTag();
				t.Name = PathUtils.GetElementValue(node,"TagName",null);
				XmlNodeList aDesc = node.SelectNodes("Desc");
				if ( aDesc.Count > 0 ) {
					StringWriter oDesc = new StringWriter();
					// A Tag with no Desc element keeps a null description; a Desc keeps its inner markup.
					aDesc[0].WriteContentTo(new XmlTextWriter(oDesc));
					t.Description = oDesc.ToString();
				}
				t.CodeListName = node.GetAttribute("codelistRef");
				t.Title = PathUtils.GetElementValue(node,"TagTitle",null);
				t.ID = node.GetAttribute("id");
				t.TagType = node.GetAttribute("type");
				t.Deprecated = node.GetAttribute("deprecated") == "Yes";
				t.Service = PathUtils.GetElementValue(node,"Service",null);
				t.Category = PathUtils.GetElementValue(node,"Category",null);
				// Reusing the nodes variable here does not disturb the outer loop, because its
				// enumerator was taken from the Tag list before the loop began.
				nodes = node.SelectNodes("DataInfo");
				// Only the first DataInfo counts, and its length is appended to the type: type
				// "string" with length "20" becomes "string[20]", while an empty length leaves the
				// type as it is.
				if ( nodes.Count > 0 ) {
					XmlElement data = (XmlElement) nodes[0];
					t.DataType = data.GetAttribute("type");
					string len = data.GetAttribute("length");
					if ( len != null && len.Length > 0) {
						t.DataType += "["+len+"]";
					}
				}

				nodes = node.SelectNodes("EntityName");
				if ( nodes.Count > 0 ) {
					t.Entity = ((XmlElement)nodes[0]).GetAttribute("entityRef");
				}

				nodes = node.SelectNodes("RevisionHistory/MRref");
				if ( nodes.Count > 0 ) {
					foreach ( XmlElement mrref  in nodes ) {
						if ( mrref.GetAttribute("ref") != null ) {
							t.AddRevisionHistory(mrref.GetAttribute("ref"));
						}
					}
				}
				schema.AddTag(t);

				if (listener != null) 
					listener.StatusUpdate("ACORD", "Loaded tag: "+t.Name);
			}
			// This second pass runs after every tag is in the schema, so forward references
			// resolve: each tag whose Entity ID names a loaded tag gets that tag added to it.
			foreach ( AcordTag tag in schema.Tags ) {
				if ( tag.Entity != null && schema.GetTag(tag.Entity) != null ) {
					tag.Add(schema.GetTag(tag.Entity));
				}
			}
		}
		private void ReadUsageElements(AcordSchema schema, XmlDocument doc, IStatusListener listener) {
			XmlNodeList nodes = doc.SelectNodes("ACORD-XML-DOC/Usages/TagUsage");
			// The whole file is rejected when no TagUsage exists; since this runs after
			// ReadTagElements, the tags are already in the schema.
			if ( nodes.Count == 0 ) {
				throw new XmlException("Document is not a valid ACORD XML Dump file.",null);
			}
			foreach ( XmlElement node in nodes ) {
				TagUsage u = new TagUsage();
				u.ID = node.GetAttribute("idref");
				// This may be null when the usage names an unknown tag; the usage is still built
				// and stored, and only the tag links below are skipped.
				AcordTag tParent = schema.GetTag(u.ID);
				nodes = node.SelectNodes("Attributes/Attribute");
				foreach ( XmlElement attr in nodes ) {
					string id = attr.GetAttribute("idref");
					string required = attr.GetAttribute("required");
					// GetAttribute returns an empty string when the flag is missing, so it reads as
					// not required.
					u.AddAttribute(id, required.ToLower().Equals("yes"));
				}

				// Nested Group elements are walked with a stack instead of recursion, so contents
				// from all group depths land in one flat list. Groups are popped in reverse
				// document order: with top groups A and B, B's contents come first, then B's
				// subgroups, then A's.
				Stack stk = new Stack();
				nodes = node.SelectNodes("Group");
				foreach ( XmlElement group in nodes ) {
					stk.Push(group);
				}
				while ( stk.Count > 0 ) {
					XmlElement group = stk.Pop() as XmlElement;
					nodes = group.SelectNodes("Content");
					foreach ( XmlElement content in nodes ) {
						TagContent c = new TagContent();
						c.Deprecated = content.GetAttribute("deprecated") == "yes";
						c.Echoed = content.GetAttribute("echoed") == "Yes";
						c.ID = content.GetAttribute("idref");
						c.LogicOper = content.GetAttribute("logicflag");
						c.Repeating = content.GetAttribute("repeating") == "Yes";
						c.Required = content.GetAttribute("required") == "Yes";
						c.SeeDescription = content.GetAttribute("seeDesc") == "Yes";
						nodes = content.SelectNodes("RevisionHistory/MRref");
						foreach ( XmlElement mrref  in nodes ) {
							if ( mrref.GetAttribute("ref") != null ) {
								c.AddRevisionHistory(mrref.GetAttribute("ref"));
							}
						}
						nodes = content.SelectNodes("SupplementalDesc");
						if ( nodes.Count > 0) {
							StringWriter oDesc = new StringWriter();
							nodes[0].WriteContentTo(new XmlTextWriter(oDesc));
							c.Description = oDesc.ToString();
						}
						u.AddContent(c);
						// This status message is sent once for each content entry, not once per
						// usage.
						if (listener != null) 
							listener.StatusUpdate("ACORD", "Loaded usage: "+u.ID);

						// The parent tag is linked to each child tag the content names, but only
						// when both IDs resolve to loaded tags.
						if ( tParent != null ) {
							AcordTag tChild = schema.GetTag(c.ID);
							if ( tChild != null ) {
								tParent.Add(tChild);
							}
						}
					}
					nodes = group.SelectNodes("Group");
					foreach ( XmlElement subGr in nodes ) {
						stk.Push(subGr);
					}
				}
				schema.AddUsage(u);
			}
		}
		private void ReadAttributes(AcordSchema schema, XmlDocument doc, IStatusListener listener) {
			XmlNodeList nodes = doc.SelectNodes("ACORD-XML-DOC/AttributesInfo/AttributeInfo");
			foreach ( XmlElement node in nodes ) {
				AttributeInfo info = new AttributeInfo();
				info.ID = node.GetAttribute("id");
				info.DataType = node.GetAttribute("type");
				// A missing flag reads as an empty string and so as not deprecated; "yes" in any
				// casing counts.
				info.Deprecated = node.GetAttribute("deprecated").ToLower().Equals("yes");
				info.Name = PathUtils.GetElementValue(node,"AttributeName",null);
				nodes = node.SelectNodes("Desc");
				if ( nodes.Count > 0 ) { 
					StringWriter oDesc = new StringWriter();
					nodes[0].WriteContentTo(new XmlTextWriter(oDesc)); 
					info.Description = oDesc.ToString();
				}

				schema.Attributes[info.ID] = info;
			}
		}
		private void ReadCodeLists(AcordSchema schema, XmlDocument doc, IStatusListener listener) {
			XmlNodeList nodes = doc.SelectNodes("ACORD-XML-DOC/CodeLists/CodeList");
			foreach ( XmlElement node in nodes ) {
				CodeList list = new CodeList();
				list.ID = node.GetAttribute("id");
				list.Name = PathUtils.GetElementValue(node,"CodeListName",null);
				// Codes without a Value element are skipped, and a code without Desc is stored
				// with a null description.
				nodes = node.SelectNodes("Codes/Code");
				foreach ( XmlElement code in nodes ) {
					string val = PathUtils.GetElementValue(code,"Value",null);
					if ( val != null ) {
						XmlNodeList dNodes = code.SelectNodes("Desc");
						string strDesc = null;
						if ( dNodes.Count > 0 ) { 
							StringWriter oDesc = new StringWriter();
							dNodes[0].WriteContentTo(new XmlTextWriter(oDesc)); 
							strDesc = oDesc.ToString();
						}
						// In this pass only the exact text "true" marks a code as deprecated.
						if ( code.GetAttribute("deprecated").Equals("true") ) {
							list.SetDeprecated(val,true);
						}

						list[val] = strDesc;
					}
				}

				schema.CodeLists[list.ID] = list;
			}
		}
		/// <summary>
		/// The passes run in the order they depend on; an exception from any pass ends the load and
		/// leaves whatever was already added in the schema.
		/// </summary>
		public void Load(AcordSchema schema, XmlDocument doc, IStatusListener listener) {
			ReadTagElements(schema,doc,listener);
			ReadUsageElements(schema,doc,listener);
			ReadAttributes(schema,doc,listener);
			ReadCodeLists(schema,doc,listener);
		}
	}
}

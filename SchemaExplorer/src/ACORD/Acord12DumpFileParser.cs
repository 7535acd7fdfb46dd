/*
 * Parses an ACORD XML dump document into an AcordSchema through Load, which runs four readers in a
 * fixed order: data types (with their code lists and content usage), tags, tag usages, then
 * attribute definitions. The readers share only the schema passed in, and later steps look up what
 * earlier ones stored. Usage parsing relies on every tag already being in the schema so it can
 * link parents and children. The data type, tag and usage readers each throw XmlException when
 * their top-level section is empty, which stops the load with the schema partly filled. Nested
 * content groups are walked with an explicit stack rather than by recursion.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;

using SolvoTro.Util;
using SolvoTro.Util.Xml;
using SchemaExplorer.Model;

namespace SchemaExplorer.ACORD
{
	public class Acord12DumpFileParser : IDumpFileParser
	{
		public Acord12DumpFileParser()
		{
		}

		/// <summary>
		/// Reads the codelist information from the specified data type element.
		/// The newly read codelist is added to the specified schema and returned.
		/// </summary>
		/// <param name="schema"></param>
		/// <param name="eDataType"></param>
		/// <param name="listener"></param>
		/// <returns></returns>
		private CodeList ReadCodeList(AcordSchema schema, XmlElement eDataType, IStatusListener listener)
		{
			// Builds the list from each Enumeration/Codes/Code under the data type; a Code whose
			// Value lookup yields null is skipped entirely, while one with no Desc child is stored
			// with a null description.
			CodeList list = new CodeList();
			list.ID = eDataType.GetAttribute("id");
			list.Name = PathUtils.GetElementValue(eDataType, "TypeName", null);

			XmlNodeList nodes = eDataType.SelectNodes("Enumeration/Codes/Code");

			foreach(XmlElement eCode in nodes)
			{	
				string strValue = PathUtils.GetElementValue(eCode, "Value", null);

				if(strValue != null)
				{
					// Get the description
					XmlNodeList descList = eCode.SelectNodes("Desc");

					string strDesc = null;

					if(descList.Count > 0)
					{
						StringWriter sw = new StringWriter();
						// WriteContentTo writes the Desc element's children but not the element
						// itself, so inline markup survives as XML text; e.g. <Desc>A
						// <b>B</b></Desc> gives "A <b>B</b>".
						descList[0].WriteContentTo(new XmlTextWriter(sw));

						strDesc = sw.ToString();
					}

					// Deprecated?
					if(eCode.GetAttribute("deprecated").Equals("true"))
					{
						// A code counts as deprecated only when the attribute is exactly "true";
						// "True" or "yes" leave it not deprecated.
						list.SetDeprecated(strValue, true);
					}

					list[strValue] = strDesc;
				}
			}

			// Registered under the data type's id, the same id the caller gives the DataType built
			// from this element.
			schema.CodeLists[list.ID] = list;

			return list;
		}

		/// <summary>
		/// Reads data types from the XMLDocument and adds them to the schema.
		/// </summary>
		/// <param name="schema"></param>
		/// <param name="doc"></param>
		private void ReadDataTypes(AcordSchema schema, XmlDocument doc, IStatusListener listener)
		{
			XmlNodeList nodes = doc.SelectNodes("ACORD-XML-DOC/DataTypes/DataType");
			
			// Zero DataType elements means the dump layout is absent; throwing here stops Load
			// before tags, usages or attributes are read.
			if(nodes.Count == 0)
			{
				// This is probably a VRD file
				throw new XmlException(
					"Document is not a valid ACORD XML Dump file.", null);
				
			}

			foreach(XmlElement eDataType in nodes)
			{
				DataType type = new DataType();
				type.ID = eDataType.GetAttribute("id");
				type.Name = PathUtils.GetElementValue(eDataType, "TypeName", null);
				type.Title = PathUtils.GetElementValue(eDataType, "TypeTitle", null);
				type.Description = PathUtils.GetElementValue(eDataType, "Desc", null);

				schema.AddDataType(type);

				XmlElement eSpec = null;

				// Only one of Enumeration, Extension or BaseClass is used, checked in that order;
				// when none is present eSpec stays null, and the type gets no base type, usage or
				// attributes.
				if(eDataType.SelectSingleNode("Enumeration") != null)
				{
					eSpec = (XmlElement) eDataType.SelectSingleNode("Enumeration");
					CodeList list = ReadCodeList(schema, eDataType, listener);
					
					if(eDataType.SelectSingleNode("Enumeration/BaseType") != null)
					{
						XmlElement eBase = (XmlElement) eDataType.SelectSingleNode("Enumeration/BaseType");
						type.BaseType = eBase.GetAttribute("type");
                    }

					type.Enumeration = list;
				}
				else if(eDataType.SelectSingleNode("Extension") != null)
				{
					eSpec = (XmlElement) eDataType.SelectSingleNode("Extension");

					if(eDataType.SelectSingleNode("Extension/BaseType") != null)
					{
						XmlElement eBase = (XmlElement) eDataType.SelectSingleNode("Extension/BaseType");
						type.BaseType = eBase.GetAttribute("type");
					}
				}
				else if(eDataType.SelectSingleNode("BaseClass") != null)
				{
					eSpec = (XmlElement) eDataType.SelectSingleNode("BaseClass");

					// Unlike the other two branches, BaseType is looked up relative to the
					// BaseClass element itself.
					if(eSpec.SelectSingleNode("BaseType") != null)
					{
						XmlElement eBase = (XmlElement) eSpec.SelectSingleNode("BaseType");
						type.BaseType = eBase.GetAttribute("type");
					}
				}

				if(eSpec != null)
				{
					// Get the usage
					XmlElement eGroup = (XmlElement) eSpec.SelectSingleNode("Group");

					if(eGroup != null)
					{
						TagUsage usage = new TagUsage();
						type.Usage = usage;

						// Depth-first walk over nested groups. With top-level groups A then B, B
						// is popped first: its contents are added, its inner groups are pushed and
						// handled, and only then A. Contents therefore reach the usage in this
						// order rather than document order.
						Stack subGroups = new Stack();

						// Get all the nested groups
						nodes = eSpec.SelectNodes("Group");
						// Reassigning nodes does not disturb the outer foreach over DataType
						// elements, which already holds its enumerator.
						foreach(XmlElement eSubGroup in nodes)
						{
							subGroups.Push(eSubGroup);
						}

						while(subGroups.Count > 0)
						{
							// Pop a group
							XmlElement eCurrentSubGroup = subGroups.Pop() as XmlElement;

							// Get the tag contents of this group
							nodes = eCurrentSubGroup.SelectNodes("Content");

							foreach(XmlElement eContent in nodes)
							{
								TagContent content = new TagContent();
								// Deprecated matches only lowercase "yes", while the other flags
								// match only "Yes"; any other spelling gives false.
								content.Deprecated = (eContent.GetAttribute("deprecated") == "yes");
								content.Echoed = (eContent.GetAttribute("echoed") == "Yes");
								content.ID = eContent.GetAttribute("idref");
								content.LogicOper = eContent.GetAttribute("logicflag");
								content.Repeating = (eContent.GetAttribute("repeating") == "Yes");
								content.Required = (eContent.GetAttribute("required") == "Yes");
								content.SeeDescription = (eContent.GetAttribute("seeDesc") == "Yes");
								
								nodes = eContent.SelectNodes("RevisionHistory/MRref");
								
								foreach(XmlElement eMRRef in nodes)
								{
									if(eMRRef.GetAttribute("ref") != null)
									{
										content.AddRevisionHistory(eMRRef.GetAttribute("ref"));
									}
								}

								nodes = eContent.SelectNodes("SupplementalDesc");

								if(nodes.Count > 0)
								{
									StringWriter sw = new StringWriter();
									nodes[0].WriteContentTo(new XmlTextWriter(sw));

									content.Description = sw.ToString();
								}

								type.Usage.AddContent(content);

								if(listener != null)
								{
									// Sent once per Content element, so a type whose groups hold
									// no Content reports nothing.
									listener.StatusUpdate("ACORD", "Loaded data type: " + type.ID);
								}
							}

							// Check the inner groups of this group
							nodes = eCurrentSubGroup.SelectNodes("Group");
							foreach(XmlElement eSubGroup in nodes)
							{
								subGroups.Push(eSubGroup);
							}

						}
					}
					
					// Get the attributes for this tag

					// A spec with attributes but no content group still needs a usage to hold them.
					if(type.Usage == null && eSpec.SelectSingleNode("Attributes/Attribute") != null)
					{
						type.Usage = new TagUsage();
					}

					// Usage exists here either because a Group was found or because attributes
					// alone caused one to be created above.
					if(type.Usage != null)
					{
						// Get all attributes for this tag
						nodes = eSpec.SelectNodes("Attributes/Attribute");

						foreach(XmlElement eAttr in nodes)
						{
							// ToLower makes the checks below case-insensitive, so "Yes" and "YES"
							// both count.
							string idref = eAttr.GetAttribute("idref");
							string required = eAttr.GetAttribute("required");
							string deprecated = eAttr.GetAttribute("deprecated");
						
							// A missing required or deprecated attribute gives an empty string,
							// which compares as not "yes".
							type.Usage.AddAttribute(idref, 
								required.ToLower().Equals("yes"),
								deprecated.ToLower().Equals("yes"));
						}
					}
				}

			}

		}

		/// <summary>
		/// Reads every Tag into an AcordTag and adds it to the schema, then links each tag to its
		/// entity only after the whole section is loaded, since an entity may appear later in the
		/// document than the tag naming it.
		/// </summary>
		private void ReadTagElements(AcordSchema schema, XmlDocument doc, IStatusListener listener)
		{
			XmlNodeList nodes = doc.SelectNodes("ACORD-XML-DOC/Tags/Tag");
			
			if(nodes.Count == 0)
			{
				// This is probably a VRD file
				throw new XmlException(
					"Document is not a valid ACORD XML Dump file.", null);
				
			}

			foreach(XmlElement eTag in nodes)
			{
				AcordTag tag = new AcordTag();

				tag.Name = PathUtils.GetElementValue(eTag, "TagName", null);


				XmlNodeList descNodes = eTag.SelectNodes("Desc");
				// A Tag with no Desc element keeps a null description.
				if(descNodes.Count > 0)
				{
					StringWriter sw = new StringWriter();
					descNodes[0].WriteContentTo(new XmlTextWriter(sw));
					tag.Description = sw.ToString();
				}

				// Missing attributes come back as empty strings; the CodeListName, DataType,
				// Service, Category and Entity setters turn blank values into null, while ID,
				// TagType and Title keep the empty string.
				tag.CodeListName = eTag.GetAttribute("codelistRef");
				tag.Title = PathUtils.GetElementValue(eTag, "TagTitle", null);
				tag.ID = eTag.GetAttribute("id");
				tag.TagType = eTag.GetAttribute("type");
				tag.Deprecated = (eTag.GetAttribute("deprecated") == "Yes");
				tag.Service = PathUtils.GetElementValue(eTag, "Service", null);
				tag.Category = PathUtils.GetElementValue(eTag, "Category", null);

				XmlElement eData = (XmlElement) eTag.SelectSingleNode("DataInfo");
				
				if(eData != null)
				{
					tag.DataType = eData.GetAttribute("type");
					string strLength = eData.GetAttribute("length");
					if(strLength != null && strLength.Length > 0)
					{
						// E.g. type "string" with length "32" gives "string[32]"; an empty length
						// leaves the bare type.
						tag.DataType = tag.DataType + "[" + strLength + "]";
					}
				}

				eData = (XmlElement) eTag.SelectSingleNode("DataTypeName");
				
				if(eData != null)
				{
					tag.DataTypeName = eData.GetAttribute("datatyperef");
				}

				eData = (XmlElement) eTag.SelectSingleNode("BaseClassName");
				if(eData != null)	// Override any value for DataTypeName. In structure tags, the DataTypeName
				{					// information is redundant.
					tag.DataTypeName = eData.GetAttribute("baseclassref");
				}

				eData = (XmlElement) eTag.SelectSingleNode("EntityName");
				
				if(eData != null)
				{
					tag.Entity = eData.GetAttribute("entityRef");
				}

				nodes = eTag.SelectNodes("RevisionHistory/MRref");
				if(nodes.Count > 0)
				{
					foreach(XmlElement eRev in nodes)
					{
						if(eRev.GetAttribute("ref") != null)
						{
							tag.AddRevisionHistory(eRev.GetAttribute("ref"));
						}
					}
				}

				schema.AddTag(tag);

				if(listener != null)
				{
					listener.StatusUpdate("ACORD", "Loaded tag: " + tag.Name);
				}
			}

			// Add children to the entity objects, after all tags have been loaded
			foreach(AcordTag tag in schema.Tags)
			{
				// A tag with a missing or blank entityRef has a null Entity and is skipped, as is
				// one whose entity is not found in the schema.
				if(tag.Entity != null && schema.GetTag(tag.Entity) != null)
				{
					tag.Add(schema.GetTag(tag.Entity));
				}
			}
		}

		/// <summary>
		/// Builds one TagUsage per Usages/TagUsage element and makes the used tag the parent of
		/// each content tag found in the schema; this needs ReadTagElements to have run first.
		/// </summary>
		private void ReadUsageElements(AcordSchema schema, XmlDocument doc, IStatusListener listener)
		{
			XmlNodeList nodes = doc.SelectNodes("ACORD-XML-DOC/Usages/TagUsage");
			
			if(nodes.Count == 0)
			{
				// This is probably a VRD file
				throw new XmlException(
					"Document is not a valid ACORD XML Dump file.", null);
				
			}

			foreach(XmlElement eTag in nodes)
			{
				TagUsage usage = new TagUsage();
				
				usage.ID = eTag.GetAttribute("idref");

				// parentTag may be null. The usage is still stored, but no parent/child links are
				// made for it.
				AcordTag parentTag = schema.GetTag(usage.ID);

				// Get attributes for this tag
				nodes = eTag.SelectNodes("Attributes/Attribute");

				// Usage attributes carry only the required flag, compared case-insensitively;
				// deprecation is not read here.
				foreach(XmlElement eAttr in nodes)
				{
					string idref = eAttr.GetAttribute("idref");
					string required = eAttr.GetAttribute("required");
					
					usage.AddAttribute(idref,
						required.ToLower().Equals("yes"));
				}

				Stack subGroups = new Stack();

				// Get all the nested groups
				nodes = eTag.SelectNodes("Group");
				foreach(XmlElement eSubGroup in nodes)
				{
					subGroups.Push(eSubGroup);
				}

				// Same stack walk as in ReadDataTypes, so contents arrive last group first.
				while(subGroups.Count > 0)
				{
					// Pop a group
					XmlElement eCurrentSubGroup = subGroups.Pop() as XmlElement;

					// Get the tag contents of this group
					nodes = eCurrentSubGroup.SelectNodes("Content");
				
					foreach(XmlElement eContent in nodes)
					{
						TagContent content = new TagContent();
						content.Deprecated = (eContent.GetAttribute("deprecated") == "yes");
						content.Echoed = (eContent.GetAttribute("echoed") == "Yes");
						content.ID = eContent.GetAttribute("idref");
						content.LogicOper = eContent.GetAttribute("logicflag");
						content.Repeating = (eContent.GetAttribute("repeating") == "Yes");
						content.Required = (eContent.GetAttribute("required") == "Yes");
						content.SeeDescription = (eContent.GetAttribute("seeDesc") == "Yes");
						
						nodes = eContent.SelectNodes("RevisionHistory/MRref");
						
						foreach(XmlElement eMRRef in nodes)
						{
							if(eMRRef.GetAttribute("ref") != null)
							{
								content.AddRevisionHistory(eMRRef.GetAttribute("ref"));
							}
						}

						nodes = eContent.SelectNodes("SupplementalDesc");

						if(nodes.Count > 0)
						{
							StringWriter sw = new StringWriter();
							nodes[0].WriteContentTo(new XmlTextWriter(sw));

							content.Description = sw.ToString();
						}

						usage.AddContent(content);

						if(listener != null)
						{
							listener.StatusUpdate("ACORD", "Loaded usage: " + usage.ID);
						}

						if(parentTag != null)
						{
							// If parentTag has TagType "Element" and childTag is not its entity,
							// Add throws InvalidOperationException, which ends the whole load.
							AcordTag childTag = schema.GetTag(content.ID);
							if(childTag != null)
							{
								parentTag.Add(childTag);
							}
						}
					}

					// Check the inner groups of this group
					nodes = eCurrentSubGroup.SelectNodes("Group");
					foreach(XmlElement eSubGroup in nodes)
					{
						subGroups.Push(eSubGroup);
					}

				}
								
				// Stored after all groups are walked, whether or not a matching tag was found.
				schema.AddUsage(usage);
			}
		}

		/// <summary>
		/// Unlike the other readers, this one does not throw on an empty section; the schema simply
		/// gets no attribute definitions.
		/// </summary>
		private void ReadAttributes(AcordSchema schema, XmlDocument doc, IStatusListener listener)
		{
			XmlNodeList nodes = doc.SelectNodes("ACORD-XML-DOC/AttributesInfo/AttributeInfo");

			foreach(XmlElement eAttr in nodes)
			{
				AttributeInfo attr = new AttributeInfo();

				attr.ID = eAttr.GetAttribute("id");
				attr.DataType = eAttr.GetAttribute("type");
				// A missing deprecated attribute gives "" and so false; any casing of "yes" gives
				// true.
				attr.Deprecated = eAttr.GetAttribute("deprecated").ToLower().Equals("yes");
				attr.Name = PathUtils.GetElementValue(eAttr, "AttributeName", null);

				XmlNodeList descNodes = eAttr.SelectNodes("Desc");
				
				if(descNodes.Count > 0)
				{
					StringWriter sw = new StringWriter();
					descNodes[0].WriteContentTo(new XmlTextWriter(sw));
					attr.Description = sw.ToString();
				}

				schema.Attributes[attr.ID] = attr;
			}
		}

		#region IDumpFileParser Members

		/// <summary>
		/// Tags must be read before usages because usage parsing looks tags up by ID to link them.
		/// </summary>
		public void Load(SchemaExplorer.Model.AcordSchema schema, System.Xml.XmlDocument doc, SolvoTro.Util.IStatusListener listener)
		{
			ReadDataTypes(schema, doc, listener);
			ReadTagElements(schema, doc, listener);
			ReadUsageElements(schema, doc, listener);
			ReadAttributes(schema, doc, listener);
		}

		#endregion
	}
}

using System;
using System.Collections;

namespace SchemaExplorer.Model
{
	/// <summary>
	/// Central model built by a dump file parser: tags, usages, attributes, code lists and data
	/// types, each keyed by ID.
	/// </summary>
	public class AcordSchema {
		private AcordTag _tagRoot;

		private Hashtable _hashTags = new Hashtable();
		private Hashtable _hashUsages = new Hashtable();
		private Hashtable _hashCodeLists = new Hashtable();
		private Hashtable _hashAttributes = new Hashtable();
		private Hashtable _hashDataTypes = new Hashtable();

		/// <summary>
		/// Constructor.
		/// </summary>
		public AcordSchema() {
		}

		public void AddDataType(DataType dt) {
			_hashDataTypes[dt.ID] = dt;
		}

		public DataType GetDataType(string name) {
			if (name == null)
				return null;
			return (DataType)_hashDataTypes[name];
		}

		public ICollection DataTypes {
			get {
				return _hashDataTypes.Values;
			}
		}
		
		public Hashtable Attributes {
			get {
				return _hashAttributes;
			}
		}
		public Hashtable CodeLists {
			get {
				return _hashCodeLists;
			}
		}
		public AcordTag RootTag {
			get {
				// The root is resolved lazily on first read and cached; an explicit set bypasses
				// the search.
				lock(this) {
					if (_tagRoot == null) {
						foreach (AcordTag tag in Tags) {
							// A tag typed DocumentRoot is preferred; otherwise the first
							// parentless tag is used, and since Hashtable order is unspecified
							// that choice can vary between runs.
							if (tag.TagType.Equals("DocumentRoot")) {
								_tagRoot = tag;
								break;
							}
						}
						if (_tagRoot == null) {
							foreach (AcordTag tag in Tags) {
								if (tag.CountParents == 0) {
									_tagRoot = tag;
									break;
								}
							}
						}
					}
					return _tagRoot;
				}
			}
			set {
				_tagRoot = value;
			}
		}


		public CodeList GetCodeList(string strId) {
			return (CodeList)_hashCodeLists[strId];
		}

		public AttributeInfo GetAttributeInfo(string strId) {
			return (AttributeInfo)_hashAttributes[strId];
		}

		public TagUsage GetUsage(string strId) {
			return (TagUsage)_hashUsages[strId];
		}

		/// <summary>
		/// Combines a tag's own usage with the full usage of its data type, own entries winning on
		/// duplicates. Returns null when neither exists.
		/// </summary>
		public TagUsage GetFullUsage(string strId) {
			TagUsage usage = GetUsage(strId);

			AcordTag tag = GetTag(strId);
			// GetTag returns null for an unknown ID, so strId must name a loaded tag.
			if (tag.DataTypeName != null) {
				DataType dt = GetDataType(tag.DataTypeName);
				TagUsage dtUsage = GetFullUsage(dt);
				if (dtUsage != null) {
					if (usage == null)
						usage = dtUsage;
					else 
						usage = usage.Merge(dtUsage);
				}
			}
			return usage;
		}

		/// <summary>
		/// Resolves a data type's usage including its base type chain and any contents that are
		/// themselves data types. A cycle among base types or content types would recurse without
		/// end.
		/// </summary>
		public TagUsage GetFullUsage(DataType dt) {
			if (dt == null)
				return null;

			TagUsage usage = dt.Usage;
			TagUsage result = null;

			if (dt.BaseType != null) {
				DataType dtParent = GetDataType(dt.BaseType);
				if (dtParent != null) {
					TagUsage fullParent = GetFullUsage(dtParent);
					if (fullParent != null) {
						if (usage == null)
							usage = fullParent;
						else 
							usage = usage.Merge(fullParent);
					}
				}
			}

			if (dt.Usage != null) {
				foreach (TagContent content in dt.Usage.Contents) {
					DataType dtContent = GetDataType(content.ID);
					if (dtContent != null) {
						TagUsage fullContent = GetFullUsage(dtContent);
						if (fullContent != null) {
							if (result == null)
								result = fullContent;
							else 
								result = result.Merge(fullContent);
						}
					}
				}
			}
			// The type's own usage, already merged with its base, wins over entries pulled in from
			// content types.
			if (usage != null && result != null)
				return usage.Merge(result);
			if (usage != null)
				return usage;
			return result;
		}

		/// <summary>
		/// Gets the IDs of the tag usages.
		/// </summary>
		public ICollection Usages {
			get {
				return _hashUsages.Keys;
			}
		}

		/// <summary>
		/// Gets a collection of AcordTag objects
		/// </summary>
		public ICollection Tags {
			get {
				return _hashTags.Values;
			}
		}
		public ICollection TagIds {
			get {
				return _hashTags.Keys;
			}
		}
		/// <summary>
		/// Retrieve a Tag from its ID.
		/// </summary>
		/// <param name="strId">Tag ID.</param>
		/// <returns>Returns an AcordTag object.</returns>
		public AcordTag GetTag(string strId) {
			return (AcordTag)_hashTags[strId];
		}

		/// <summary>
		/// Add an AcordTag to the collection. The Tag will be added by its ID.
		/// </summary>
		/// <param name="tag">AcordTag object to add.</param>
		public void AddTag(AcordTag tag) {
			_hashTags[tag.ID] = tag;
		}
		/// <summary>
		/// Add a tag usage to the collection. The Tag Usage will be added by its ID.
		/// </summary>
		/// <param name="tag">TagUsage object to add.</param>
		public void AddUsage(TagUsage tag) {
			_hashUsages[tag.ID] = tag;
		}
	}
}

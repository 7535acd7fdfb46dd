/*
 * Describes what a tag may contain: content entries kept both in insertion order and indexed by
 * ID, plus attribute IDs that each carry required and deprecated flags. Merge combines two usages
 * into a new one.
 */
using System;
using System.Collections;

namespace SchemaExplorer.Model
{
	public class TagUsage
	{
		private String _ID;
		private String _strLogicOper;

		private ArrayList _listGroup = new ArrayList();
		private Hashtable _hashGroup = new Hashtable();
		/// <summary>
		/// Each value is a two-element bool array, with index 0 for required and index 1 for
		/// deprecated; unknown IDs read as false for both.
		/// </summary>
		private Hashtable _hashAttributes = new Hashtable();
		public TagUsage()
		{
		}
		public String LogicOper {
			get {
				return _strLogicOper;
			}
			set {
				this._strLogicOper = value;
			}
		}
		public ICollection Attributes {
			get {
				return _hashAttributes.Keys;
			}
		}

		public bool IsAttributeRequired(string strId) {
			return (_hashAttributes.ContainsKey(strId) && ((bool[])_hashAttributes[strId])[0]);
		}

		public bool IsAttributeDeprecated(string strId) {
			return (_hashAttributes.ContainsKey(strId) && ((bool[])_hashAttributes[strId])[1]);
		}

		public void AddAttribute(string strId, bool bRequired) {
			_hashAttributes[strId] = new bool[] { bRequired, false };
		}
		public void AddAttribute(string strId, bool bRequired, bool bDeprecated) {
			_hashAttributes[strId] = new bool[] { bRequired, bDeprecated };
		}
		public String ID {
			get {
				return _ID;
			}
			set {
				this._ID = value;
			}
		}

		/// <summary>
		/// Builds a new usage in which toMerge's contents come first, then this one's. On a shared
		/// ID, this usage's entry and flags win in lookups, while both entries stay in Contents. ID
		/// and LogicOper come from this usage, and entries and flag arrays are shared, not copied.
		/// </summary>
		public TagUsage Merge (TagUsage toMerge) {
			TagUsage result = new TagUsage();

			result._listGroup.AddRange(toMerge._listGroup);
			result._listGroup.AddRange(_listGroup);
			
			foreach (object key in toMerge._hashGroup.Keys)
				result._hashGroup[key] = toMerge._hashGroup[key];
			foreach (object key in _hashGroup.Keys)
				result._hashGroup[key] = _hashGroup[key];

			foreach (object key in toMerge._hashAttributes.Keys)
				result._hashAttributes[key] = toMerge._hashAttributes[key];
			foreach (object key in _hashAttributes.Keys)
				result._hashAttributes[key] = _hashAttributes[key];

			result._ID = _ID;
			result._strLogicOper = _strLogicOper;
			return result;
		}

		public TagContent GetContent(String strId) {
			return (TagContent)_hashGroup[strId];
		}

		/// <summary>
		/// A repeated ID adds a second list entry, but GetContent returns the last one added.
		/// </summary>
		public void AddContent(TagContent c) {
			_listGroup.Add(c);
			_hashGroup[c.ID] = c;
		}

		public ICollection Contents {
			get {
				return _listGroup;
			}
		}
	}
}

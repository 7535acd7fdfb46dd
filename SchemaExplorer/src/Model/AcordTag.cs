/*
 * Holds one ACORD tag's metadata and its place in a tag graph: lists of child tags, parent tags
 * and revision-history references. Several string setters turn blank or whitespace-only values
 * into null, so callers can test those fields for null rather than empty. Add keeps both link
 * directions in step by registering this tag as the child's parent, and refuses children for
 * element-type tags other than their entity.
 */
using System;
using System.Collections;

namespace SchemaExplorer.Model
{
	public class AcordTag
	{
		private string					_strType;
		private string					_ID;
		private bool					_bDeprecated;
		private string					_strName;
		private string					_strDesc;
		private string					_strDataType;
		private string					_strTitle;
		private string					_strCodeList;
		private string					_strService;
		private string					_strCategory;
		private string					_strDataTypeName;
		private string					_strEntity;

		private ArrayList				_listChildren		= new ArrayList();
		private ArrayList				_listParents		= new ArrayList();
		private ArrayList				_listRevisionHistory= new ArrayList();
        private ArrayList               _listAttributes     = new ArrayList();
		
		public AcordTag()
		{
		}

		public string DataTypeName
		{
			get
			{
				return _strDataTypeName;
			}
			set
			{
				_strDataTypeName = value;
			}
		}

		/// <summary>
		/// Returns an enumerator over the live list; adding history while it is in use invalidates
		/// it.
		/// </summary>
		public IEnumerator RevisionHistory
		{
			get
			{
				return _listRevisionHistory.GetEnumerator();
			}
		}

		/// <summary>
		/// Adds the specified string to the rev. history list.
		/// </summary>
		/// <param name="strHistory"></param>
		public void AddRevisionHistory(string strHistory)
		{
			_listRevisionHistory.Add(strHistory);
		}

		public string Entity
		{
			get
			{
				return _strEntity;
			}
			set
			{
				_strEntity = value;

				// E.g. "" or "  " becomes null; non-blank values are stored untrimmed.
				if(_strEntity != null && _strEntity.Trim().Length == 0)
				{
					_strEntity = null;
				}
			}
		}

		public string Service
		{
			get
			{
				return _strService;
			}
			set
			{
				_strService = value;

				if(_strService != null && _strService.Trim().Length == 0)
				{
					_strService = null;
				}
			}
		}

		public string Category
		{
			get
			{
				return _strCategory;
			}
			set
			{
				_strCategory = value;

				if(_strCategory != null && _strCategory.Trim().Length == 0)
				{
					_strCategory = null;
				}
			}
		}

		public string CodeListName
		{
			get
			{
				return _strCodeList;
			}
			set
			{
				_strCodeList = value;

				if(_strCodeList != null && _strCodeList.Trim().Length == 0)
				{
					_strCodeList = null;
				}
			}
		}

		public bool Deprecated
		{
			get 
			{
				return _bDeprecated;
			}
			set 
			{
				_bDeprecated = value;
			}
		}

		public string Name
		{
			get 
			{
				return _strName;
			}
			set 
			{
				_strName = value;
			}
		}

		public string Description
		{
			get 
			{
				return _strDesc;
			}
			set 
			{
				_strDesc = value;
			}
		}

		public string DataType
		{
			get
			{
				return _strDataType;
			}
			set
			{
				_strDataType = value;

				// Same blank-to-null rule, so an empty type attribute with length "32" makes the
				// parser's concatenation produce "[32]".
				if(_strDataType != null && _strDataType.Trim().Length == 0)
				{
					_strDataType = null;
				}
			}
		}

		public string ID
		{
			get
			{
				return _ID;
			}
			set
			{
				_ID = value;
			}
		}

		public string Title
		{
			get
			{
				return _strTitle;
			}
			set
			{
				_strTitle = value;
			}
		}

		public string TagType
		{
			get 
			{
				return _strType;
			}
			set 
			{
				_strType = value;
			}
		}

		public IEnumerator Children
		{
			get
			{
				return _listChildren.GetEnumerator();
			}
		}

		public IEnumerator Parents
		{
			get
			{
				return _listParents.GetEnumerator();
			}
		}

		public int CountParents
		{
			get
			{
				return _listParents.Count;
			}
		}

		public int CountChildren
		{
			get
			{
				return _listChildren.Count;
			}
		}

        public void AddParent(AcordTag tag)
        {
            // AcordTag does not override Equals, so duplicates are judged by reference. Children
            // are not deduplicated: adding the same child twice lists it twice but records one
            // parent link.
            if ( !_listParents.Contains(tag) )
            {
                _listParents.Add(tag);
            }
        }
		
		public void Add(AcordTag tag)
		{
			// An Element-type tag accepts only a child whose ID equals its Entity; anything else
			// throws before either list changes.
			if(TagType == "Element")
			{
				if(_strEntity == null || _strEntity.Equals(tag.ID) == false)
				{
					throw new System.InvalidOperationException(
						"Can not add a child tag to an element tag: " + ID);
				}
			}

			_listChildren.Add(tag);
            // Keeps the reverse link, so every child added here also lists this tag among its
            // parents.
            tag.AddParent(this);
		}
	}
}

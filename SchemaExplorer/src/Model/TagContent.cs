/*
 * Holds one content entry of a tag usage: the referenced tag ID, its logic flag, the required,
 * repeating, echoed, deprecated and see-description flags, an optional description and revision
 * references, all filled in by the dump file parser.
 */
using System;
using System.Collections;

namespace SchemaExplorer.Model
{
	public class TagContent
	{
		private String _strID;
		private String _strLogicOper;
		private bool _bRequired;
		private bool _bRepeating;
		private bool _bEchoed;
		private bool _bDeprecated;
		private bool _bSeeDescription;
		private String _Description;
		private ArrayList _listRevisionHistory = new ArrayList();

		public TagContent()
		{
		}
		public String Description {
			get {
				return _Description;
			}
			set {
				this._Description = value;
			}
		}

		/// <summary>
		/// Each read returns a new enumerator over the live list, so adding history while
		/// enumerating invalidates that enumerator.
		/// </summary>
		public IEnumerator RevisionHistory {
			get {
				return _listRevisionHistory.GetEnumerator();
			}
		}

		public void AddRevisionHistory(String strHistory) {
			_listRevisionHistory.Add(strHistory);
		}

		public bool SeeDescription {
			get {
				return _bSeeDescription;
			}
			set {
				this._bSeeDescription = value;
			}
		}
		public bool Deprecated {
			get {
				return _bDeprecated;
			}
			set {
				this._bDeprecated = value;
			}
		}
		public bool Echoed {
			get {
				return _bEchoed;
			}
			set {
				this._bEchoed = value;
			}
		}
		public String ID {
			get {
				return _strID;
			}
			set {
				this._strID = value;
			}
		}
		public String LogicOper {
			get {
				return _strLogicOper;
			}
			set {
				this._strLogicOper = value;
			}
		}
		public bool Required {
			get {
				return _bRequired;
			}
			set {
				this._bRequired = value;
			}
		}

		public bool Repeating {
			get {
				return _bRepeating;
			}
			set {
				this._bRepeating = value;
			}
		}
	}
}

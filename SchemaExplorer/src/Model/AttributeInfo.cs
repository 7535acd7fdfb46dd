/*
 * A plain holder for one attribute's ID, name, data type, deprecation flag and description. Its
 * parsers fill it through the setters, and readers get the same values back, since no property
 * checks or changes what it stores.
 */
using System;

namespace SchemaExplorer.Model
{
	/// <summary>
	/// Describes one attribute that tag usages refer to by ID.
	/// </summary>
	public class AttributeInfo
	{
		private string	_ID;
		private string	_strName;
		private string	_strDataType;
		/// <summary>
		/// The schema tests read this flag back through GetAttributeInfo, for example true for
		/// DataRep in the 1.2 dump.
		/// </summary>
		private bool	_bDeprecated;
		private string	_strDesc;

		public AttributeInfo()
		{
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

		public string DataType
		{
			get
			{
				return _strDataType;
			}
			set
			{
				_strDataType = value;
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
	}
}

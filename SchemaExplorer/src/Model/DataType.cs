using System;

namespace SchemaExplorer.Model
{
	/// <summary>
	/// A data type of the schema: BaseType names the type it derives from, Enumeration holds its
	/// codes when it is an enumeration, and Usage the content and attributes it declares itself.
	/// </summary>
	public class DataType
	{
		private string		_ID;
		private string		_strName;
		private string		_strTitle;
		private string		_strDesc;
		private string		_strBaseType;
		private CodeList	_Enumeration;
		private TagUsage	_Usage;

		public DataType()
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

		public string BaseType
		{
			get
			{
				return _strBaseType;
			}
			set
			{
				_strBaseType = value;
			}
		}

		public CodeList Enumeration
		{
			get
			{
				return _Enumeration;
			}
			set
			{
				_Enumeration = value;
			}
		}

		public TagUsage Usage
		{
			get
			{
				return _Usage;
			}
			set
			{
				_Usage = value;
			}
		}
	}
}

using System;
using System.Collections;

namespace SchemaExplorer.Model
{
	/// <summary>
	/// A named list of code values, each with its description. Codes keeps the values in the
	/// order they were first added.
	/// </summary>
	public class CodeList
	{
		private string		_ID;
		private string		_strName;
		private ArrayList	_listCodes		= new ArrayList();
		private Hashtable	_hashDesc		= new Hashtable();
		private Hashtable	_hashDeprecated	= new Hashtable();

		public CodeList()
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

		/// <summary>
		/// The description of a code value; setting it adds the value to Codes the first time.
		/// </summary>
		public string this[string strCode]
		{
			get
			{
				return (string)_hashDesc[strCode];
			}
			set
			{
				if(!_hashDesc.ContainsKey(strCode))
				{
					_listCodes.Add(strCode);
				}
				_hashDesc[strCode] = value;
			}
		}

		public ICollection Codes
		{
			get
			{
				return _listCodes;
			}
		}

		public void SetDeprecated(string strCode, bool bDeprecated)
		{
			_hashDeprecated[strCode] = bDeprecated;
		}
	}
}

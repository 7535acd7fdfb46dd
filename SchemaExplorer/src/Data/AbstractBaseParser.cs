using SolvoTro.Util;
using SchemaExplorer.Model;

namespace SchemaExplorer.Data
{
	/// <summary>
	/// Base of the parsers that read a file into an AcordSchema. Parse reads FileName, telling
	/// StatusListener, when there is one, of its progress, and sets Schema.
	/// </summary>
	public abstract class AbstractBaseParser
	{
		private string			_strFileName;
		private IStatusListener	_StatusListener;
		private AcordSchema		_Schema;

		public string FileName
		{
			get
			{
				return _strFileName;
			}
			set
			{
				_strFileName = value;
			}
		}

		public IStatusListener StatusListener
		{
			get
			{
				return _StatusListener;
			}
			set
			{
				_StatusListener = value;
			}
		}

		public AcordSchema Schema
		{
			get
			{
				return _Schema;
			}
			set
			{
				_Schema = value;
			}
		}

		public abstract void Parse();
	}
}

using System;
using Microsoft.Win32;

namespace SchemaExplorer
{
	/// <summary>
	/// The program's settings, kept as values of the current user's registry key
	/// Software\SchemaExplorer.
	/// </summary>
	public class RegistryConfig
	{
		private const string KEY_NAME = @"Software\SchemaExplorer";

		/// <summary>
		/// Deep enough for the deepest paths of a dump, while still ending the search through data
		/// types that contain themselves.
		/// </summary>
		private const int DEFAULT_MAX_SEARCH_DEPTH = 30;

		private int _MaxSearchDepth;

		/// <summary>
		/// MaxSearchDepth is read once here, since each step of a search reads it.
		/// </summary>
		public RegistryConfig()
		{
			object value = this["MaxSearchDepth"];
			_MaxSearchDepth = value == null ? DEFAULT_MAX_SEARCH_DEPTH : Convert.ToInt32(value);
		}

		/// <summary>
		/// A value of the key, or null when it has none.
		/// </summary>
		public object this[string strName]
		{
			get
			{
				using(RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY_NAME))
				{
					return key == null ? null : key.GetValue(strName);
				}
			}
			set
			{
				using(RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_NAME))
				{
					key.SetValue(strName, value);
				}
			}
		}

		public int MaxSearchDepth
		{
			get
			{
				return _MaxSearchDepth;
			}
		}
	}
}

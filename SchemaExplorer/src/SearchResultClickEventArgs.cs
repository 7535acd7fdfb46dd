using System;

namespace SchemaExplorer
{
	/// <summary>
	/// Raised when a search result is opened: the path as listed and where it was found.
	/// </summary>
	public class SearchResultClickEventArgs : EventArgs
	{
		public enum PathLocation
		{
			Specification,
			CodeList
		}

		private string			_Path;
		private PathLocation	_Location;

		public SearchResultClickEventArgs(string path, PathLocation location)
		{
			_Path = path;
			_Location = location;
		}

		public string Path
		{
			get
			{
				return _Path;
			}
		}

		public PathLocation Location
		{
			get
			{
				return _Location;
			}
		}
	}
}

/*
 * Pairs a display text with a value; ToString returns the text, so controls that show items by
 * ToString display Text while Value travels with the item.
 */
using System;

namespace SchemaExplorer
{
	public class SimpleListItem
	{
		private String _Text;
		private String _Value;
		public SimpleListItem(String text, String value)
		{
			_Text = text;
			_Value = value;
		}
		public String Text {
			get {
				return _Text;
			}
			set {
				this._Text = value;
			}
		}
		public String Value {
			get {
				return _Value;
			}
			set {
				this._Value = value;
			}
		}
		public override String ToString() {
			return Text;
		}
	}
}

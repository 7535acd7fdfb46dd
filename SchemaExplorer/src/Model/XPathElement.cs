/*
 * Pairs an AcordTag with an optional XPathAxis and an untyped reference node; the shorter
 * constructors leave axis and reference null, and all three parts can be replaced through their
 * setters.
 */
namespace SchemaExplorer.Model
{
	/// <summary>
	/// A convenient way to represent an XPath and the reference node.
	/// </summary>
	public class XPathElement
	{
		private AcordTag _Tag;
		private XPathAxis _Axis;
		/// <summary>
		/// Typed as object, so any kind of node can be held and callers must cast it.
		/// </summary>
		private object _refNode;

		public XPathElement(AcordTag tag)
		{
			_Tag = tag;
			_Axis = null;
			_refNode = null;
		}
		public XPathElement(AcordTag tag, XPathAxis axis)
		{
			_Tag = tag;
			_Axis = axis;
			_refNode = null;
		}
		public XPathElement(AcordTag tag, XPathAxis axis, object refNode)
		{
			_Tag = tag;
			_Axis = axis;
			_refNode = refNode;
		}
		
		public AcordTag Tag
		{
			get
			{ return _Tag; }
			set
			{ _Tag = value; }
		}
		
		public XPathAxis Axis
		{
			get
			{ return _Axis; }
			set
			{ _Axis = value; }
		}

		public object RefNode
		{
			get
			{ return _refNode; }
			set
			{ _refNode = value; }
		}
	}
}

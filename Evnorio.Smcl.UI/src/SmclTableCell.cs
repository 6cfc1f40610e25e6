using System;
using System.Xml;
using Evnorio.Smcl.DOM;

namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// Represents a table cell in an SMCLT layout object.
	/// </summary>
	/// <seealso cref="SmclTableRow"/>
	[XmlSerializable("cell")]
	[ChildrenType(typeof (SmclVerticalLayout))]
	public class SmclTableCell: SmclLayoutObjectBase
	{
		#region Construction

		/// <summary>
		/// This SmclTableCell constructor gets called by the adorners.  It is where
		/// you will most likely want to create special treatment for a cell.
		/// </summary>
		/// <param name="parent">SmclTableRow to contain this cell</param>
		/// <param name="dataSource">Data source used to render this.
		/// Can be <c>null</c>.</param>
		protected internal SmclTableCell(SmclTableRow parent, SmclNode dataSource):
			base(parent)
		{
			_DataSource = dataSource;
			// A simple node is kept only as the data source and rendered through SimpleContent;
			// complex nodes get a vertical layout child instead.
			if (dataSource != null && !(dataSource is SmclSimpleNode))
			{
				CreateComplexContent();
			}
		}

		/// <remarks>
		/// This constructor creates a cell that only shows the given text.
		/// </remarks>
		protected internal SmclTableCell(SmclTableRow parent, String text):
			base(parent)
		{
			// No data source is kept, so SimpleContent is null and serialization falls through to
			// the base writer.
			Title = text;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Retreives the <b>single</b> <c>SmclVerticalLayout</c> child of this
		/// table cell.
		/// </summary>
		[XmlSerializable]
		[SmclNavTreeParticle]
		public SmclVerticalLayout ComplexContent
		{
			get
			{
				// Only the first child is returned; a cell without complex content yields null.
				foreach (SmclVerticalLayout layout in Children)
				{
					return layout;
				}
				
				return null;
			}
		}

		/// <summary>
		/// Retrieves a flag indicating which border sides should be constructed for this cell.
		/// </summary>
		[XmlSerializable]
		public HorizontalBorder HorizontalBorder
		{
			get { return _HorizontalBorder; }
			set { _HorizontalBorder = value; }
		}

		/// <summary>
		/// Retreives the owner SmclTableRow of this cell.
		/// </summary>
		public new SmclTableRow Parent
		{
			get { return (SmclTableRow) base.Parent; }
		}

		/// <summary>
		/// Retreives the SmclSimpleNode data source of the layout control, if it has one.
		/// </summary>
		[SmclNavTreeParticle]
		public SmclSimpleNode SimpleContent
		{
			get { return _DataSource as SmclSimpleNode; }
		}

		/// <summary>
		/// Retrieves the width of the cell.
		/// </summary>
		[XmlSerializable]
		public UInt16 Width
		{
			get { return _Width; }
			set { _Width = value; }
		}

		#endregion

		#region Private Functions

		/// <summary>
		/// Constructs the complex content based on _DataSource and the
		/// information currently in the layout.
		/// </summary>
		protected virtual void CreateComplexContent()
		{
			if (_DataSource is SmclComplexNode)
			{
				SetChildren(new SmclVerticalLayout(this, ((SmclComplexNode) _DataSource)));
			}
		}

		protected override void OnSerialize(XmlWriter writer)
		{
			if (SimpleContent != null)
			{
				// A read-only value that is null writes nothing at all, not even the type
				// attribute.
				if (!SimpleContent.NodeType.IsReadOnly || SimpleContent.Value != null)
				{
					if (SimpleContent.NodeType.Lookup == null)
						writer.WriteAttributeString("ValueClsType",SimpleContent.NodeType.ValueType.Name);
					else
						writer.WriteAttributeString("ValueClsType",
							SimpleContent.Value == null? "String": SimpleContent.NodeType.Lookup[SimpleContent.Value].GetType().Name);
					if (SimpleContent.Value != null)
					{
						// Base content and the text are written only when a value exists, so an
						// editable empty cell carries just its type attribute.
						base.OnSerialize(writer);
						writer.WriteString(SimpleContent.Text);
					}
				}
			}
			else
				base.OnSerialize(writer);
		}

		/// <summary>
		/// Each piece is one spanned column, so "20+30" gives a colspan of 2 and a width of 50.
		/// </summary>
		internal void SetWidth(string[] pieces)
		{
			_Width = 0;
			_ColSpan = pieces.Length;
			foreach (string piece in pieces)
				_Width += UInt16.Parse(piece);
		}

		#endregion

		#region Private Members

		private HorizontalBorder _HorizontalBorder;

		/// <summary>
		/// Denotes the colspan count for this cell.
		/// </summary>
		[XmlSerializable]
		private int _ColSpan;

		/// <summary>
		/// Denoted the %allocated width for this cell.
		/// </summary>
		private UInt16 _Width;

		#endregion
	}
}

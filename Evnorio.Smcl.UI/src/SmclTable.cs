using System;
using System.Collections;
using System.Xml;
using System.Drawing.Design;
using Evnorio.Smcl;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.SOM;

namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// <c>SmclTable</c> represents a table in an SMCLT layout object.  It's main use
	/// is to render <i>complex repeating</i> structures or <i>complex summaries of a
	/// non-complex structure</i>.  For example, it automatically renders:
	/// <example>
	/// SEQ
	///	 WidgetType    Count
	///		Foo            1
	///		Bar            17
	///		Baz            3
	/// </example>
	/// will be rendered as a table.  Columns widths and headings are determined
	/// automatically based on complex children of widgets.  Note that <i>simple</i>
	/// children of widgets are never seen by SmclTable, because non-complex structures
	/// correspond to SmclSimpleNodes only.
	/// 
	/// SmclTableRow and SmclTableCell handle the construction of the actual rows and
	/// cells of the table.
	/// 
	/// Summary tables are produced for tear-off sequences when the layout
	/// targets the screen.
	/// </summary>
	[XmlSerializable("table")]
	[ChildrenType(typeof (SmclTableRow))]
	public class SmclTable: SmclLayoutObjectBase
	{
		#region Construction

		/// <summary>
		/// Constructs a table from a dataSource, useful for the SmclTable Interpreter.
		/// </summary>
		protected internal SmclTable(SmclVerticalLayout parent, IEnumerator dataSource):
			this(parent)
		{
			// The enumerator must already be positioned on a current item; its position after
			// construction is where the caller resumes.
			if (dataSource.Current is SmclSequenceNode)
			{
				// /--------/
				// \  Rows  \------------------------
				// /--------/
				SmclSequenceNode seq = (SmclSequenceNode) dataSource.Current;
				ArrayList rows = new ArrayList();

				if (seq.NodeType.TypeName == "TABLE")
				{
					// /------------/
					// \  Tabluar  \--------------------
					// /------------/
					_TableType = TableType.Explicit;

					// Setup width
					SetupTable(seq);

					// Consecutive TABLE sequences with the same column layout are merged into one
					// table; omitted ones are skipped but still consume input.
					do
					{
						if (!OwnerLayout.ShouldOmit(dataSource.Current))
						{
							SmclTableRow row = new SmclTableRow(this, ((SmclSequenceNode) dataSource.Current));
							row.SetCellWidths (((SmclSequenceNode) dataSource.Current).NodeType["PORTION"]);
							rows.Add(row);
						}				
						// MoveNext runs before the page-break test, so after a break the
						// enumerator already points past the last row added.
						if (!dataSource.MoveNext() || _PageBreak)
							break;
					}
					while (IsSameTable(((SmclNode) dataSource.Current)));
				}
				else if (seq.IsTearOff && seq.NodeType.Summary != null && OwnerLayout.LayoutTarget == LayoutTarget.Screen)
				{
					// /-----------/
					// \  Summary  \---------------------
					// /-----------/
					_TableType = TableType.Summary;
					SmclDerivedInfoset summary = seq.NodeType.Summary;
					SmclNodeType nodeType;
					SmclTableRow row;

					if (summary.Elements.Count != 0)
					{
						// A heading row of element keys is added only when the summary has
						// elements.
						rows.Add(row = new SmclTableRow(this, summary.Elements.Keys));
						AdjustSummaryRowWidth(row, summary);
					}
						

					do
					{
						nodeType = seq.NodeType;
						rows.Add(row = new SmclTableRow(this, summary,
							((SmclSequenceNode) dataSource.Current)));
						AdjustSummaryRowWidth(row, summary);
					}
					while (dataSource.MoveNext() && ((SmclNode) dataSource.Current).NodeType == nodeType);
				}

				SetChildren (rows);
			}
			// /-----------\
			// \  Complex  \-----------------------------
			// /-----------\
			if (_TableType == TableType.Layout)
				SetChildren(new SmclTableRow(this, dataSource));

			ArrangeRows();
		}

		/// <summary>
		/// This SmclTable constructor gets called by the addorners.  It is where you
		/// will most likely want to create a "special treatment" for a row.
		/// </summary>
		protected internal SmclTable(SmclVerticalLayout parent): base (parent)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Returns the owner layout for this table.
		/// </summary>
		public new SmclVerticalLayout Parent
		{
			get { return (SmclVerticalLayout) base.Parent; }
		}

		/// <summary>
		/// Returns an array of the rows of this table.
		/// </summary>
		[XmlSerializable]
		[SmclNavTreeParticle]
		public SmclTableRow[] Rows
		{
			get { return (SmclTableRow[]) Children; }
		}

		/// <summary>
		/// Retrieves the TableType of this control.  It will return
		/// TableType.Layout for complex content, TableType.Explicit for
		/// explicit tables and TableType.Summary for tear-off summaries.
		/// </summary>
		[XmlSerializable]
		public TableType TableType
		{
			get { return _TableType; }
		}

		/// <summary>
		/// Useful as the size of the %-allocated complex structures in the table.
		/// </summary>
		[XmlSerializable]
		public UInt16 Width
		{
			get { return _Width; }
		}

		#endregion

		#region Private Functions

		private void AdjustSummaryRowWidth(SmclTableRow row, SmclDerivedInfoset summary)
		{
			// A row whose cell count differs from the element count keeps its widths and does not
			// affect the table width.
			if (row.Cells.Length != summary.Elements.Count) return;
			IEnumerator ce = row.Cells.GetEnumerator();
			UInt16 sum = 0;

			foreach (SmclDerivedInfoset.Element element in summary)
			{
				ce.MoveNext();
				sum += (((SmclTableCell) ce.Current).Width = UInt16.Parse(element.Properties["Width"].ToString()));
			}
			// The table width is the widest row seen, not a sum over rows.
			if (sum > _Width)
				_Width = sum;
		}

		/// <summary>
		/// Arranges the rows after they were been loaded into the children
		/// array, so they can be more easily accessed by a subclass/adorner.
		/// </summary>
		protected virtual void ArrangeRows()
		{
			// Only paper is scaled; for example a width of 150 gives zoom 0.667, so 150 becomes
			// 100 and a cell of 60 becomes 40.
			if (Width > 100 && OwnerLayout.LayoutTarget == LayoutTarget.Paper)
			{
				// Resize to fit on paper.  This is a zoom operation.
				double zoom = 100.0 / Width;

				_Width = (UInt16) (_Width * zoom);
				foreach (SmclTableRow row in Rows)
				{
					foreach (SmclTableCell cell in row.Cells)
						cell.Width = (UInt16) (cell.Width * zoom);
				}
			}

			// An explicit table whose every row was omitted has no borders to apply.
			if (_TableType == TableType.Explicit && Rows.Length > 0)
			{
				// Apply top and bottom borders
				foreach (SmclTableCell cell in Rows[0].Cells)
					cell.HorizontalBorder |= HorizontalBorder.Top;

				foreach (SmclTableCell cell in Rows[Rows.Length - 1].Cells)
					cell.HorizontalBorder |= HorizontalBorder.Bottom;

				// Apply method border
				foreach (SmclTableRow row in Rows)
				{
					// The first row already has a top border, so CAULK is only checked on later
					// rows.
					if (!ReferenceEquals(row, Rows[0]))
					{
						foreach (SmclTableCell cell in row.Cells)
						{
							if (cell.SimpleContent != null && XmlConvert.ToBoolean(cell.SimpleContent.NodeType["CAULK"]))
								cell.HorizontalBorder |= HorizontalBorder.Top;
						}
					}
				}
			}
		}

		private void SetupTable(SmclSequenceNode dataSource)
		{
			_Width = 0;
			// "10:20+30" sums to 60; ':' separates columns and '+' spanned parts.
			foreach (string piece in dataSource.NodeType["PORTION"].Split(':', '+'))
				_Width += UInt16.Parse(piece);
			_WidthString = WidthString(dataSource);
		}

		private bool IsSameTable(SmclNode dataSource)
		{
			return dataSource is SmclSequenceNode &&
				dataSource.NodeType.TypeName == "TABLE" &&
				WidthString(((SmclSequenceNode) dataSource)) == _WidthString;
		}

		private static string WidthString(SmclSequenceNode v)
		{
			// Treating '+' as ':' compares tables by total column pieces, so "10+20:30" matches
			// "10:20:30".
			return v.NodeType["PORTION"].Replace('+', ':');
		}

		#endregion

		#region Private Members

		private readonly TableType _TableType = TableType.Layout;

		[XmlSerializable]
		internal bool _PageBreak = false;
		private string _WidthString;

		/// <summary>
		/// Denotes the %-width of this table -- used for creating horizontally semi-proportional
		/// tables.
		/// </summary>
		private UInt16 _Width;

		#endregion
	}
}

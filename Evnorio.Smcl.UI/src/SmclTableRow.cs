using System;
using System.Xml;
using System.Collections;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.SOM;

namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// Represents a row in a <c>SmclTable</c>.  A row contains cells, which are
	/// the makeup of the columns that the row represents.  This class can take
	/// data sources based on a SmclSequenceNode or IEnumerator -- representing a
	/// data source for a complex repeating structure or a complex non-repeating
	/// structure, respectively.
	/// </summary>
	[XmlSerializable("row")]
	[ChildrenType(typeof (SmclTableCell))]
	public class SmclTableRow: SmclLayoutObjectBase, ISmclDuplicable
	{
		#region Construction

		/// <summary>
		/// Creaets a row from a complex node data source.
		/// </summary>
		protected internal SmclTableRow(SmclTable parent, SmclSequenceNode dataSource): base(parent)
		{
			// Assert: the data source must be a table
			dataSource.AssertType("TABLE");

			// Initial variables
			int n = 0;
			_DataSource = dataSource;

			// Child allocation
			SetChildren (new SmclTableCell[dataSource.Children.Count]);

			foreach (SmclNode child in dataSource.Children)
			{
				Cells[n++] = new SmclTableCell (this, child);				
			}
			ArrangeCells();
		}

		protected internal SmclTableRow(SmclTable parent, ICollection dataSource):
			this (parent, EnumerateCollection(dataSource))
		{
		}

		/// <summary>
		/// This function is called from within a SmclTable construction when
		/// the RequestType is Summary.  It constructs a nonrepeating structure
		/// to allow nonrepeating structures to be represented in a tabular form.
		/// </summary>
		protected internal SmclTableRow(SmclTable parent, IEnumerator dataSource): base(parent)
		{
			if (dataSource == null)
				return;

			ArrayList cells = new ArrayList();
			do
			{
				// Cells can be of 2 varieties:  string and SmclNode.  The string
				// cells are used only for the first row when doing summary tables
				// (it's a way to show what all the data is).  SmclNode cells are
				// the typical node, which are used to populate a row.
				if (dataSource.Current is SmclNode)
				{
					SmclNode node = (SmclNode) dataSource.Current;
					// The skip attribute depends on target: SKIPS on screen, SKIPD on paper.
					string skip = node.NodeType[(OwnerLayout.LayoutTarget == LayoutTarget.Screen? "SKIPS": "SKIPD")];

					// An empty skip value ends the row, leaving the enumerator on that node for
					// the caller.
					if (skip == string.Empty)
						break;

					// The first node always becomes a cell; breaks apply only from the second
					// onward.
					if (cells.Count > 0)
					{
						if (OwnerLayout.LayoutTarget == LayoutTarget.Paper && node.NodeType["PAGE"] != string.Empty)
						{
							// The assignment records the page break on the table, which then stops
							// collecting rows.
							if (Parent._PageBreak = XmlConvert.ToBoolean(node.NodeType["PAGE"]))
								break;
						}

						if (UInt16.Parse(skip) > 0)
						{
							// A skip of N ends the row before this node and pads N-1 below; a skip
							// of 1 adds no padding.
							_PaddingBottom = (UInt16) (UInt16.Parse(skip) - 1);
							break;
						}
					}

					cells.Add(new SmclTableCell(this, node));
				}
				else
					cells.Add(new SmclTableCell(this, dataSource.Current.ToString()));
			}
			while (dataSource.MoveNext());
			SetChildren(cells);
			ArrangeCells();
		}

		private static IEnumerator EnumerateCollection(ICollection v)
		{
			if (v != null && v.Count != 0)
			{
				IEnumerator result = v.GetEnumerator();
				// The enumerator is advanced to the first element, because the IEnumerator
				// constructor reads Current before moving; empty or null input yields an empty
				// row.
				result.MoveNext();
				return result;
			}
			else
				return null;
		}

		protected internal SmclTableRow(SmclTable parent, SmclDerivedInfoset summary, SmclSequenceNode tearOff): base (parent)
		{
			ArrayList cells = new ArrayList();
			// The same handler instance is reused for every binding, so rebinding on each change
			// refers to one delegate.
			_DataSourceSummary_ValueChange = (EventHandler) new SafeEventHandler(new EventHandler(DataSourceSummary_ValueChange));

			for (int i = 0; i < summary.Elements.Count; i++)
			{
				// Cells start empty and are filled by the first value-change call below.
				cells.Add (new SmclTableCell(this, string.Empty));
			}
			
			SetChildren(cells);
			ArrangeCells();

			// Create anchor
			_Anchor = new SmclSubform(OwnerLayout, tearOff).GetAnchor();
			_DataSource = tearOff;
			_SummaryTable = summary;
			// Get things off to a start
			DataSourceSummary_ValueChange(this, new EventArgs());

		}

		#endregion

		#region Public Properties

		[SmclNavTreeParticle]
		public SmclAnchor Anchor
		{
			get { return _Anchor; }
			set { _Anchor = value; }
		}

		/// <summary>
		/// Returns the cells of this row.
		/// </summary>
		[XmlSerializable]
		[SmclNavTreeParticle]
		public SmclTableCell[] Cells
		{
			get { return (SmclTableCell[]) Children; }
		}

		/// <summary>
		/// Returns the sequence node data source of this row, if it had one.
		/// </summary>
		public SmclSequenceNode DataSource
		{
			get { return (SmclSequenceNode) _DataSource; }
		}

		[XmlSerializable]
		public UInt16 PaddingBottom
		{
			get { return _PaddingBottom; }
		}

		/// <summary>
		/// Returns the table of the row.
		/// </summary>
		public new SmclTable Parent
		{
			get { return (SmclTable) base.Parent; }
		}

		#endregion

		#region ISmclDuplicable Functions/Properties

		public bool CanDelete
		{
			get
			{
				// Rows without a data source, such as summary heading rows, can never be deleted
				// or duplicated.
				return _DataSource != null && ((ISmclDuplicable) _DataSource.CardinalityEnforcer).CanDelete;
			}
		}

		public bool CanDuplicate
		{
			get
			{
				return _DataSource != null && ((ISmclDuplicable) _DataSource.CardinalityEnforcer).CanDuplicate;
			}
		}

		public void Delete()
		{
			if (_DataSource != null)
				((ISmclDuplicable) _DataSource.CardinalityEnforcer).Delete();
			else
				throw new InvalidOperationException("DataSource was not set for a table row");
		}

		public void Duplicate()
		{
			Duplicate (1);
		}

		public void Duplicate(int delta)
		{
			if (_DataSource != null)
				((ISmclDuplicable) _DataSource.CardinalityEnforcer).Duplicate (delta);
			else
				throw new InvalidOperationException("DataSource was not set for a table row");
		}

		#endregion

		#region Private Functions

		public void SetCellWidths(String portion)
		{
			string[] pieces = portion.Split(':');
			
			// The number of ':'-separated portions must equal the cell count, or a SmclException
			// reports the mismatch.
			if (pieces.Length != Cells.Length)
			{
				throw new SmclException("table content-portion mismatch",
					DataSource == null? "<inline>": DataSource.NodeType.ToString(),
					Cells.Length, portion);
			}
			for (int i = 0; i < pieces.Length; i++)
				Cells[i].SetWidth(pieces[i].Split('+'));
		}

		/// <summary>
		/// Arranges cells into specialized control variables (like separators)
		/// for easier access by subclass.
		/// </summary>
		protected virtual void ArrangeCells()
		{
		}

		private void DataSourceSummary_ValueChange(object sender, EventArgs e)
		{
			if (_Anchor != null)
			{
				SmclDerivedInfoset.Binder[] summaries = _SummaryTable.Evaluate(_DataSource);
				System.Text.StringBuilder title = new System.Text.StringBuilder();

				for (int i = 0; i < summaries.Length; ++i)
				{
					// Assumes the evaluation returns no more binders than the row has cells.
					Cells[i].Title = summaries[i].ToString();
					// Binding again on each change keeps the cells following the tear-off's
					// current values.
					summaries[i].BindOnXXChange(_DataSourceSummary_ValueChange, _DataSourceSummary_ValueChange);

					if (title.Length > 0)
						title.Append(" ");
					title.Append(summaries[i].ToString());
				}

				// Set Anchor Title as you'd expect -- it is the string representation
				// of the tear off.
				_Anchor.Title = title.ToString();
			}
		}

		#endregion

		#region Private Members

		private UInt16 _PaddingBottom = 0;
		private SmclAnchor _Anchor;
		private EventHandler _DataSourceSummary_ValueChange;
		private SmclDerivedInfoset _SummaryTable;
		#endregion
	}

	public enum OmittedNodesExclusionBoundary
	{
		/// <summary>
		/// No nodes, except those that are omitted, are excluded.  Only 
		/// omitted nodes are excluded.
		/// </summary>
		ExcludeNone = 0,
		/// <summary>
		/// Excludes omitted nodes & tearoffs.
		/// </summary>
		TearOff = 16,
		/// <summary>
		/// Excludes omitted nodes, tearoffs, & sequences.
		/// </summary>
		StructureNode = 24,
		/// <summary>
		/// Excludes omitted nodes, tearoffs, and structures.
		/// </summary>
		SequenceNode = 32,
		/// <summary>
		/// Excludes omitted nodes, tearoffs, sequences, and structures.
		/// </summary>
		AnyNode = 48
	}
}

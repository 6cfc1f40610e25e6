using System.Windows.Forms;
using Evnorio.Smcl.GUI.Layout;

namespace Evnorio.Smcl.GUI.Layout
{
	/// <summary>
	/// A table is itself a cell, so tables nest; rows stack top to bottom and the table sizes to
	/// the widest row on Close.
	/// </summary>
	public class Table : TableCell
	{
		int nextYPos;
		int maxRowWidth;
	    public object TableTag;

		public Table(DocPanel owner,int Width)
			: base(owner)
		{
            this.Width = Width;
			nextYPos = 0;
			maxRowWidth = 0;
		    TableTag = null;
		}

		public void CloseTable()
			{ this.Close(); }

		/// <summary>
		/// StartTable resets the stacking position and the widest row seen.
		/// </summary>
		public void StartTable()
			{   this.Controls.Clear(); nextYPos=0; maxRowWidth=0; }

		public void Add(TableRow objTableRow)
			{	objTableRow.Parent=this;
				objTableRow.Top=nextYPos;
				objTableRow.Left=0;
				nextYPos+=objTableRow.Height;
				this.Controls.Add(objTableRow);
				maxRowWidth= maxRowWidth>objTableRow.Width?maxRowWidth:objTableRow.Width;
			}

        // change all table controls with explicit width, to width of this table
        // to allow the alignment to work ( horizontal only )
		public void Close()
        {
			TableCell objCell = null;
			this.Height = nextYPos;
			this.Width = maxRowWidth;
            // A "Layout" table keeps its computed size but skips stretching the last cell of each
            // row.
            if (Layout != null && Layout == "Layout")
            {
                return; 
            }
			foreach(TableRow objRow in this.Controls)
            {
				// Only the last cell of each row is kept, so it alone is widened to reach the
				// table's right edge, e.g. width 300 and left 220 gives 80.
				foreach(TableCell b in objRow.Controls)
                {
					objCell=b;
				}

	            if (objCell != null) {
                	objCell.SetExplicitWidth(this.Width - objCell.Left);
	            }
	        }
		}

        // Move top and left positions absolutely , works in tables inside tables
		public void PlaceSimpleControls(TableCell t)
        {
			if (t.HasControl)
            {
				t.MoveControlToAbsolutePosition();
			}
            else
            {
				foreach (TableCell obj in t.Controls)
                {
					PlaceSimpleControls(obj);
				}
			}
		}
	}
}

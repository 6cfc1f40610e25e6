/*
 * Lays out cells left to right in one row, then gives them a common height. Add puts each cell at
 * a running x cursor, or moves the cursor to a cell's own positive Left, and records the lowest
 * bottom edge seen. Close runs after the cells are added, stretching every cell to that height and
 * sizing the row. PlaceInnerCellVLayout stacks a cell below earlier ones, and Clear disposes the
 * cells and resets all counters.
 */
using System;
using System.Windows.Forms;
using Evnorio.Smcl.GUI.Layout;

namespace Evnorio.Smcl.GUI.Layout
{
	public class TableRow : TableCell
	{
		int numCells;
		int nFreeXPos;
		double dFreeXPos;
		int nFreeYPos;
		int nCurrentX;
		int nCurrentY;
		int nRowHeight; // Height of the row 
		public long SelectorID;

		public int RightPos
			{ get { return (int)dFreeXPos;}}

		public TableRow(DocPanel owner) : base(owner)
		{
			numCells=0;
			numCells=0;
			nFreeXPos=0;
			dFreeXPos=0;
			nFreeYPos=0;
			nRowHeight=0;
			nCurrentX=0;
			nCurrentY=0;
            SelectorID = -1;
		}

        // Clear everything in the row for when we are adding rows with further data
		public void Clear()
		{	foreach (TableCell objCell in this.Controls) { objCell.Dispose(); }
			this.Controls.Clear();
			numCells=0;
			nFreeXPos=0;
			dFreeXPos=0;
			nFreeYPos=0;
			nRowHeight=0;
			nCurrentX=0;
			nCurrentY=0;
            SelectorID = -1;
		}

		public void Add(TableCell objCell)
		{	objCell.Parent=this;
			// Example: with the cursor at 50, a cell with Left 120 and Width 30 moves the cursor
			// to 120 and then to 150, while a cell with Left 0 is placed at 50.
			if (objCell.Left>0)
			{	dFreeXPos=System.Math.Max(objCell.Left, dFreeXPos);
			} 

			else 
			{	objCell.Left=(int)dFreeXPos;
			}
			nCurrentX=(int) dFreeXPos;
			dFreeXPos += objCell.Width;
			objCell.Top=nCurrentY;
			nRowHeight = System.Math.Max(objCell.Top+objCell.Height,nRowHeight);
			nFreeXPos = System.Math.Max(nFreeXPos,objCell.Width+objCell.Left); 
			nFreeYPos = System.Math.Max(nFreeYPos,objCell.Height+objCell.Top);  
			this.Controls.Add(objCell);
		}

	    // Give every cell the row height and size the row to its cells
		public void Close()
        {
			int x = 0;
		    try
		    {
		        foreach (Object obj in this.Controls)
		        {
		            if (obj is TableCell)
		            {
		                TableCell c = (TableCell)obj;
		                // Each cell gets the lowest bottom edge recorded by Add, so cells 20 and
		                // 35 high both become 35.
		                c.Height = nRowHeight;
		                x = x > c.Left + c.Width ? x : c.Left + c.Width;
		            }
		            else
		            {
		                MessageBox.Show(this.Owner, obj.ToString());
		            }
		        }
		    }
		    catch(Exception ex) 
            {
		        MessageBox.Show(this.Owner, ex.Message);
		    }
			this.Height = nRowHeight;
			this.Width = x;
		}

        // similar to table
		public void PlaceInnerCellVLayout(int yPos, TableCell objCell)
        {
			// The cell goes under the lowest cell placed so far, in the current column; example:
			// with nCurrentX 40 and Width 60, the cursor becomes max(58, 100) = 100.
			nCurrentY=nFreeYPos;
			objCell.Left = nCurrentX;
			objCell.Top  = nCurrentY;
			dFreeXPos = objCell.Width-2;
			nRowHeight= System.Math.Max(objCell.Top+objCell.Height,nRowHeight);
			dFreeXPos = System.Math.Max(dFreeXPos,(objCell.Left+objCell.Width));
			nFreeYPos = System.Math.Max(nFreeYPos,objCell.Height+objCell.Top);
			this.Controls.Add(objCell);
			objCell.Parent=this;
		}
	}
}

using System.Windows.Forms;

namespace SMCLForms {
	/// <summary>
	/// Reads the clipboard once at construction; later clipboard changes are not seen.
	/// </summary>
	public class ExcelClipBoard {
		private string _strBuf;			// Copy of the Clipboard data
		private int _nRows;				// Number of rows in the Clipboard data
		private int _nColumns;			// Number of "columns" in the Clipboard data

	    // Constructor just takes a local copy of the clipboard and parses
        // it out
		public ExcelClipBoard() {
			_strBuf = "";
			_nRows = 0;
			_nColumns = 0;

			IDataObject obj = Clipboard.GetDataObject();
			// Data is only read when both Unicode text and DIF are present, which is how
			// spreadsheet copies are told apart from plain text; otherwise, or with an empty
			// clipboard, rows and columns stay 0.
			if(obj != null && obj.GetDataPresent(DataFormats.UnicodeText) && obj.GetDataPresent(DataFormats.Dif)) 
            {
				object oText = obj.GetData(DataFormats.UnicodeText);
				_strBuf = (string)oText;
				// Count the number of rows
				int nRows = 0;
				int nFoundAt = 0;
				int nIndex = 0;
				// Rows are counted by carriage returns, so a last line without a trailing line
				// break is not counted.
				while((nFoundAt = _strBuf.IndexOf("\r", nIndex)) >= 0) 
                {
					//If we found a "newline character", move to the next character
					nIndex = nFoundAt + 1;
					//Count as line as a row
					nRows++;
				}
				// Store the number of rows
				_nRows = nRows;
				// Find the number of cells (including the,possibly, partial next column
				if(_nRows > 0) 
                {
					// Columns come from the first row only: tabs plus one, e.g. "a\tb\tc" gives 3.
					_nColumns = 1;
					string strRow = GetRow(0);
					nIndex = 0;
					while((nIndex = strRow.IndexOf("\t", nIndex) + 1) > 0) 
                    {
						_nColumns++;
                    }
				}
			}
		}


        // This gets the line at the given index
		public string GetRow(int Index) {	// RowIndex is 0-based, strBuf is 0-based
			// Check for invalid indicies
			if(Index < 0 || Index >= _nRows || _strBuf == "") 
                 return ""; 
			// Set some local variables
			string strRow = "";
			int nIndex2  = 0;
			int nMyIndex = 0;
			int nStart   = 0;
			// Loop 'till we find the nth newline character in strBuf;
			while(nMyIndex <= Index) {
				// Find the next newline character;
				nStart   = _strBuf.IndexOf("\r",nIndex2);
				// Set the return value to whatever is between the last two newline characters
				//  when we return this, it will be the string we want
				strRow   = _strBuf.Substring(nIndex2,nStart-nIndex2);
				// Start looking for newline characters from one character after
				// the last found newline character;
				nIndex2  = nStart + 2;
				// Every time we find a newline character, add to a counter
				//  when this whole thing exits, nMyIndex will be the "nth" newline character
				//  and strRow will be the "nth - 1" string
				nMyIndex++;
			}
			// Return the nth row of strBuf;
			return strRow;
		}

        // This lops down the line and then gets the particular cell
		public string GetCell(int RowIndex,int ColIndex) {	// RowIndex and ColumnIndex are 0-based, strBuf is 0-based
			int index = 0, nIndex, nMyIndex = 0;
			string strRow = GetRow(RowIndex);
			// Out-of-range indexes and empty rows give an empty string rather than an error.
			if(strRow == "" || ColIndex < 0 || ColIndex >= Columns)
				return "";

			// Get the "nth" cell from the row
			string strReturn = "";
			while(index < strRow.Length) {
				// Search from the current starting position (index) till the next tab character or
				// end of line if tab character isn't found
				nIndex = strRow.IndexOf("\t",index);
				// No tab left means the cell runs to the end of the row.
				if(nIndex == -1)
					nIndex = strRow.Length;
				// If the number of tabs == the nth cell requested, return that cell
				if(nMyIndex == ColIndex) {
					// Return the substr between the last two tab characters
					strReturn = strRow.Substring(index, nIndex - index);
					return strReturn;
				}
				// increment the counter, set starting to after index
				nMyIndex++;
				index = nIndex + 1;
			}
			// Reached when the row has fewer cells than asked for, including when it ends in an
			// empty cell after a tab.
			return "";
		}

		public int Rows {
			get { return _nRows; }
		}

		public int Columns {
			get { return _nColumns; }
		}
	}
}

/*
 * Builds and runs an editable document page as a WinForms control. BuildLayout turns an
 * SmclSubform's tables into nested Table, TableRow and TableCell controls, stacks each placed
 * table below the running nLastRowBottom and registers it in Tables. Editable cells, hyperlinks
 * and row selectors go into lists that OnMouseDown hit-tests, and editable cells are numbered by
 * their position in SimpleControlTableCells, which focus changes use to prepare the neighbouring
 * cells and deactivate the more distant ones. Values are saved through the check methods, whose
 * errors come back as ErrDataEventArgs and are either shown at once or held in CloseWarning while
 * _Rebuilding is set. Row insert, delete and Excel paste act on the selected row selector and
 * record the changed table's ID on the form's layout before changing the data. BuildLayout appends
 * without resetting Tables or nLastRowBottom, so Clear starts a fresh page, and FullWidth must be
 * set before building because every width is derived from it.
 */
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.GUI;
using Evnorio.Smcl.GUI.Controls;
using Evnorio.Smcl.GUI.Layout;
using Evnorio.Smcl.SOM;
using Evnorio.Smcl.UI;
using SMCLForms;
using SMCLForms.Layout;
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
namespace Evnorio.Smcl.GUI.Layout
{
	/// <summary>
	/// Derives from Control and paints its registered tables itself in OnPaint; its child controls
	/// are whatever PlaceInnerCellVLayout adds.
	/// </summary>
	public class DocPanel : Control
	{
		private const int border_width = 0;
		/// <summary>
		/// Main form, cast from the constructor argument; the panel uses it for the tree view, copy
		/// and paste menu state, the row insert and delete commands, the scroll size and the
		/// progress bar.
		/// </summary>
		public Form1 _formMain;
		private DocumentLayout _docLayout;
		/// <summary>
		/// Counters behind NextSelectorID and NextTableID; both restart at 0 in Clear, so the IDs
		/// are unique only within one build.
		/// </summary>
		private int _NextSelectorID;
		private int _NextTableID;
		/// <summary>
		/// Vertical position in pixels where the next top-level table is placed; it starts at 1 and
		/// grows by each placed table's height, plus one font height per extra line for array
		/// summaries.
		/// </summary>
		public int nLastRowBottom;
		/// <summary>
		/// Cell holding the focused editable control, or null; FocusedCellIndex is its position in
		/// SimpleControlTableCells and is -1 whenever FocusedCell is cleared.
		/// </summary>
		public TableCell FocusedCell;
		public int FocusedCellIndex;
		/// <summary>
		/// Editable cells in the order they were registered; the position in this list is the
		/// number used by focus preparation, freezing and SearchSimpleControlByIndex.
		/// </summary>
		public ArrayList SimpleControlTableCells;
		/// <summary>
		/// Hyperlink cells and row-selector cells are hit-tested in OnMouseDown; Clear empties both
		/// lists.
		/// </summary>
		public ArrayList HyperLinkCells;
		/// <summary>
		/// Tables placed through PlaceInnerCellVLayout, used for saving, painting, sizing and
		/// lookup by ID.
		/// </summary>
		public ArrayList Tables;
		public ArrayList RowSelectors;
		/// <summary>
		/// Height of a single-line TextBox in the panel font, measured at the start of each
		/// BuildLayout.
		/// </summary>
		public int ControlHeight;
		private int nFullWidth;
		private NavigateAnchorEvent navHandler;
		private ChangedEventHandler changedHandler;
		private bool _Painting;
		public Font LabelFont;
		public TableCell ErroneousCell;
		/// <summary>
		/// Subform shown by the last BuildLayout; UnlinkEventHandlers sets it back to null.
		/// </summary>
		private SmclSubform currentSubForm;
		/// <summary>
		/// One delegate to the layout's onChildrenChange, created in the constructor and passed to
		/// both the link and the unlink walks, so the same handler is added and removed.
		/// </summary>
		private EventHandler ChildrenChangeHandler;
		public Graphics grfx;
		/// <summary>
		/// True while Clear or BuildLayout runs; onErrDataMessage then keeps the error text instead
		/// of showing it.
		/// </summary>
		private bool _Rebuilding;
		/// <summary>
		/// Text of the last data error; it is null or empty when there is none, because
		/// onErrDataMessage clears it to null and ClearWarning clears it to an empty string.
		/// </summary>
		private string _CloseWarning;
		public event ChangedEventHandler Changed
		{
			// The Synchronized accessors lock on the panel instance while the handler list is
			// changed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.changedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.changedHandler -= value;
			}
		}
		/// <summary>
		/// Raises Changed with this panel as the sender; nothing happens when no handler is
		/// attached.
		/// </summary>
		protected virtual void OnChanged(EventArgs e)
		{
			if (this.changedHandler != null)
			{
				this.changedHandler(this, e);
			}
		}
		public DocumentLayout currentLayout
		{
			get
			{
				return this._docLayout;
			}
		}
		public SmclSubform currentForm
		{
			get
			{
				return this.currentSubForm;
			}
		}
		public string CloseWarning
		{
			get
			{
				return this._CloseWarning;
			}
		}
		public void ClearWarning()
		{
			this._CloseWarning = "";
		}
		/// <summary>
		/// Appends the cell and returns its position, which stays valid until Clear or the next
		/// BuildLayout empties the list. Example: with three cells already listed, the next one
		/// gets 3.
		/// </summary>
		public int AddSimpleControlToList(TableCell t)
		{
			this.SimpleControlTableCells.Add(t);
			return this.SimpleControlTableCells.Count - 1;
		}
		/// <summary>
		/// Returns null rather than throwing for an index outside the list, such as the -1 of a
		/// cleared FocusedCellIndex, and for an entry that is not a TableCell.
		/// </summary>
		public TableCell SearchSimpleControlByIndex(int index)
		{
			if (index < 0 || index >= this.SimpleControlTableCells.Count)
			{
				return null;
			}
			if (this.SimpleControlTableCells[index] is TableCell)
			{
				return (TableCell)this.SimpleControlTableCells[index];
			}
			return null;
		}
		/// <summary>
		/// Handles ErrDataFilled from the editable cells of Explicit and Layout tables; the message
		/// names the element in quotes when a name is given.
		/// </summary>
		private void onErrDataMessage(object sender, ErrDataEventArgs e)
		{
			// A ControlID of -1 clears the warning instead of reporting one.
			if (e.ControlID == -1L)
			{
				this._CloseWarning = null;
				return;
			}
			if (e.Name != null)
			{
				this._CloseWarning = "Элeмент \"" + e.Name + "\" " + e.Message;
			}
			else
			{
				this._CloseWarning = "Элeмент " + e.Message;
			}
			// During a rebuild the message is kept in CloseWarning instead of being shown, so it
			// is not displayed in the middle of layout construction.
			if (!this._Rebuilding)
			{
				MessageBox.Show(this, this._CloseWarning);
				this._CloseWarning = null;
			}
		}
		/// <summary>
		/// Moves keyboard focus to the main form's document tree view.
		/// </summary>
		private void onLastControlLeave(object sender, EventArgs e)
		{
			this._formMain.DocTreeView.Focus();
		}
		/// <summary>
		/// Pre-increments the counter, so the first ID after construction or Clear is 1 and 0 is
		/// never handed out.
		/// </summary>
		public int NextSelectorID()
		{
			return this._NextSelectorID = this._NextSelectorID + 1;
		}
		public int NextTableID()
		{
			return this._NextTableID = this._NextTableID + 1;
		}
		public int RowHeight
		{
			get
			{
				// The row height is 1.25 times the font height. Example: a 16 px font gives 20.
				return (int)(this.Font.Height * 1.25);
			}
		}
		/// <summary>
		/// Walks the child tree depth first: each Tag is cleared and every descendant is disposed
		/// before its parent, and the collection of the control passed in is emptied at the end.
		/// </summary>
		private void disposeChildControls(Control ctrl)
		{
			ctrl.Tag = null;
			foreach (Control control in ctrl.Controls)
			{
				if (control != null)
				{
					this.disposeChildControls(control);
					control.Dispose();
				}
			}
			ctrl.Controls.Clear();
		}
		/// <summary>
		/// On explicit disposal, disposes the child controls and the registered tables, then the
		/// Graphics created in the constructor, before the base Control cleanup runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (Control control in base.Controls)
				{
					if (control != null)
					{
						control.Dispose();
					}
				}
				base.Controls.Clear();
				foreach (Table table in this.Tables)
				{
					table.Dispose();
				}
				this.Tables.Clear();
				this.grfx.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Resets the panel to an empty page: the selection is dropped, every registered table
		/// disposed, the cell lists, focus and child controls cleared, the vertical cursor set back
		/// to 1 and both ID counters set to 0. currentSubForm and its event subscriptions are left
		/// as they are; UnlinkEventHandlers handles those.
		/// </summary>
		public void Clear()
		{
			try
			{
				// Set first so that errors raised while cells are torn down are held in
				// CloseWarning rather than shown.
				this._Rebuilding = true;
				// The selector is deselected before the table holding it is disposed.
				if (this.selectedArrayRow != null)
				{
					this.selectedArrayRow.Selected = false;
					this.selectedArrayRow = null;
				}
				this.ClearFocusedCell();
				foreach (Table table in this.Tables)
				{
					table.Dispose();
				}
				this.SimpleControlTableCells.Clear();
				this.HyperLinkCells.Clear();
				this.RowSelectors.Clear();
				this.FocusedCell = null;
				this.FocusedCellIndex = -1;
				this.Tables.Clear();
				if (base.Controls != null && base.Controls.Count > 0)
				{
					base.Controls.Clear();
				}
				this.nLastRowBottom = 1;
				this._NextSelectorID = 0;
				this._NextTableID = 0;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				// Cleared even when an exception was caught, so later data errors are shown again.
				this._Rebuilding = false;
			}
		}
		/// <summary>
		/// Searches the control tree depth first for the focused control and copies its whole text.
		/// A TextBox is tried first and a DateBox second; a failed cast throws and is swallowed, so
		/// the next type is tried. Break ends only the loop at the current level, so after a hit in
		/// a nested call the outer loops go on through the remaining siblings.
		/// </summary>
		public void Copy(Control ctrlStartFrom)
		{
			foreach (Control control in ctrlStartFrom.Controls)
			{
				if (control.Focused)
				{
					try
					{
						TextBox textBox = (TextBox)control;
						// The whole text is selected first, so Copy always takes the full value
						// rather than the user's selection.
						textBox.SelectAll();
						textBox.Copy();
						break;
					}
					catch (Exception)
					{
					}
					try
					{
						Evnorio.Smcl.GUI.Controls.DateBox dateControl = (Evnorio.Smcl.GUI.Controls.DateBox)control;
						dateControl.Copy();
						break;
					}
					catch (Exception)
					{
					}
					// A focused control of any other type ends the search at this level without
					// recursing into it.
					break;
				}
				this.Copy(control);
			}
		}
		/// <summary>
		/// Same search as Copy; the clipboard text replaces the whole text of a focused TextBox
		/// because that text is selected first.
		/// </summary>
		public void Paste(Control ctrlStartFrom)
		{
			foreach (Control control in ctrlStartFrom.Controls)
			{
				if (control.Focused)
				{
					try
					{
						TextBox textBox = (TextBox)control;
						textBox.SelectAll();
						textBox.Paste();
						break;
					}
					catch (Exception)
					{
					}
					try
					{
						Evnorio.Smcl.GUI.Controls.DateBox dateControl = (Evnorio.Smcl.GUI.Controls.DateBox)control;
						dateControl.Paste();
						break;
					}
					catch (Exception)
					{
					}
					break;
				}
				this.Paste(control);
			}
		}
		/// <summary>
		/// Same search as Copy; a focused TextBox is emptied and a focused DateBox gets the text
		/// "..".
		/// </summary>
		public void Del(Control ctrlStartFrom)
		{
			foreach (Control control in ctrlStartFrom.Controls)
			{
				if (control.Focused)
				{
					try
					{
						TextBox textBox = (TextBox)control;
						textBox.SelectAll();
						textBox.Text = "";
						break;
					}
					catch (Exception)
					{
					}
					try
					{
						Evnorio.Smcl.GUI.Controls.DateBox dateControl = (Evnorio.Smcl.GUI.Controls.DateBox)control;
						dateControl.Text = "..";
						break;
					}
					catch (Exception)
					{
					}
					break;
				}
				this.Del(control);
			}
		}
		/// <summary>
		/// Same search as Copy, but for TextBox only. With no DateBox branch and no break after a
		/// failed cast, the walk also continues into the focused control's own children.
		/// </summary>
		public void Undo(Control ctrlStartFrom)
		{
			foreach (Control control in ctrlStartFrom.Controls)
			{
				if (control.Focused)
				{
					try
					{
						TextBox textBox = (TextBox)control;
						textBox.SelectAll();
						textBox.Undo();
						break;
					}
					catch (Exception)
					{
					}
				}
				this.Undo(control);
			}
		}
		/// <summary>
		/// Same search as Copy; the whole text of the focused TextBox or DateBox is moved to the
		/// clipboard.
		/// </summary>
		public void Cut(Control ctrlStartFrom)
		{
			foreach (Control control in ctrlStartFrom.Controls)
			{
				if (control.Focused)
				{
					try
					{
						TextBox textBox = (TextBox)control;
						textBox.SelectAll();
						textBox.Cut();
						break;
					}
					catch (Exception)
					{
					}
					try
					{
						Evnorio.Smcl.GUI.Controls.DateBox dateControl = (Evnorio.Smcl.GUI.Controls.DateBox)control;
						dateControl.Cut();
						break;
					}
					catch (Exception)
					{
					}
					break;
				}
				this.Cut(control);
			}
		}
		/// <summary>
		/// Only this property updates LabelFont; assigning Font directly leaves LabelFont as it
		/// was.
		/// </summary>
		public Font font
		{
			get
			{
				return this.Font;
			}
			set
			{
				this.Font = value;
				// LabelFont is the panel font with underline style.
				this.LabelFont = this.Font;
				this.LabelFont = new Font(this.Font.Name, this.Font.Size, FontStyle.Underline);
			}
		}
		/// <summary>
		/// Selector of the currently selected array row, managed through SelectedRow; Clear and
		/// BuildLayout reset it.
		/// </summary>
		private Evnorio.Smcl.GUI.Controls.TableRowSelector selectedArrayRow = null;
		/// <summary>
		/// Selector ID remembered by InsertRow and InsertExcelRows before the data changes, and
		/// looked up by MakeSelectorVisible.
		/// </summary>
		private int CurrentSelectorID = 0;
		/// <summary>
		/// formMain must be a Form1, since the cast throws otherwise, and parent must already have
		/// its _panelParent set, because the background colour is copied from it. FullWidth is
		/// still 0 here, so the panel starts at zero width until FullWidth is set and BuildLayout
		/// runs.
		/// </summary>
		public DocPanel(Form formMain, DocumentLayout parent)
		{
			this.TabStop = false;
			this._Painting = false;
			this.FocusedCell = null;
			this._NextSelectorID = 0;
			this.SimpleControlTableCells = new ArrayList();
			this.HyperLinkCells = new ArrayList();
			this.RowSelectors = new ArrayList();
			this.FocusedCellIndex = -1;
			this.Tables = new ArrayList();
			this._NextTableID = 0;
			this._Rebuilding = false;
			this._formMain = (Form1)formMain;
			this._docLayout = parent;
			this.BackColor = this._docLayout._panelParent.BackColor;
			this.nLastRowBottom = 0;
			this.ErroneousCell = null;
			this.ChildrenChangeHandler = new EventHandler(this._docLayout.onChildrenChange);
			this.nLastRowBottom = 1;
			// Graphics kept for the panel's lifetime so that OnMouseDown can repaint row selectors
			// at once; Dispose releases it.
			this.grfx = base.CreateGraphics();
			this.Width = this.nFullWidth;
			this.ResizeRedraw = true;
		}
		/// <summary>
		/// Width in pixels on which every percentage width in the build is based; set it before
		/// BuildLayout.
		/// </summary>
		public int FullWidth
		{
			get
			{
				return this.nFullWidth;
			}
			set
			{
				this.nFullWidth = value;
			}
		}
		/// <summary>
		/// Saves the cell's value when it is editable, then recurses into its children in control
		/// order. A save that throws is shown in a message box and treated as no error, so the walk
		/// goes on. Every child must be a TableCell, since the foreach casts each one.
		/// </summary>
		private ErrDataEventArgs checkControl(TableCell tc)
		{
			ErrDataEventArgs errDataEventArgs = null;
			// The first cell that fails to save is scrolled into view and ends the search, so only
			// one error is reported per check.
			if (tc.isSimpleControl)
			{
				try
				{
					errDataEventArgs = tc.SaveValue(false);
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message);
				}
				if (errDataEventArgs != null)
				{
					try
					{
						this._docLayout._panelParent.ScrollControlIntoView(tc.ActivateSimpleControl());
					}
					catch (Exception ex2)
					{
						MessageBox.Show(this, ex2.Message);
					}
					return errDataEventArgs;
				}
			}
			foreach (TableCell tc2 in tc.Controls)
			{
				errDataEventArgs = this.checkControl(tc2);
				if (errDataEventArgs != null)
				{
					return errDataEventArgs;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns null when no editable cell has focus, error arguments with a Message when the
		/// focused value fails to save, and arguments with a null Message and the cell's
		/// SimpleNodeID when it saves.
		/// </summary>
		private ErrDataEventArgs checkFocusedControl()
		{
			ErrDataEventArgs errDataEventArgs = null;
			if (this.FocusedCell != null && this.FocusedCell.isSimpleControl && this.FocusedCell.isFocused())
			{
				errDataEventArgs = this.FocusedCell.SaveValue(false);
				if (errDataEventArgs != null)
				{
					this._docLayout._panelParent.ScrollControlIntoView(this.FocusedCell.ActivateSimpleControl());
				}
				else
				{
					// A successful save is still reported with a non-null result carrying no
					// Message, so callers can tell "saved" from "nothing focused".
					errDataEventArgs = new ErrDataEventArgs();
					errDataEventArgs.Message = null;
					errDataEventArgs.ControlID = this.FocusedCell.SimpleNodeID;
					errDataEventArgs.tCell = this.FocusedCell;
					errDataEventArgs.Name = null;
				}
				return errDataEventArgs;
			}
			return null;
		}
		/// <summary>
		/// Saves every editable cell under each registered table, in table order and depth first
		/// within a table, and stops at the first failure, whose cell has already been scrolled
		/// into view. Returns null when all values saved.
		/// </summary>
		public ErrDataEventArgs CheckAndSaveSimpleControls()
		{
			foreach (object current in this.Tables)
			{
				if (current is Table)
				{
					Table table = (Table)current;
					foreach (object control in table.Controls)
					{
						if (control is TableCell)
						{
							TableCell tc = (TableCell)control;
							ErrDataEventArgs errDataEventArgs = this.checkControl(tc);
							if (errDataEventArgs != null)
							{
								return errDataEventArgs;
							}
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Thin wrapper around checkFocusedControl with the same three outcomes; the row commands
		/// call it before changing the data.
		/// </summary>
		public ErrDataEventArgs CheckAndSaveFocusedControl()
		{
			ErrDataEventArgs errDataEventArgs = this.checkFocusedControl();
			if (errDataEventArgs != null)
			{
				return errDataEventArgs;
			}
			return null;
		}
		/// <summary>
		/// Returns -1 when no cell has focus.
		/// </summary>
		public long GetFocusedControlID()
		{
			if (this.FocusedCell == null)
			{
				return -1L;
			}
			return this.FocusedCell.SimpleNodeID;
		}
		public void ClearFocusedCell()
		{
			this.FocusedCell = null;
			this.FocusedCellIndex = -1;
		}
		/// <summary>
		/// Linear search of the editable cells by SimpleNodeID, where the first match wins. The
		/// control is prepared before focusing because the cell may have been deactivated by
		/// FreezeLongDistanceControls. Returns false when no cell has that ID.
		/// </summary>
		public bool SetFocusByID(long ControlID)
		{
			foreach (TableCell tableCell in this.SimpleControlTableCells)
			{
				if (tableCell.SimpleNodeID == ControlID)
				{
					tableCell.PrepareSimpleControl();
					tableCell.SetFocus();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Recursive variant that walks the panel, tables and cells instead of the editable-cell
		/// list, and focuses without preparing the control. Every child of a Table must be a
		/// TableRow, since each one is cast.
		/// </summary>
		private bool SetFocusByID(object startCtrl, long ControlID)
		{
			if (startCtrl is TableCell)
			{
				TableCell tableCell = (TableCell)startCtrl;
				if (tableCell.SimpleNodeID == ControlID)
				{
					tableCell.SetFocus();
					return true;
				}
				foreach (object current in tableCell.Controls)
				{
					if (this.SetFocusByID(current, ControlID))
					{
						return true;
					}
				}
				return false;
			}
			if (startCtrl is Table)
			{
				Table table = (Table)startCtrl;
				foreach (object current in table.Controls)
				{
					TableRow tableRow = (TableRow)current;
					if (this.SetFocusByID(tableRow, ControlID))
					{
						return true;
					}
				}
				return false;
			}
			if (startCtrl is DocPanel)
			{
				DocPanel docPanel = (DocPanel)startCtrl;
				foreach (Control current in docPanel.Controls)
				{
					if (this.SetFocusByID(current, ControlID))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Finds a table by the number stored in its TableTag, comparing string forms, so a tag of
		/// 7 matches 7L. Each registered table is tested before its nested tables are searched; the
		/// result is null when nothing matches.
		/// </summary>
		public Table GetTableByID(long TagVal)
		{
			Table result = null;
			string tagString = TagVal.ToString();
			foreach (Table table in this.Tables)
			{
				if (table.TableTag != null && table.TableTag.ToString() == tagString)
				{
					return table;
				}
				result = this.GetTableByID(table, TagVal);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}
		/// <summary>
		/// Depth-first search inside one cell. Every child must be a TableCell, since the foreach
		/// casts each one, and only children that are Tables are compared.
		/// </summary>
		private Table GetTableByID(TableCell startCtrl, long idToFind)
		{
			Table table = null;
			string tagString = idToFind.ToString();
			foreach (TableCell tableCell in startCtrl.Controls)
			{
				if (tableCell is Table)
				{
					table = (Table)tableCell;
					if (table.TableTag != null && table.TableTag.ToString() == tagString)
					{
						return table;
					}
				}
				table = this.GetTableByID(tableCell, idToFind);
				if (table != null)
				{
					return table;
				}
			}
			return null;
		}
		/// <summary>
		/// Finds the row whose SelectorID equals currentRowID and returns the SimpleNodeID of the
		/// first focusable cell in the row right after it. Returns -1 when the table is not found,
		/// when the row is missing or is the last one, when the next row has no focusable cell, or
		/// when an exception occurs.
		/// </summary>
		public long GetFirstControlInTheNextRow(long currentRowID, long TableIndex)
		{
			bool bPastCurrentRow = false;
			try
			{
				Table tableByID = this.GetTableByID(TableIndex);
				if (tableByID == null)
				{
					return -1L;
				}
				foreach (TableRow tableRow in tableByID.Controls)
				{
					// Only the first row after the match is examined; later rows are never
					// searched.
					if (bPastCurrentRow)
					{
						foreach (TableCell tableCell in tableRow.Controls)
						{
							if (tableCell.CanHaveFocus())
							{
								return tableCell.SimpleNodeID;
							}
						}
						return -1L;
					}
					if (tableRow.SelectorID == currentRowID)
					{
						bPastCurrentRow = true;
					}
				}
			}
			catch (Exception)
			{
				return -1L;
			}
			return -1L;
		}
		/// <summary>
		/// Same lookup as GetFirstControlInTheNextRow, but for the matching row itself; it returns
		/// -1 in the same failure cases.
		/// </summary>
		public long GetFirstControlInTheRow(long RowID, long TableIndex)
		{
			try
			{
				Table tableByID = this.GetTableByID(TableIndex);
				if (tableByID == null)
				{
					return -1L;
				}
				foreach (TableRow tableRow in tableByID.Controls)
				{
					if (tableRow.SelectorID == RowID)
					{
						foreach (TableCell tableCell in tableRow.Controls)
						{
							if (tableCell.CanHaveFocus())
							{
								return tableCell.SimpleNodeID;
							}
						}
						return -1L;
					}
				}
				return -1L;
			}
			catch (Exception)
			{
				return -1L;
			}
		}
		/// <summary>
		/// Forwards the flags of a cell's CopyPasteChanged event to the main form unchanged.
		/// </summary>
		private void onChangeCopyPasteMode(object sender, CopyPasteEventArgs e)
		{
			this._formMain.SetCopyPaste(e.Copy, e.Paste, e.Delete, e.Undo, e.Layout, e.VocControl);
		}
		/// <summary>
		/// Subscribes the layout's children-change handler on the shown subform and on each layout
		/// object under it. Each call adds another subscription, so call it once per build and pair
		/// it with UnlinkEventHandlers.
		/// </summary>
		public void LinkEventHandlers()
		{
			if (this.currentSubForm != null)
			{
				this.LinkEventHandlerRecursively(this.currentSubForm, this.ChildrenChangeHandler, true);
			}
		}
		/// <summary>
		/// Removes the handler from the object and from all its descendants, depth first.
		/// </summary>
		private void UnlinkEventHandlerRecursively(SmclLayoutObjectBase vLayout, EventHandler eHandler)
		{
			vLayout.ChildrenChange -= eHandler;
			foreach (SmclLayoutObjectBase child in vLayout.Children)
			{
				this.UnlinkEventHandlerRecursively(child, eHandler);
			}
		}
		/// <summary>
		/// bLinkToRoot chooses whether the starting object itself is subscribed; descendants are
		/// always subscribed.
		/// </summary>
		private void LinkEventHandlerRecursively(SmclLayoutObjectBase vLayout, EventHandler eHandler, bool bLinkToRoot)
		{
			if (bLinkToRoot)
			{
				vLayout.ChildrenChange += eHandler;
			}
			foreach (SmclLayoutObjectBase child in vLayout.Children)
			{
				this.LinkEventHandlerRecursively(child, eHandler, true);
			}
		}
		/// <summary>
		/// Also forgets the subform, so LinkEventHandlers does nothing until the next BuildLayout.
		/// </summary>
		public void UnlinkEventHandlers()
		{
			if (this.currentSubForm != null)
			{
				this.UnlinkEventHandlerRecursively(this.currentSubForm, this.ChildrenChangeHandler);
				this.currentSubForm = null;
			}
		}
		public bool Rebuilding
		{
			get
			{
				return this._Rebuilding;
			}
		}
		/// <summary>
		/// Builds the page for a subform: a one-row title table first, then each of the subform's
		/// tables stacked below it. New tables are appended to Tables and placed below the current
		/// nLastRowBottom, and neither is reset here. Exceptions from the build are shown in a
		/// message box, and the panel is still made visible, resized and its scroll size reported.
		/// Always returns true.
		/// </summary>
		public bool BuildLayout(SmclSubform subform)
		{
			Cursor.Current = Cursors.WaitCursor;
			// PageParams is created once per subform and cleared on later builds.
			if (subform.Tag["PageParams"] == null)
			{
				subform.Tag["PageParams"] = new PageParams(32000);
			}
			else if (subform.Tag["PageParams"] is PageParams)
			{
				((PageParams)subform.Tag["PageParams"]).Clear();
			}
			// A temporary TextBox is used to measure the height of a single-line edit control in
			// the panel font.
			TextBox textBox = new TextBox();
			textBox.Font = this.Font;
			this.ControlHeight = textBox.Height;
			textBox.Dispose();
			this.Width = this.nFullWidth;
			this._Rebuilding = true;
			this.ClearFocusedCell();
			// Toggling Enabled off and on is done for its side effects; the original state is
			// restored.
			bool enabled = base.Enabled;
			base.Enabled = false;
			base.Enabled = enabled;
			bool visible = this.Visible;
			// The panel stays hidden with layout suspended while controls are added; both are
			// restored in finally.
			this.Visible = false;
			base.SuspendLayout();
			// The build leaves no focused cell and no selected row, and the form's row insert and
			// delete commands stay disabled until a selector is chosen.
			this.SimpleControlTableCells.Clear();
			this.selectedArrayRow = null;
			this._formMain.DisableRowInserting();
			this._formMain.DisableRowDeleting();
			this.currentSubForm = subform;
			// The subform's DataSource must be an SmclNode; the title of its node type becomes the
			// page heading.
			string formTitle = ((SmclNode)subform.DataSource).NodeType.Title;
			TableCell tableCell = new TableCell(this);
			tableCell.Width = this.nFullWidth;
			tableCell.InsertTitle(0, formTitle, null);
			TableRow tableRow = new TableRow(this);
			tableRow.Width = this.nFullWidth;
			tableRow.Add(tableCell);
			tableRow.Close();
			Table table = new Table(this, this.nFullWidth);
			table.TableTag = null;
			table.Add(tableRow);
			table.Close();
			// The subform title is placed as a one-row table at the top, before the content tables
			// are stacked below it.
			this.PlaceInnerCellVLayout(this.nLastRowBottom, table);
			this.nLastRowBottom += table.Height;
			try
			{
				// Content tables go through the DocPanel overload, which places them directly on
				// this panel.
				this.BuildLayout(subform.Tables, this, this.nFullWidth);
				this._Rebuilding = false;
				// Only the first and last editable cells get live controls up front; the others
				// are prepared on demand as focus moves.
				if (this.SimpleControlTableCells.Count > 0)
				{
					TableCell edgeCell = (TableCell)this.SimpleControlTableCells[0];
					edgeCell.PrepareSimpleControl();
					if (this.SimpleControlTableCells.Count > 1)
					{
						edgeCell = (TableCell)this.SimpleControlTableCells[this.SimpleControlTableCells.Count - 1];
					}
					edgeCell.PrepareSimpleControl();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message);
			}
			finally
			{
				this._Rebuilding = false;
				base.ResumeLayout(false);
				this.Visible = visible;
				Cursor.Current = Cursors.Default;
				// The panel size is taken from the extent of the placed tables plus a
				// one-font-height margin, and passed to the form as its scroll size.
				int maxRight = 0;
				int maxBottom = 0;
				foreach (Table panelTable in this.Tables)
				{
					maxRight = Math.Max(maxRight, panelTable.Left + panelTable.Width);
					maxBottom = Math.Max(maxBottom, panelTable.Top + panelTable.Height);
				}
				this.Width = maxRight + this.Font.Height;
				this.Height = maxBottom + this.Font.Height;
				this._formMain.SetScrollSize(new Size(this.Width, this.Height));
			}
			return true;
		}
		/// <summary>
		/// Recomputes the panel size from the registered tables, as the end of BuildLayout does.
		/// Example: tables ending at right edges 700 and 820 with a 13 px font give a width of 833.
		/// </summary>
		public void ResizePanel()
		{
			int maxRight = 0;
			int maxBottom = 0;
			foreach (Table table in this.Tables)
			{
				maxRight = Math.Max(maxRight, table.Left + table.Width);
				maxBottom = Math.Max(maxBottom, table.Top + table.Height);
			}
			this.Width = maxRight + this.Font.Height;
			this.Height = maxBottom + this.Font.Height;
			this._formMain.SetScrollSize(new Size(this.Width, this.Height));
		}
		/// <summary>
		/// Fills tCell with one row per data row: an optional hyperlink cell for the row title,
		/// then one cell per data cell showing the node title, a colon and the value, linked to the
		/// row's anchor. Example: title Sum with value 5 shows Sum:5, and a null value shows Sum:.
		/// Cells without simple content stay empty but are still added.
		/// </summary>
		private void BuildSummaryTable_Structure(SmclTable table, ref Table tCell, int nWidth)
		{
			foreach (SmclTableRow smclTableRow in table.Rows)
			{
				TableRow tableRow = new TableRow(this);
				tableRow.Width = nWidth;
				if (smclTableRow.Title != null)
				{
					TableCell tableCell = new TableCell(this);
					tableCell.Width = this.nFullWidth;
					tableCell.InsertHyperLink(smclTableRow.Title, smclTableRow.Anchor);
					tableCell.FitSizeToContent();
					tableRow.Add(tableCell);
				}
				foreach (SmclTableCell smclTableCell in smclTableRow.Cells)
				{
					TableCell valueCell = new TableCell(this);
					valueCell.Border = 0;
					valueCell.Width = nWidth;
					valueCell.FullWidth = valueCell.Width;
					valueCell.Left = 0;
					if (smclTableCell.SimpleContent != null)
					{
						SmclSimpleNode simpleContent = smclTableCell.SimpleContent;
						SmclNodeType nodeType = simpleContent.NodeType;
						string titleString = nodeType.Title + ":";
						if (simpleContent.Value != null)
						{
							titleString += simpleContent.Value.ToString();
						}
						valueCell.InsertHyperLink(titleString, smclTableRow.Anchor);
					}
					valueCell.FitSizeToContent();
					tableRow.Add(valueCell);
				}
				tableRow.Close();
				tableRow.FitSizeToContent();
				tCell.Add(tableRow);
			}
			tCell.Close();
		}
		/// <summary>
		/// Fills tCell with a header row and then one row per data row, each led by a selector
		/// cell. The header uses the second data row's title when there are at least two rows and
		/// that row has a title, and a single space otherwise.
		/// </summary>
		private void BuildSummaryTable_Array(SmclTable table, ref Table tCell, int nWidth)
		{
			// Selector column width is one font height plus 2, e.g. 15 px for a 13 px font.
			int selectorWidth = this.Font.Height + 2;
			TableCell tableCell = null;
			string headerText = " ";
			if (table.Rows.Length > 1 && table.Rows[1].Title != null)
			{
				headerText = table.Rows[1].Title;
			}
			tableCell = new TableCell(this);
			tableCell.Width = this.nFullWidth;
			tableCell.InsertTitle(0, headerText, null);
			tableCell.FitSizeToContent();
			TableRow tableRow = new TableRow(this);
			tableRow.Width = this.nFullWidth;
			tableRow.Add(tableCell);
			tableRow.Close();
			tableRow.FitSizeToContent();
			tCell.Add(tableRow);
			tCell.cellBorder = 15;
			foreach (SmclTableRow smclTableRow in table.Rows)
			{
				TableRow dataRow = new TableRow(this);
				dataRow.Width = nWidth;
				tableCell = new TableCell(this);
				tableCell.Border = 5;
				tableCell.BorderColor = SystemColors.ControlText;
				tableCell.Width = selectorWidth;
				Evnorio.Smcl.GUI.Controls.TableRowSelector tableRowSelector = null;
				// The selector cell is added to every row, even one without a selector, so the
				// data columns stay aligned.
				if (smclTableRow.CanDuplicate || smclTableRow.CanDelete)
				{
					tableRowSelector = new Evnorio.Smcl.GUI.Controls.TableRowSelector(this);
					tableRowSelector.SmclRowTag = smclTableRow;
					tableCell.InsertSelector(tableRowSelector);
					tableRowSelector.Left = 3;
					tableRowSelector.Top = 2;
					dataRow.SelectorID = tableRowSelector.ID;
				}
				dataRow.Add(tableCell);
				foreach (SmclTableCell smclTableCell in smclTableRow.Cells)
				{
					tableCell = new TableCell(this);
					tableCell.Border = 5;
					tableCell.BorderColor = SystemColors.ControlText;
					tableCell.Left = 0;
					// Cell width is the cell's percentage of the width left after the selector
					// column, using integer division. Example: full width 800 and selector 15 with
					// 25% gives 785*25/100 = 196.
					tableCell.Width = (this.nFullWidth - selectorWidth) * smclTableCell.Width / 100;
					tableCell.FullWidth = tableCell.Width;
					string cellTitle = "";
					if (smclTableCell.Title != null)
					{
						cellTitle = smclTableCell.Title;
					}
					if (smclTableRow.Anchor != null)
					{
						tableCell.InsertHyperLink(cellTitle, smclTableRow.Anchor);
					}
					else
					{
						tableCell.InsertTitle(0, cellTitle, null);
					}
					// Each cell follows later value changes of its data cell through
					// onCellValueChange.
					smclTableCell.ValueChange += new EventHandler(tableCell.onCellValueChange);
					dataRow.Add(tableCell);
				}
				dataRow.Close();
				if (tableRowSelector != null)
				{
					// The selector is centred vertically once Close has fixed the row height.
					tableRowSelector.Top = (dataRow.Height - tableRowSelector.Height) / 2;
				}
				tCell.Add(dataRow);
			}
			tCell.Close();
		}
		/// <summary>
		/// Asks the cell that raised the event to follow its link; other senders are ignored.
		/// </summary>
		private void OnNavByLink(object sender, EventArgs ea)
		{
			if (sender is TableCell)
			{
				TableCell tableCell = (TableCell)sender;
				tableCell.NavByLink();
			}
		}
		/// <summary>
		/// Picks the summary kind from the parent layout's node type, or from the first row's data
		/// source when it has one, and builds that kind. Returns 1 for ARRAY, which callers turn
		/// into one font height of extra space, and 0 otherwise. An empty Rows array throws on
		/// Rows[0]; this is caught and shown, and tCell is left empty.
		/// </summary>
		private int BuildSummaryTable(SmclTable table, ref Table tCell, int nWidth)
		{
			int result = 0;
			try
			{
				string typeName = ((SmclNode)table.Parent.DataSource).NodeType.TypeName;
				if (table.Rows[0].DataSource != null)
				{
					typeName = table.Rows[0].DataSource.NodeType.TypeName;
				}
				// SummaryType is stored on the table so the caller can decide whether the table
				// gets an ID.
				tCell.SummaryType = typeName;
				switch (typeName)
				{
					case "STRUCTURE":
						this.BuildSummaryTable_Structure(table, ref tCell, nWidth);
						break;
					case "ARRAY":
						this.BuildSummaryTable_Array(table, ref tCell, nWidth);
						result = 1;
						break;
					default:
						MessageBox.Show(this, "Unknown type of the summary table");
						break;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Internal error (BuildSummaryTable):" + ex.Message);
			}
			return result;
		}
		/// <summary>
		/// Builds a grid where every row starts with a selector cell and the data cells sit at
		/// running percentage offsets of the full width. The table width is its percentage of the
		/// full width, or nWidth when it has none. Editable cells are wired to the panel's
		/// copy-paste and error handlers and to the layout's data change handler.
		/// </summary>
		private void BuildExplicitTable(SmclTable table, ref Table tCell, int nWidth)
		{
			TableCell tableCell = null;
			TableCell prevCell = null;
			tCell.Layout = "Explicit";
			tCell.cellBorder = 15;
			double cellWidth = 0.0;
			double leftPercent = 0.0;
			double widthPercent = 0.0;
			// The selector column is based on the font height minus 5, e.g. 8 px for a 13 px font.
			int selectorWidth = this.Font.Height - 5;
			int width = table.Width;
			if (width > 0)
			{
				tCell.Width = width * this.nFullWidth / 100;
			}
			else
			{
				tCell.Width = nWidth;
			}
			int rowIndex = 0;
			foreach (SmclTableRow smclTableRow in table.Rows)
			{
				int cellIndex = 0;
				Evnorio.Smcl.GUI.Controls.TableRowSelector tableRowSelector = null;
				TableRow tableRow = new TableRow(this);
				// Rows and cells record their positions, which PasteDataFromExcel and
				// InsertExcelRows use as grid coordinates; the selector cell is always column 0.
				tableRow.IndexInParent = rowIndex++;
				tableRow.Width = tCell.Width;
				// The selector column is selectorWidth px wide, expressed as a percentage of full width
				// plus 1. Example: font 13, full width 800 gives 8/800*100+1 = 2%, which is 16 px.
				leftPercent = selectorWidth * 100.0 / this.nFullWidth + 1.0;
				tableCell = new TableCell(this);
				tableCell.Border = (int)TableCell.CellBorder.Left;
				tableCell.BorderColor = SystemColors.ControlText;
				tableCell.Width = (int)(leftPercent * this.nFullWidth / 100.0);
				tableCell.Left = 0;
				tableCell.IndexInParent = cellIndex++;
				if (smclTableRow.CanDelete || smclTableRow.CanDuplicate)
				{
					tableRowSelector = new Evnorio.Smcl.GUI.Controls.TableRowSelector(this);
					tableRowSelector.SmclRowTag = smclTableRow;
					tableCell.InsertSelector(tableRowSelector);
					tableRowSelector.Left = 2;
					tableRowSelector.Top = 2;
					tableRow.SelectorID = tableRowSelector.ID;
				}
				tableRow.Add(tableCell);
				// prevCell starts out null in each row, so the selector cell is never trimmed.
				prevCell = null;
				foreach (SmclTableCell smclTableCell in smclTableRow.Cells)
				{
					widthPercent = 0.0;
					HorizontalBorder horizontalBorder = smclTableCell.HorizontalBorder;
					tableCell = new TableCell(this);
					tableCell.IndexInParent = cellIndex++;
					widthPercent = smclTableCell.Width;
					tableCell.Border = (int)TableCell.CellBorder.Left;
					// Every cell has its left border; TOP adds the top one and BOTTOM the bottom one.
					if ((horizontalBorder & HorizontalBorder.Top) != 0)
					{
						tableCell.Border += (int)TableCell.CellBorder.Top;
					}
					if ((horizontalBorder & HorizontalBorder.Bottom) != 0)
					{
						tableCell.Border += (int)TableCell.CellBorder.Bottom;
					}
					tableCell.BorderColor = SystemColors.ControlText;
					// Example with full width 800 and a 13 px font: the selector cell is 16 px, a
					// first 30% cell starts at 16 and is 241 px wide, and a next 20% cell starts
					// at 256 and is 161 px wide; since 256-16+1 = 241, the first cell keeps its
					// width.
					if (widthPercent > 0.0)
					{
						// Each cell starts at the running percentage and is 1 px wider than its
						// share so that neighbouring borders overlap.
						cellWidth = widthPercent * this.nFullWidth / 100.0 + 1.0;
						tableCell.Width = (int)cellWidth;
						tableCell.Left = (int)(leftPercent * this.nFullWidth / 100.0);
					}
					else
					{
						// A cell without a width spans nWidth from the left edge and does not move
						// the running offset.
						tableCell.Width = nWidth;
						tableCell.Left = 0;
					}
					leftPercent += widthPercent;
					// The previous cell is trimmed or stretched to end exactly where this one
					// starts, because integer rounding of the percentages can leave gaps.
					if (prevCell != null && prevCell.Width != tableCell.Left - prevCell.Left + 1)
					{
						prevCell.SetExplicitWidth(tableCell.Left - prevCell.Left + 1);
					}
					prevCell = tableCell;
					tableCell.TableType = "Explicit";
					tableCell.FullWidth = tableCell.Width;
					if (smclTableCell.SimpleContent != null)
					{
						SmclSimpleNode simpleContent = smclTableCell.SimpleContent;
						SmclNodeType nodeType = simpleContent.NodeType;
						string title = nodeType.Title;
						string typeName = nodeType.TypeName;
						string posTitle = nodeType.PosTitle.ToString();
						tableCell.AddSimpleControl("Explicit", simpleContent, tableCell.Width);
						tableCell.CopyPasteChanged += new CopyPasteEventHandler(this.onChangeCopyPasteMode);
						tableCell.ErrDataFilled += new ErrDataEventHandler(this.onErrDataMessage);
						tableCell.DataChanged += new DataChangeHandler(this._docLayout.onDataChange);
					}
					tableCell.FitHeightToContent();
					tableRow.Add(tableCell);
				}
				tableRow.Close();
				if (tableRowSelector != null)
				{
					// The selector is centred using the font height rather than its own height.
					tableRowSelector.Top = (tableRow.Height - this.Font.Height) / 2;
				}
				tCell.Add(tableRow);
			}
			tCell.Close();
		}
		/// <summary>
		/// Builds rows in which cells with a SKIPS of 1 or less sit side by side, while larger
		/// SKIPS values stack the cell under the earlier ones in the same row. Cells with complex
		/// content are built recursively into the cell through the TableCell overload of
		/// BuildLayout, and a nested layout that is not a Summary first gets its own title row in
		/// tCell.
		/// </summary>
		private void BuildNormalLayout(SmclTable table, ref Table tCell, int nWidth)
		{
			int tableWidth = table.Width;
			tCell.Layout = "Layout";
			foreach (SmclTableRow smclTableRow in table.Rows)
			{
				TableRow tableRow = new TableRow(this);
				if (tableWidth > 0)
				{
					// Row width is the table's percentage of the full width, e.g. 50% of 800 is
					// 400, or nWidth when the table has none.
					tableRow.Width = tableWidth * this.nFullWidth / 100;
				}
				else
				{
					tableRow.Width = nWidth;
				}
				if (smclTableRow.Title != null)
				{
					// Row titles are not supported in this layout; the user is told and the row is
					// still built.
					MessageBox.Show(this, "Row title in the normal layout" + smclTableRow.Title);
				}
				foreach (SmclTableCell smclTableCell in smclTableRow.Cells)
				{
					string strSkips = "1";
					int nSkips = 1;
					TableCell tableCell = new TableCell(this);
					tableCell.Border = 0;
					// Cells are at least 4 px wide.
					tableCell.Width = ((nWidth > 4) ? nWidth : 4);
					tableCell.FullWidth = tableCell.Width;
					tableCell.Left = 2;
					if (smclTableCell.SimpleContent != null)
					{
						SmclSimpleNode simpleContent = smclTableCell.SimpleContent;
						strSkips = simpleContent.NodeType["SKIPS"];
						SmclNodeType nodeType = simpleContent.NodeType;
						string title = nodeType.Title;
						string typeName = nodeType.TypeName;
						string posTitle = nodeType.PosTitle.ToString();
						// Simple controls start at the row's current right edge, so each one
						// follows the cells already added.
						tableCell.Left = tableRow.RightPos;
						tableCell.AddSimpleControl("Layout", simpleContent, tableCell.Width);
						tableCell.CopyPasteChanged += new CopyPasteEventHandler(this.onChangeCopyPasteMode);
						tableCell.ErrDataFilled += new ErrDataEventHandler(this.onErrDataMessage);
						tableCell.DataChanged += new DataChangeHandler(this._docLayout.onDataChange);
					}
					if (smclTableCell.ComplexContent != null)
					{
						// For complex content, SKIPS comes from the content's own node type and
						// replaces any value read above.
						strSkips = ((SmclNode)smclTableCell.ComplexContent.DataSource).NodeType["SKIPS"];
						string complexTitle = "";
						int complexTitlePos = 0;
						// Titles of nested Summary content are not placed here.
						if (smclTableCell.ComplexContent.DataSource != null && smclTableCell.ComplexContent.Tables[0].TableType.ToString() != "Summary")
						{
							complexTitle = ((SmclNode)smclTableCell.ComplexContent.DataSource).NodeType.Title;
							// The title position is PosTitle percent of the full width, e.g. 10
							// with a full width of 800 gives 80 px.
							complexTitlePos = ((SmclNode)smclTableCell.ComplexContent.DataSource).NodeType.PosTitle * this.nFullWidth / 100;
							if (complexTitle != "")
							{
								TableRow titleRow = new TableRow(this);
								titleRow.InsertTitle(complexTitlePos, complexTitle, this.font);
								titleRow.FitSizeToContent();
								tCell.Add(titleRow);
							}
						}
						int width = nWidth;
						if (width < 4)
						{
							width = 4;
						}
						this.BuildLayout(smclTableCell.ComplexContent.Tables, tableCell, width);
						tableCell.Left = 0;
					}
					tableCell.FitSizeToContent();
					// SKIPS gives vertical spacing. A value of 1 or less places the cell inline in
					// the row; N places it below the previous content after N-1 blank font-height
					// lines. Convert.ToInt32 throws on non-numeric text.
					if (strSkips != "")
					{
						// A missing SKIPS value (null) converts to 0 and is placed inline like 1.
						// Example: SKIPS 3 with a 13 px font places the cell 26 px below the row's
						// last stacked bottom.
						nSkips = Convert.ToInt32(strSkips);
					}
					if (nSkips <= 1)
					{
						tableRow.Add(tableCell);
					}
					else
					{
						// The stacked position is tracked in the row's own nLastRowBottom,
						// separate from the panel's.
						tableRow.PlaceInnerCellVLayout(tableRow.nLastRowBottom + this.Font.Height * (nSkips - 1), tableCell);
						tableRow.nLastRowBottom += tableCell.Height + this.Font.Height * (nSkips - 1);
					}
				}
				tableRow.Close();
				tableRow.FitSizeToContent();
				tCell.Add(tableRow);
			}
			tCell.Close();
		}
		/// <summary>
		/// Top-level variant: each table is built according to its type and stacked on this panel
		/// at nLastRowBottom. The table width is its percentage of the full width, or nWidth when
		/// it has none, while the builders still receive nWidth. An unknown type is reported and
		/// the empty table is still placed.
		/// </summary>
		public void BuildLayout(SmclTable[] sTables, DocPanel dp, int nWidth)
		{
			foreach (SmclTable table in sTables)
			{
				int width = table.Width;
				int extraLines = 0;
				Table newTable;
				if (width > 0)
				{
					newTable = new Table(this, width * this.nFullWidth / 100);
				}
				else
				{
					newTable = new Table(this, nWidth);
				}
				newTable.TableTag = null;
				string tableType = table.TableType.ToString();
				switch (tableType)
				{
					case "Layout":
						this.BuildNormalLayout(table, ref newTable, nWidth);
						break;
					case "Summary":
						extraLines = this.BuildSummaryTable(table, ref newTable, nWidth);
						// At the top level only array summaries get a table ID, but nested
						// summaries always get one.
						if (newTable.SummaryType == "ARRAY")
						{
							newTable.TableTag = this.NextTableID();
						}
						break;
					case "Explicit":
						this.BuildExplicitTable(table, ref newTable, nWidth);
						// Explicit tables always get an ID, which InsertRow and DeleteRow pass to
						// the layout as ChangedTableIndex.
						newTable.TableTag = this.NextTableID();
						break;
					default:
						MessageBox.Show(this, "Wrong table type:" + tableType);
						break;
				}
				// An array summary reserves one extra font-height of space above the table.
				if (extraLines > 0)
				{
					this.nLastRowBottom += this.Font.Height * extraLines;
				}
				this.PlaceInnerCellVLayout(this.nLastRowBottom, newTable);
				this.nLastRowBottom += newTable.Height;
			}
		}
		/// <summary>
		/// Nested variant: tables are stacked inside tc using the cell's own nLastRowBottom, and
		/// every Summary and Explicit table gets a table ID.
		/// </summary>
		public void BuildLayout(SmclTable[] sTables, TableCell tc, int nWidth)
		{
			foreach (SmclTable table in sTables)
			{
				int width = table.Width;
				int extraLines = 0;
				Table newTable;
				if (width > 0)
				{
					newTable = new Table(this, width * this.nFullWidth / 100);
				}
				else
				{
					newTable = new Table(this, nWidth);
				}
				newTable.TableTag = null;
				string tableType = table.TableType.ToString();
				switch (tableType)
				{
					case "Layout":
						this.BuildNormalLayout(table, ref newTable, nWidth);
						break;
					case "Summary":
						extraLines = this.BuildSummaryTable(table, ref newTable, nWidth);
						newTable.TableTag = this.NextTableID();
						break;
					case "Explicit":
						this.BuildExplicitTable(table, ref newTable, nWidth);
						newTable.TableTag = this.NextTableID();
						break;
					default:
						MessageBox.Show(this, "1. Wrong table type:" + tableType);
						break;
				}
				if (extraLines > 0)
				{
					// Nested tables stack inside the cell using the cell's own nLastRowBottom.
					tc.nLastRowBottom += this.Font.Height * extraLines;
				}
				tc.PlaceInnerCellVLayout(tc.nLastRowBottom, newTable);
				tc.nLastRowBottom += newTable.Height;
			}
		}
		/// <summary>
		/// Setting null deselects the row and disables both row commands. Setting a selector
		/// enables insert only when its row can be duplicated and delete only when it can be
		/// deleted; the selector's SmclRowTag must be an SmclTableRow.
		/// </summary>
		public Evnorio.Smcl.GUI.Controls.TableRowSelector SelectedRow
		{
			get
			{
				return this.selectedArrayRow;
			}
			set
			{
				if (value == null)
				{
					if (this.selectedArrayRow != null)
					{
						this.selectedArrayRow.Selected = false;
					}
					this.selectedArrayRow = null;
					this._formMain.DisableRowInserting();
					this._formMain.DisableRowDeleting();
					return;
				}
				// Selecting the same selector again does nothing; a new selection deselects the
				// old one and enables insert and delete according to the row's flags.
				if (!value.Equals(this.selectedArrayRow))
				{
					if (this.selectedArrayRow != null)
					{
						this.selectedArrayRow.Selected = false;
					}
					this.selectedArrayRow = value;
					this.selectedArrayRow.Selected = true;
					SmclTableRow smclTableRow = (SmclTableRow)this.selectedArrayRow.SmclRowTag;
					if (smclTableRow.CanDuplicate)
					{
						this._formMain.EnableRowInserting();
					}
					else
					{
						this._formMain.DisableRowInserting();
					}
					if (smclTableRow.CanDelete)
					{
						this._formMain.EnableRowDeleting();
						return;
					}
					this._formMain.DisableRowDeleting();
				}
			}
		}
		/// <summary>
		/// Marks the clicked selector as selected when it is not already; clicking a selected one
		/// does nothing. sender must be a TableRowSelector.
		/// </summary>
		public void RowSelector_Click(object sender)
		{
			Evnorio.Smcl.GUI.Controls.TableRowSelector tableRowSelector = (Evnorio.Smcl.GUI.Controls.TableRowSelector)sender;
			if (!tableRowSelector.Selected)
			{
				tableRowSelector.Selected = true;
			}
		}
		/// <summary>
		/// Returns the first selector among RowSelectors with the given ID, skipping cells without
		/// a selector; the result is null when none matches.
		/// </summary>
		private Evnorio.Smcl.GUI.Controls.TableRowSelector GetSelectorByID(int SelectorID)
		{
			foreach (TableCell tableCell in this.RowSelectors)
			{
				Evnorio.Smcl.GUI.Controls.TableRowSelector selector = tableCell.GetSelector();
				if (selector != null && selector.ID == SelectorID)
				{
					return selector;
				}
			}
			return null;
		}
		public void MakeSelectorVisible()
		{
			Evnorio.Smcl.GUI.Controls.TableRowSelector selectorByID = this.GetSelectorByID(this.CurrentSelectorID);
		}
		/// <summary>
		/// Compares with Equals against the parent's Tables array; positions start at 0.
		/// </summary>
		private long TableIndex(SmclTable table)
		{
			SmclVerticalLayout parent = table.Parent;
			long index = 0L;
			foreach (SmclTable smclTable in parent.Tables)
			{
				// Returns the position of the table within its parent, or -1 when it is not found.
				if (smclTable.Equals(table))
				{
					return index;
				}
				index += 1L;
			}
			return -1L;
		}
		/// <summary>
		/// Pastes the clipboard grid into an Explicit table, starting at the focused cell. Nothing
		/// happens for an empty clipboard, when no cell has focus, or when the table is not
		/// Explicit. Cells whose node type has a lookup get the text through SetVocValue, and the
		/// others through SetValue. Any exception hides the progress bar and is shown to the user.
		/// </summary>
		public void PasteDataFromExcel(ExcelClipBoard cb)
		{
			if (cb.Columns == 0 || cb.Rows == 0)
			{
				return;
			}
			if (this.FocusedCell == null)
			{
				return;
			}
			if (this.FocusedCell.TableType != "Explicit")
			{
				return;
			}
			try
			{
				// Column and row positions are IndexInParent values, so clipboard column 0 lands
				// on the focused cell even though each row's first cell is the selector.
				int firstColumn = this.FocusedCell.IndexInParent;
				int firstRow = this.FocusedCell.Parent.IndexInParent;
				TableCell table = this.FocusedCell.Parent.Parent;
				// The progress maximum is the last row index the loop may reach, not the number of
				// rows pasted, so the bar can end short of full.
				this._formMain.progressPanelBar.Maximum = Math.Min(table.Controls.Count, firstRow + cb.Rows);
				this._formMain.progressPanelBar.Value = 0;
				this._formMain.progressPanelBar.Visible = true;
				// Rows are walked from the focused row and columns from the focused cell, clipped
				// to both the clipboard size and the table size. Example: focus at row 3, column
				// 2, with a 4x3 clipboard, fills rows 3..6 and columns 2..4 where they exist.
				for (int i = firstRow; i < table.Controls.Count && i < firstRow + cb.Rows; i++)
				{
					this._formMain.progressPanelBar.PerformStep();
					TableRow tableRow = (TableRow)table.Controls[i];
					for (int j = firstColumn; j < tableRow.Controls.Count && j < firstColumn + cb.Columns; j++)
					{
						TableCell tableCell = (TableCell)tableRow.Controls[j];
						SmclSimpleNodeType nodeType = tableCell.SimpleNode.NodeType;
						// Read-only cells are skipped but still consume a clipboard column, so the
						// clipboard stays aligned with the table grid.
						if (!nodeType.IsReadOnly)
						{
							if (nodeType.Lookup == null)
							{
								tableCell.SetValue(cb.GetCell(i - firstRow, j - firstColumn));
							}
							else
							{
								tableCell.SetVocValue(cb.GetCell(i - firstRow, j - firstColumn));
							}
						}
					}
				}
				this._formMain.progressPanelBar.Visible = false;
				this._formMain.progressPanelBar.Value = 0;
			}
			catch (Exception ex)
			{
				this._formMain.progressPanelBar.Visible = false;
				MessageBox.Show(this, ex.Message);
			}
		}
		/// <summary>
		/// Pastes a clipboard block at the selected array row. Nothing happens without a selection,
		/// and an error in the focused control's value is shown, with that control reactivated,
		/// instead of changing any rows.
		/// </summary>
		public void InsertExcelRows(ExcelClipBoard ecb)
		{
			if (this.selectedArrayRow == null)
			{
				return;
			}
			// The focused value is saved first, and a row operation is refused while it holds a
			// validation error. A null Message means the save succeeded, and the args then carry
			// the focused control ID.
			ErrDataEventArgs errDataEventArgs = this.CheckAndSaveFocusedControl();
			if (errDataEventArgs != null && errDataEventArgs.Message != null)
			{
				string text = "Элемент \"";
				text = text + errDataEventArgs.Name + "\"" + errDataEventArgs.Message + ".\nНеобходимо заполнить элемент корректно\n";
				MessageBox.Show(text, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
				// The tree is resynchronised to the subform, the stored warning is dropped and the
				// cell's error mark is hidden before the faulty control is focused.
				this._formMain.SynchronizeTree(this.currentSubForm.GetAnchor());
				this.ClearWarning();
				errDataEventArgs.tCell.HideError();
				errDataEventArgs.tCell.ActivateSimpleControl();
				return;
			}
			// The selector ID is remembered before Duplicate or Delete, which can rebuild the
			// panel and replace every selector.
			this.CurrentSelectorID = this.selectedArrayRow.ID;
			try
			{
				SmclTableRow smclTableRow = (SmclTableRow)this.selectedArrayRow.SmclRowTag;
				if (smclTableRow.CanDuplicate)
				{
					// Reset to -1 first, so a table without an ID leaves no stale value.
					this._formMain.docLayout.ChangedTableIndex = -1L;
					if (this.selectedArrayRow == null)
					{
						return;
					}
					TableCell tableCell = (TableCell)this.selectedArrayRow.Tag;
					Table table = (Table)tableCell.Parent.Parent;
					if (table.TableTag != null)
					{
						this._formMain.docLayout.ChangedTableIndex = Convert.ToInt32(table.TableTag);
					}
					int originRow = -1;
					int originColumn = -1;
					// The paste origin is the focused cell only when it lies in the selected row;
					// otherwise it is the first editable cell of that row.
					if (this.FocusedCell == null || !this.FocusedCell.Parent.Equals(tableCell.Parent))
					{
						TableRow tableRow = (TableRow)tableCell.Parent;
						foreach (TableCell current in tableRow.Controls)
						{
							if (current.isSimpleControl)
							{
								originRow = current.Parent.IndexInParent;
								originColumn = current.IndexInParent;
								break;
							}
						}
					}
					else
					{
						originRow = this.FocusedCell.Parent.IndexInParent;
						originColumn = this.FocusedCell.IndexInParent;
					}
					int tableIndex = Convert.ToInt32(table.TableTag);
					this._docLayout.SetExcelCBParams(ecb, tableIndex, originRow, originColumn);
					// A multi-row clipboard first duplicates the selected row Rows-1 times; the
					// parameters stored with SetExcelCBParams tell the layout where to paste after
					// the rebuild. A single row pastes straight into the existing cells, from the
					// origin cell, which takes the focus first as it does after the rebuild.
					if (ecb.Rows > 1)
					{
						this._formMain.SetPanelText("Вставка новых строк из Excel...");
						this._formMain.Cursor = Cursors.WaitCursor;
						// Duplicate receives the number of extra rows; e.g. a 5-row clipboard adds
						// 4 rows.
						smclTableRow.Duplicate(ecb.Rows - 1);
						this._formMain.SetPanelText("");
						this._formMain.Cursor = Cursors.Default;
					}
					else if (originColumn >= 0)
					{
						// The origin cell is taken by its position in the selected row.
						TableCell originCell = (TableCell)((TableRow)tableCell.Parent).Controls[originColumn];
						originCell.ActivateSimpleControl();
						this.FocusedCell = originCell;
						this.PasteDataFromExcel(ecb);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message);
			}
		}
		/// <summary>
		/// Duplicates the selected array row once, after saving the focused control; a save error
		/// is shown and the rows are left unchanged. The focused control's ID and the table's ID
		/// are stored on the layout before Duplicate is called.
		/// </summary>
		public void InsertRow()
		{
			if (this.selectedArrayRow == null)
			{
				return;
			}
			ErrDataEventArgs errDataEventArgs = this.CheckAndSaveFocusedControl();
			if (errDataEventArgs != null && errDataEventArgs.Message != null)
			{
				string text = "Элемент \"";
				text = text + errDataEventArgs.Name + "\"" + errDataEventArgs.Message + ".\nНеобходимо заполнить элемент корректно\n";
				MessageBox.Show(text, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
				this._formMain.SynchronizeTree(this.currentSubForm.GetAnchor());
				this.ClearWarning();
				errDataEventArgs.tCell.HideError();
				errDataEventArgs.tCell.ActivateSimpleControl();
				return;
			}
			this.CurrentSelectorID = this.selectedArrayRow.ID;
			try
			{
				SmclTableRow smclTableRow = (SmclTableRow)this.selectedArrayRow.SmclRowTag;
				if (smclTableRow.CanDuplicate)
				{
					// On success the args carry the focused control ID, so focus can be restored
					// after the layout rebuilds.
					if (errDataEventArgs != null)
					{
						this._formMain.docLayout.SetFocusedControlID(errDataEventArgs.ControlID);
					}
					this._formMain.docLayout.ChangedTableIndex = -1L;
					if (this.selectedArrayRow != null)
					{
						TableCell tableCell = (TableCell)this.selectedArrayRow.Tag;
						Table table = (Table)tableCell.Parent.Parent;
						// The table tag is set to a sequence number for Explicit tables and array
						// summaries, so the changed table can be found again by that number after
						// the rebuild.
						this._formMain.docLayout.ChangedTableIndex = Convert.ToInt32(table.TableTag);
					}
					smclTableRow.Duplicate();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message);
			}
		}
		/// <summary>
		/// Deletes the selected array row on the same terms as InsertRow: the focused control must
		/// save without error, and the focused control's ID and the table's ID are recorded first.
		/// Unlike InsertRow, it does not update CurrentSelectorID.
		/// </summary>
		public void DeleteRow()
		{
			if (this.selectedArrayRow == null)
			{
				return;
			}
			ErrDataEventArgs errDataEventArgs = this.CheckAndSaveFocusedControl();
			if (errDataEventArgs != null && errDataEventArgs.Message != null)
			{
				string text = "Элемент \"";
				text = text + errDataEventArgs.Name + "\"" + errDataEventArgs.Message + ".\nНеобходимо заполнить элемент корректно\n";
				MessageBox.Show(text, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
				this._formMain.SynchronizeTree(this.currentSubForm.GetAnchor());
				this.ClearWarning();
				errDataEventArgs.tCell.HideError();
				errDataEventArgs.tCell.ActivateSimpleControl();
				return;
			}
			try
			{
				SmclTableRow smclTableRow = (SmclTableRow)this.selectedArrayRow.SmclRowTag;
				if (smclTableRow.CanDelete)
				{
					if (errDataEventArgs != null)
					{
						this._formMain.docLayout.SetFocusedControlID(errDataEventArgs.ControlID);
					}
					this._formMain.docLayout.ChangedTableIndex = -1L;
					if (this.selectedArrayRow != null)
					{
						TableCell tableCell = (TableCell)this.selectedArrayRow.Tag;
						Table table = (Table)tableCell.Parent.Parent;
						this._formMain.docLayout.ChangedTableIndex = Convert.ToInt32(table.TableTag);
					}
					smclTableRow.Delete();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message);
			}
		}
		/// <summary>
		/// Returns the cell at the given zero-based position in the panel-wide count, or null when
		/// there are fewer cells.
		/// </summary>
		public TableCell NavigateToCell(int ItemToFind)
		{
			int currentItem = 0;
			return this.NavigateToCell(this, ref currentItem, ItemToFind);
		}
		/// <summary>
		/// Cells are counted depth first in control order; a cell is counted before its children.
		/// </summary>
		public TableCell NavigateToCell(object ctrl, ref int currentItem, int ItemToFind)
		{
			TableCell found = null;
			if (ctrl is DocPanel)
			{
				DocPanel docPanel = (DocPanel)ctrl;
				// Every child of the panel must be a Table, since the foreach casts each one.
				foreach (Table childTable in docPanel.Controls)
				{
					found = this.NavigateToCell(childTable, ref currentItem, ItemToFind);
					if (found != null)
					{
						return found;
					}
				}
				return null;
			}
			if (ctrl is Table)
			{
				Table table = (Table)ctrl;
				foreach (object current in table.Controls)
				{
					if (current is TableCell)
					{
						TableCell cell = (TableCell)current;
						// Example: a table whose first child X has children A and B counts X as 0,
						// A as 1 and B as 2.
						if (currentItem == ItemToFind)
						{
							return cell;
						}
						currentItem++;
						found = this.NavigateToCell(current, ref currentItem, ItemToFind);
						if (found != null)
						{
							return found;
						}
					}
				}
				return null;
			}
			if (!(ctrl is TableCell))
			{
				return null;
			}
			TableCell parentCell = (TableCell)ctrl;
			foreach (object current in parentCell.Controls)
			{
				if (current is TableCell)
				{
					TableCell cell = (TableCell)current;
					if (currentItem == ItemToFind)
					{
						return cell;
					}
					currentItem++;
					found = this.NavigateToCell(current, ref currentItem, ItemToFind);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Places a table or control at yPos with a fixed left offset of 2 px. A table is also
		/// registered in Tables and asked to place its simple controls, and an object that is not a
		/// Control is ignored.
		/// </summary>
		public void PlaceInnerCellVLayout(int yPos, object innerCell)
		{
			if (innerCell is Table)
			{
				Table table = (Table)innerCell;
				table.Top = yPos;
				table.Left = 2;
				this.Tables.Add(table);
				table.PlaceSimpleControls(table);
			}
			// A Table is both registered in Tables and added as a child control, because the
			// second test also matches it.
			if (innerCell is Control)
			{
				Control control = (Control)innerCell;
				control.Top = yPos;
				base.Controls.Add(control);
				control.Left = 2;
			}
		}
		/// <summary>
		/// Nothing is painted when no tables are registered; errors during painting are shown in a
		/// message box.
		/// </summary>
		public void PaintTables(Graphics grfx, Rectangle cr)
		{
			if (this.Tables.Count == 0)
			{
				return;
			}
			try
			{
				foreach (Table table in this.Tables)
				{
					// A table is painted when its top or bottom edge falls inside the clip
					// rectangle or the table spans the whole rectangle. A zero-height clip paints
					// every table.
					if (cr.Height == 0 || (table.Top >= cr.Top && table.Top <= cr.Bottom) || (table.Top + table.Height >= cr.Top && table.Top + table.Height <= cr.Bottom) || (table.Top <= cr.Top && table.Top + table.Height >= cr.Bottom))
					{
						// Example: with a clip from 100 to 300, a table from 50 to 150 is painted
						// and a table from 400 to 500 is not.
						table.Paint(grfx, Pens.Black, Brushes.Black, cr);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message);
			}
		}
		/// <summary>
		/// Base painting runs first, then the tables are painted over it within the clip rectangle.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			Point autoScrollPosition = this._formMain.AutoScrollPosition;
			Rectangle clipRectangle = pe.ClipRectangle;
			base.OnPaint(pe);
			this.PaintTables(pe.Graphics, clipRectangle);
		}
		/// <summary>
		/// Prepares the editable cells just before and just after Index in the list, skipping the
		/// ends. Example: Index 0 prepares only cell 1, and the last index prepares only the cell
		/// before it.
		/// </summary>
		public void PrepareNextAndPrevControls(int Index)
		{
			if (Index > 0)
			{
				TableCell prevCell = (TableCell)this.SimpleControlTableCells[Index - 1];
				prevCell.PrepareSimpleControl();
			}
			if (Index < this.SimpleControlTableCells.Count - 1)
			{
				TableCell nextCell = (TableCell)this.SimpleControlTableCells[Index + 1];
				nextCell.PrepareSimpleControl();
			}
		}
		/// <summary>
		/// Moves the focus bookkeeping to tc, then deactivates the other editable cells, leaving
		/// alone the list ends, the previous focus and the cells next to tc.
		/// </summary>
		private void PrepareControl(TableCell tc)
		{
			int prevIndex = -1;
			if (this.FocusedCell != null)
			{
				prevIndex = this.FocusedCell.SimpleControlIndexOnPanel;
			}
			this.FocusedCell = tc;
			tc.PrepareSimpleControl();
			this.FocusedCellIndex = tc.SimpleControlIndexOnPanel;
			// The previous index is captured before FocusedCell is replaced, so the cell being
			// left keeps its live control while the freeze pass runs.
			this.FreezeLongDistanceControls(prevIndex);
			this.PrepareNextAndPrevControls(tc.SimpleControlIndexOnPanel);
		}
		/// <summary>
		/// Coordinates are in panel client pixels. Each selector cell under the pointer is clicked
		/// and repainted at once with the panel's cached Graphics, and that loop does not stop at
		/// the first hit.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs mea)
		{
			// Editable cells are tested first, then hyperlinks, then row selectors. A click inside
			// an editable cell or a link returns at once, while selector clicks still reach the
			// base handler.
			for (int i = 0; i < this.SimpleControlTableCells.Count; i++)
			{
				TableCell cell = (TableCell)this.SimpleControlTableCells[i];
				if (cell.MouseInside(mea.X, mea.Y))
				{
					this.PrepareControl(cell);
					// Preparing neighbours on enter is switched off while SetFocus runs, because
					// PrepareControl has already done it, and is switched back on afterwards.
					cell._bPerpareNextAndPrevOnEnter = false;
					cell.SetFocus();
					cell.ExpandVocControl();
					cell._bPerpareNextAndPrevOnEnter = true;
					return;
				}
			}
			for (int j = 0; j < this.HyperLinkCells.Count; j++)
			{
				TableCell linkCell = (TableCell)this.HyperLinkCells[j];
				if (linkCell.MouseInside(mea.X, mea.Y) && linkCell.LinkAnchor != null)
				{
					linkCell.LinkAnchor.Navigate();
					return;
				}
			}
			for (int k = 0; k < this.RowSelectors.Count; k++)
			{
				TableCell selectorCell = (TableCell)this.RowSelectors[k];
				if (selectorCell.MouseInside(mea.X, mea.Y))
				{
					selectorCell.SelectorClick();
					Rectangle cr = selectorCell.InvalidateCellArea();
					selectorCell.Paint(this.grfx, Pens.Black, Brushes.Black, cr);
				}
			}
			base.OnMouseDown(mea);
		}
		/// <summary>
		/// Deactivates editable cells far from the focused one and is called by PrepareControl. The
		/// window is built from list positions while the exception compares
		/// SimpleControlIndexOnPanel, so the two numberings must agree.
		/// </summary>
		public void FreezeLongDistanceControls(int prevIndex)
		{
			if (this.FocusedCell == null)
			{
				return;
			}
			if (this.FocusedCellIndex == -1)
			{
				return;
			}
			// Below four editable cells nothing is frozen; the first and last cells are never
			// frozen either, because both loops stop one short of each end.
			if (this.SimpleControlTableCells.Count < 4)
			{
				return;
			}
			// Every editable cell outside the window focused-1 .. focused+1 is deactivated, except
			// the previously focused one. Example: 10 cells, focus at 5, previous 2: cells 1, 3
			// and 7..8 are deactivated.
			int start = 1;
			int end = this.FocusedCellIndex - 1;
			for (int i = start; i < end; i++)
			{
				TableCell tableCell = (TableCell)this.SimpleControlTableCells[i];
				if (tableCell.SimpleControlIndexOnPanel != prevIndex)
				{
					tableCell.DeactivateSimpleControl();
				}
			}
			start = this.FocusedCellIndex + 2;
			end = this.SimpleControlTableCells.Count - 1;
			for (int j = start; j < end; j++)
			{
				TableCell tableCell = (TableCell)this.SimpleControlTableCells[j];
				if (tableCell.SimpleControlIndexOnPanel != prevIndex)
				{
					tableCell.DeactivateSimpleControl();
				}
			}
		}
	}
}

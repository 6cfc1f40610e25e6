/*
 * Binds one node of a document tree to an on-screen editor and lays it out as one cell in a tree
 * of cells drawn on a DocPanel. Cells nest through Controls and Parent. Positions are kept
 * relative to the parent cell and turned into panel coordinates by walking up the Parent chain. An
 * editable field can start as a lightweight CellControl placeholder that the cell paints itself.
 * ActivateSimpleControl or SetValue later builds the real WinForms control through
 * PrepareSimpleControl and AddSimpleControl, and DeactivateSimpleControl saves the value and
 * destroys that control again. SaveValue validates the control's text, writes it into the node's
 * Value and reports problems through ErrDataFilled. Focus and error state are shared with the
 * owner panel through FocusedCell, FocusedCellIndex and ErroneousCell.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Evnorio.Smcl.SOM;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.UI;
using Evnorio.Smcl.GUI.Controls;


namespace Evnorio.Smcl.GUI.Layout {
	/// <summary>
	/// A cell is either a container of child cells or a leaf holding a title, fixed text, a live
	/// control and/or a painted placeholder. The Insert methods grow Height as they add content, so
	/// the order title-then-control matters for the final height.
	/// </summary>
	public class TableCell {
		/// <summary>
		/// Neither label is added to the panel's control collection. Paint draws their text inside
		/// their Rect, shifted by the cell's absolute corner, and their Top and Height feed every
		/// height calculation below.
		/// </summary>
		private CellLabel labelTitle, labelFixedText;

		public int IndexInParent;		
		/// <summary>
		/// Holds child cells added by Add and the PlaceInnerCell methods. Paint casts every entry
		/// to TableCell, while FitSizeToContent also accepts plain WinForms controls.
		/// </summary>
		public ArrayList Controls;
		private Color _BorderColor;
		private Color _ForeColor, _ControlBackColor, _LinkColor;

		private DocPanel _ownerPanel;
		private SmclSimpleNode smclSimpleNode;
		private bool _bEditable;

		/// <summary>
		/// objControl is the live WinForms editor, and InsertControl points its Tag back at this
		/// cell. objInactive is the placeholder drawn by Paint while no live control exists.
		/// </summary>
		private System.Windows.Forms.Control objControl;
		private CellControl objInactive;
		/// <summary>
		/// When true, the Insert methods build only a placeholder on the first call. The live
		/// control is created later from that placeholder by PrepareSimpleControl. When false, they
		/// build the live control directly.
		/// </summary>
		private bool CanBeInactive;

		/// <summary>
		/// This is the cell's slot in the panel's list of editable controls, filled by
		/// AddSimpleControlToList during a rebuild. It is reused as the control's TabIndex and
		/// passed to the panel's neighbour preparation in onEnter. It stays at -1 when the cell was
		/// never registered.
		/// </summary>
		public int SimpleControlIndexOnPanel=-1;
		public string TableType;

		private const int border_width = 0;

		/// <summary>
		/// When set, entering the control makes this cell the panel's focused cell and lets the
		/// panel freeze and prepare controls around it.
		/// </summary>
		public bool _bPerpareNextAndPrevOnEnter = true;
		public TableCell Parent = null;
		public object Tag = null;

		public string SummaryType = "";

		/// <summary>
		/// Shared by all cells. Each constructor call resets it to null, and AddSimpleControl sets
		/// it for every node whose EDIT attribute is TRUE.
		/// </summary>
		private static TableCell _LastSimpleControl=null;

		/// <summary>
		/// Lets HideError return early when no error is shown, so colours set after construction
		/// are not reset on every focus.
		/// </summary>
		private bool bError = false;

		/// <summary>
		/// The four flags are combined as bits in cellBorder and tested one by one in Paint.
		/// </summary>
		[Flags]
		public enum CellBorder { Top=1, Bottom=2, Left=4, Right=8 }
		/// <summary>
		/// The initializer turns on all four sides (value 15), but the constructor sets the field
		/// back to 0, so a new cell draws no border until Border is assigned.
		/// </summary>
		public int cellBorder=(int)CellBorder.Top+(int)CellBorder.Bottom+(int)CellBorder.Left+(int)CellBorder.Right;
		/// <summary>
		/// Full document width in pixels, set through FullWidth. AddSimpleControl uses it to turn
		/// percentage positions into pixels.
		/// </summary>
		int nFullWidth;
		public int nLastRowBottom=1;
		public string Layout="";
		public int nLastColLeft=1;
		/// <summary>
		/// The delegates are created once in the constructor so the same instances can be attached
		/// in AddSimpleControl and detached in DeactivateSimpleControl and Dispose.
		/// </summary>
		EventHandler ChangeDataHandler, OnEnterHandler, OnLeaveHandler, OnLinkNavHandler;
		public event CopyPasteEventHandler CopyPasteChanged;
		public event ErrDataEventHandler ErrDataFilled;
		public event DataChangeHandler DataChanged;
		/// <summary>
		/// Position relative to the parent cell's origin, or to the panel when Parent is null, plus
		/// the cell's size. GetAbsolutePosition and Paint add up these offsets.
		/// </summary>
		public Rectangle CellRect;

		public Rectangle Rect { get { return CellRect; } set { CellRect = value; } }
		/// <summary>
		/// The Left and Top setters move the cell without changing its width or height.
		/// </summary>
		public int Left { get { return CellRect.Left; } set { CellRect.X = value; } }
		public int Top  { get { return CellRect.Top; } set { CellRect.Y = value; } }
		public int Height { get { return CellRect.Height; } set { CellRect.Height = value; } }
		public int Width { get { return CellRect.Width; } set { CellRect.Width = value; } }

		/// <summary>
		/// Non-null only when the placeholder is the SmclLinkLabel built by InsertHyperLink and
		/// that label has an anchor.
		/// </summary>
		public SmclAnchor LinkAnchor
		{get {
			 if (objInactive == null) return null;
			 if (objInactive is SmclLinkLabel) {
				 SmclLinkLabel objLabel = (SmclLinkLabel)objInactive;
				 return objLabel.LinkAnchor; }
			 return null;
		 }
		}

		/// <summary>
		/// True when a live control exists and either a node is bound to the cell or the control is
		/// a LinkLabel. It is false for a cell that only has a placeholder.
		/// </summary>
		public bool HasControl
		{get {
			if (objControl == null) {
				return false;}
			if (isSimpleControl) { return true;}
			if (objControl is System.Windows.Forms.LinkLabel) { return true;}
			return false;}}

		/// <summary>
		/// A cell with a node can take focus even without a live control, because
		/// ActivateSimpleControl can build one from the placeholder.
		/// </summary>
		public bool CanHaveFocus()
		{if (!isSimpleControl) {return false;}
			if (objControl == null && objInactive == null) {return false;}
			return true;
		}

		public System.Windows.Forms.Control InnerControl {get { return objControl; }}

		public bool isSimpleControl {get { return (smclSimpleNode != null); }}
		public long SimpleNodeID
		{get { if (smclSimpleNode == null) return -1; else return smclSimpleNode.ID; }}

		public bool isFocused()
		{return (smclSimpleNode != null && objControl != null && objControl.Focused);}

		/// <summary>
		/// Does nothing while only the placeholder exists. ActivateSimpleControl is the path that
		/// creates the control first and then focuses it.
		/// </summary>
		public void SetFocus()
		{if (smclSimpleNode != null && objControl != null) objControl.Focus(); }


		/// <summary>
		/// Only the live control's background changes at once. The stored ControlBackColor is also
		/// the brush colour Paint uses for a placeholder, so a placeholder shows the error colour
		/// on its next repaint.
		/// </summary>
		public void ShowError()
		{bError = true;
			ForeColor = Color.Red;
			ControlBackColor = Color.Pink;
			if (objControl != null) objControl.BackColor = ControlBackColor;
		}

		/// <summary>
		/// Restores ControlText and White, which are not the WindowText and Window defaults the
		/// constructor set. After one error, a cell's colours differ from those of a cell that
		/// never had one.
		/// </summary>
		public void HideError()
		{if (bError == false) return;
			bError = false;
			ForeColor = SystemColors.ControlText;
			ControlBackColor = Color.White;
			if (objControl != null) objControl.BackColor = ControlBackColor;
		}

		protected virtual void OnCopyPasteChanged(CopyPasteEventArgs e)
		{if (CopyPasteChanged != null) CopyPasteChanged(this, e);}  

		/// <summary>
		/// Public handler that copies the Title of the sending SmclTableCell into the live
		/// LinkLabel. Senders of any other type, or cells without a LinkLabel, are ignored.
		/// </summary>
		public void onCellValueChange (object sender, System.EventArgs ea)
		{
			if (sender is SmclTableCell) {
				SmclTableCell c = (SmclTableCell)sender;
				if (objControl is System.Windows.Forms.LinkLabel) 
					UpdateHyperLink(c.Title);
			}
		}

		/// <summary>
		/// Attached by AddSimpleControl to checkboxes of boolean vocabulary nodes, where the
		/// checkbox Tag holds the node itself rather than this cell. The node is therefore read
		/// from Tag.
		/// </summary>
		protected void onBoolVocValueChanged (object sender, System.EventArgs ea)
		{if (sender is System.Windows.Forms.CheckBox) {
			 System.Windows.Forms.CheckBox objChck = (System.Windows.Forms.CheckBox)sender;
			 SmclSimpleNode dNode = (SmclSimpleNode)objChck.Tag;
			 dNode.Value = objChck.Checked;
			}
		}

		/// <summary>
		/// Wrapped by ChangeDataHandler. A checkbox's state is copied into the node here; other
		/// controls write their values in SaveValue. DataChanged is then raised with empty
		/// arguments whatever the control type.
		/// </summary>
		protected virtual void onDataChanged (object sender, System.EventArgs ea) {
			if (objControl is System.Windows.Forms.CheckBox)
				smclSimpleNode.Value = ((System.Windows.Forms.CheckBox)objControl).Checked;
			EventArgs e = new EventArgs();
			if (DataChanged != null) DataChanged(this, e);
		}

		public int FullWidth {set{nFullWidth = value;}}
		public int Border {get{return cellBorder;} set{cellBorder = value;}}
		public Color BorderColor {set{_BorderColor = value;} get{return _BorderColor;}}
		public Color ForeColor {set{_ForeColor = value;} get{return _ForeColor;}}
		public Color ControlBackColor {set{_ControlBackColor = value;} get{return _ControlBackColor;}}
		public Color LinkColor {set{_LinkColor = value;} get{return _LinkColor;}}

		/// <summary>
		/// Setting Parent is what lets GetAbsolutePosition and Paint reach this child's ancestors.
		/// </summary>
		public void Add(TableCell InnerCell) {this.Controls.Add(InnerCell); InnerCell.Parent = this;}

		/// <summary>
		/// Resets every layout field. cellBorder and Height start at 0, so the Insert and Fit
		/// methods must size the cell before it paints anything visible.
		/// </summary>
		public TableCell (DocPanel ownerPanel) {	
			Parent = null;
			IndexInParent = -1;
			this.Layout = "";
			SummaryType = "";
			SimpleControlIndexOnPanel = -1;
			_bPerpareNextAndPrevOnEnter = true;
			Tag = null;
			cellBorder = 0;
			BorderColor = Color.Black;
			labelTitle = null;
			objControl = null;
			objInactive = null;
			CanBeInactive = false;
			labelFixedText = null;
			nLastRowBottom = 1;
			nLastColLeft = 1;
			Height = 0;
			// This handler is handed to the Insert methods and subscribed to each control's change
			// event, so every edit ends in onDataChanged.
			this.ChangeDataHandler = new EventHandler(onDataChanged);
			_LastSimpleControl = null;

			Controls = new ArrayList();

			this._ownerPanel = ownerPanel;
			_bEditable = false;
			// The values named here are the table kinds the code checks. FitHeightToContent
			// compares TableType with "Explicit".
			TableType = "Layout"; // Layout, Summary, DocTitle, Explicit
			ForeColor = SystemColors.WindowText;
			ControlBackColor = SystemColors.Window;
			LinkColor = Color.Blue;

			OnEnterHandler = new EventHandler(onEnter);
			OnLeaveHandler = new EventHandler(onLeave);
			OnLinkNavHandler = new EventHandler(onLinkClick);
			}

		public DocPanel Owner{get{return _ownerPanel;}}

		/// <summary>
		/// Goes through the SimpleNode setter, which also reads the node type's EDIT attribute, so
		/// node must not be null.
		/// </summary>
		public TableCell (DocPanel ownerPanel, SmclSimpleNode node) : this(ownerPanel) {	
			SimpleNode = node;}

		public bool Editable{get{return _bEditable;} 
			}

		/// <summary>
		/// Hooked to the live control's Enter event. It clears any error shown, moves the panel's
		/// focus bookkeeping to this cell, selects the row selector in the first cell of the parent
		/// row, and tells listeners which copy and paste commands apply to this control.
		/// </summary>
		private void onEnter(object sender, System.EventArgs ea)
		{this.HideError();
			int nLastCellID;
			if (_bPerpareNextAndPrevOnEnter) {
				// The previous focused cell's index is read before FocusedCell is overwritten,
				// because FreezeLongDistanceControls needs the old index and
				// PrepareNextAndPrevControls needs the new one.
				if (_ownerPanel.FocusedCell != null) {
					 nLastCellID = _ownerPanel.FocusedCell.SimpleControlIndexOnPanel;
				} else { nLastCellID = -1; }
				_ownerPanel.FocusedCell = this;
				_ownerPanel.FocusedCellIndex = SimpleControlIndexOnPanel;
				_ownerPanel.FreezeLongDistanceControls(nLastCellID);
				_ownerPanel.PrepareNextAndPrevControls(SimpleControlIndexOnPanel);
			}
			// The parent may not be a TableRow, or the row may be empty. The cast and index
			// failures are swallowed, so such cells simply skip row selection.
			try {
				TableRow  Row  = (TableRow)(this.Parent);
				// InsertSelector puts a row's selector in that row's first cell, which is why only
				// Controls[0] is checked.
				TableCell iCell = (TableCell)(Row.Controls[0]);
				if (iCell.objInactive != null &&  (iCell.objInactive is TableRowSelector)) {
					try {
						TableRowSelector sel = (TableRowSelector)(iCell.objInactive);
						if (!sel.Selected) sel.Selected = true;
					} catch (Exception) {}
				}
			} catch (Exception) {}

			CopyPasteEventArgs e = new CopyPasteEventArgs();
			e.Copy = false;
			e.Delete = false;
			e.Paste = false;
			e.Undo = false;
			e.VocControl = false;
			e.Layout = this.Layout;

			bool bProcessed = false;

			if (objControl is Evnorio.Smcl.GUI.Controls.VocControl) e.VocControl = true;

			// A text box gets all four edit commands, and its caret goes to the start with nothing
			// selected. bProcessed keeps a control matched here from being reconsidered by the
			// later tests.
			if (objControl is System.Windows.Forms.TextBox) {
				try {
					System.Windows.Forms.TextBox objControl1 = (System.Windows.Forms.TextBox)objControl;
					e.Copy = true;
					e.Delete = true;
					e.Paste = true;
					e.Undo = true;
					bProcessed = true;
					objControl1.SelectionStart = 0;
					objControl1.SelectionLength = 0;
					objControl1.Cursor = System.Windows.Forms.Cursors.IBeam;
					objControl1.TabStop = true;
				} catch (Exception) {}
			}
			// Masked string controls and date boxes get only Copy. Delete, Paste and Undo stay
			// false from the defaults above.
			if (objControl is StringControl && !bProcessed) {
				try {
					e.Copy = true;
					bProcessed = true;
				} catch (Exception) {}
			}
			if (objControl is DateBox && !bProcessed) {
				try {
					e.Copy = true;
					bProcessed = true;
				} catch (Exception) {}
			}
			OnCopyPasteChanged(e);
		}

/// <summary>
/// Hooked to the live control's Leave event. It switches the edit commands off, deselects and
/// repaints the row selector, then saves the value. A VocControl sender returns before the save and
/// error bookkeeping.
/// </summary>
private void onLeave(object sender, System.EventArgs ea)
{	CopyPasteEventArgs e = new CopyPasteEventArgs();
	e.Copy = false;
	e.Delete = false;
	e.Paste = false;
	OnCopyPasteChanged(e);
	try {
		TableRow  Row  = (TableRow)(this.Parent);
		TableCell iCell = (TableCell)(Row.Controls[0]);
		if (iCell.objInactive != null &&  (iCell.objInactive is TableRowSelector)) {
			try {
				TableRowSelector sel = (TableRowSelector)(iCell.objInactive);
				if (sel.Selected) sel.Selected = false;
				iCell.InvalidateCellArea();
			} catch (Exception) {}
		}
	} catch (Exception) {}
		
	if (sender is Evnorio.Smcl.GUI.Controls.VocControl) return;

// The panel-wide flag decides only whether SaveValue raises ErrDataFilled. The panel's
// ErroneousCell is set from the returned arguments either way.
bool bValidateOnNavigate = _ownerPanel._formMain.docLayout.bValidateOnNavigate;
	ErrDataEventArgs dEA = this.SaveValue(bValidateOnNavigate);
	if (dEA == null) {
		this.HideError();
		_ownerPanel.ErroneousCell = null;
	} else {
		_ownerPanel.ErroneousCell = this;
	}
}

		/// <summary>
		/// Returns false only when a node exists, its value is null or prints as an empty string,
		/// and its type is required and not read-only. Cells without a node count as filled.
		/// </summary>
		public bool CheckCellData()
		{if (smclSimpleNode == null) return true;
			if (smclSimpleNode.Value == null ||
				smclSimpleNode.Value.ToString() == "") {
			if (!smclSimpleNode.NodeType.IsReadOnly && smclSimpleNode.NodeType.Use == SimpleNodeUse.Required) {
						return false;
	}
}

			return true;
		}

		/// <summary>
		/// Shows the error colours and returns the error arguments even when nothing is raised. The
		/// caller can still record the cell as erroneous. Name is the title label's text when there
		/// is one, otherwise null.
		/// </summary>
		private ErrDataEventArgs ErrorValueWarning(string strMessage, bool bRaiseErrors)
		{ShowError();
			ErrDataEventArgs dEA = new ErrDataEventArgs();
			dEA.Message = strMessage;
			dEA.Name = null;
			dEA.ControlID = smclSimpleNode.ID;
			dEA.tCell = this;
			if (labelTitle != null) if (labelTitle.Text != "") dEA.Name = labelTitle.Text;
			if (bRaiseErrors && ErrDataFilled != null) ErrDataFilled(this, dEA);
			return dEA;
		}

		/// <summary>
		/// Signals "no error" with a null message, ControlID -1 and a null cell. Unlike
		/// ErrorValueWarning, it raises the event regardless of bRaiseErrors.
		/// </summary>
		private void ClearErrorWarning()
		{ErrDataEventArgs dEA = new ErrDataEventArgs();
			dEA.Message = null;
			dEA.Name = null;
			dEA.ControlID = -1;
			dEA.tCell = null;
			ErrDataFilled(this, dEA);
		}

		/// <summary>
		/// A null result means the stored value passes the required-field check.
		/// </summary>
		private ErrDataEventArgs CheckFillability(bool bRaiseErrors)
		{bool bData = CheckCellData();
			if (bData == false) return ErrorValueWarning("должен быть заполнен", bRaiseErrors);
			ClearErrorWarning();
			return null;
		}

		/// <summary>
		/// Copies the control's text into the node's Value after type-specific validation. It
		/// returns null when there is nothing to save or the value is acceptable, and the error
		/// arguments otherwise. With bRaiseErrors false, errors are only shown and returned, not
		/// announced.
		/// </summary>
		public ErrDataEventArgs SaveValue(bool bRaiseErrors)
		{
			if (objControl == null) return null; // NoControl - NoValue - NoError
			// The placeholder takes the typed text before validation, so the text still appears
			// when the live control is later removed, even if it failed validation.
			if (objInactive != null) objInactive.Text = objControl.Text;
			try {
				string strErr = "";
				bool bIsRequested = false;
				// Required means the box's own Validate runs even when it is empty. An empty
				// optional box skips this first check.
				if (smclSimpleNode != null) bIsRequested = (smclSimpleNode.NodeType.Use == SimpleNodeUse.Required);

				if (objControl is Evnorio.Smcl.GUI.Controls.TextIntBox) {
					if (bIsRequested || ((TextIntBox)objControl).Text.Length > 0)
						strErr = ((TextIntBox)objControl).Validate();
				} else if (objControl is Evnorio.Smcl.GUI.Controls.TextDecBox) {
					if (bIsRequested || ((TextDecBox)objControl).Text.Length > 0)
						strErr = ((TextDecBox)objControl).Validate();
				} else if (objControl is Evnorio.Smcl.GUI.Controls.TextStrBox) {
					if (bIsRequested || ((TextStrBox)objControl).Text.Length > 0)
						strErr = ((TextStrBox)objControl).Validate();
				} 
				
				// The first pass only catches text the box itself rejects. The branches below
				// store the value and run the required-field check.
				if (strErr != "")
					return ErrorValueWarning(" заполнен неправильно:" + strErr, bRaiseErrors);

				// For a vocabulary control, this method writes nothing into the node. It only
				// rejects a required node whose value is still null.
				if (objControl is Evnorio.Smcl.GUI.Controls.VocControl) {
					if (smclSimpleNode.Value == null &&
					smclSimpleNode.NodeType.Use == SimpleNodeUse.Required){
						return ErrorValueWarning("Не заполнен. Элемент является обязательным для заполнения", bRaiseErrors);
					}
					return null;
				} else if (objControl is Evnorio.Smcl.GUI.Controls.DateBox) {
					DateBox dt = (DateBox)objControl;
					// This is the text an empty date box shows; InsertDate uses the same string
					// for a blank placeholder. An optional blank date clears the value, while a
					// required blank one falls through to the isValid test.
					if (dt.Text == "  .  .    " && smclSimpleNode.NodeType.Use != SimpleNodeUse.Required) {
						try {
							smclSimpleNode.Value = null;
							return null;
						} catch (Exception) {
							return null;
					}}
					if (dt.isValid) { 
						try {
							smclSimpleNode.Value = (DateTime) dt.dtValue;
							return CheckFillability(bRaiseErrors);
						} catch (Exception) {
							return ErrorValueWarning(" заполнен неправильно", bRaiseErrors);
					}} else { 
						return ErrorValueWarning(" заполнен неправильно", bRaiseErrors);
					}
				} else if (objControl is Evnorio.Smcl.GUI.Controls.TextDecBox) {
					TextDecBox textDecBox=(TextDecBox)objControl;
					strErr = textDecBox.Validate();
					if (strErr != "") { 
						smclSimpleNode.Value = null;
						return ErrorValueWarning(strErr, bRaiseErrors);
					}
					if (((TextDecBox)objControl).Text.Length == 0)
						smclSimpleNode.Value = null;
					else 
						smclSimpleNode.Value = textDecBox.dValue();
					return CheckFillability(bRaiseErrors);
				} else if (objControl is Evnorio.Smcl.GUI.Controls.TextIntBox) {
					TextIntBox tb=(TextIntBox)objControl;
					strErr = tb.Validate();
					if (strErr != "") { 
						smclSimpleNode.Value = null;
						return ErrorValueWarning(strErr, bRaiseErrors);
					}
					if (((TextIntBox)objControl).Text.Length == 0)
						smclSimpleNode.Value =null;
					else 
						smclSimpleNode.Value =objControl.Text;
					return CheckFillability(bRaiseErrors);
				} else if (objControl is System.Windows.Forms.TextBox) {
					System.Windows.Forms.TextBox st = (System.Windows.Forms.TextBox)(objControl);
					if (st.Text == "" && smclSimpleNode.NodeType.Use != SimpleNodeUse.Required) { // empty string and not required
						smclSimpleNode.Value =null;
						return null;
					}
					try {
						if (st.Text == "")
							smclSimpleNode.Value =null;
						else 
							smclSimpleNode.Value =st.Text;
						st.ForeColor = SystemColors.WindowText;
						return CheckFillability(bRaiseErrors);
					} catch(Exception) { 
						return ErrorValueWarning(" заполнен неправильно", bRaiseErrors);
					}
				} else if (objControl is Evnorio.Smcl.GUI.Controls.StringControl) {
					StringControl ctrl = (StringControl)(objControl);
					try {
						// The control pads every box with spaces; a blank field is empty, not spaces.
						smclSimpleNode.Value =(ctrl.Text.Trim() == "") ? null : ctrl.Text;
						ctrl.MarkAsValid();
						return CheckFillability(bRaiseErrors);
					} catch(Exception) { 
						return ErrorValueWarning(" заполнен неправильно", bRaiseErrors);
					}
				} else if (objControl is System.Windows.Forms.CheckBox) {
					CheckBox chbx = (CheckBox)objControl;
					if (chbx.Tag != null) {
						return null;
					}
					try {
						smclSimpleNode.Value =chbx.Checked;
						chbx.ForeColor = SystemColors.WindowText;
						return CheckFillability(bRaiseErrors);
					} catch(Exception) { 
						return ErrorValueWarning(" заполнен неправильно", bRaiseErrors);
					}
				}
			} catch (Exception e3) {
				MessageBox.Show(_ownerPanel, e3.Source + ":" + e3.Message);
			}
			return null;
		}

		public void InsertTitle(int PosTitle, string strTitle, System.Drawing.Font fnt) 
		{ 
			if (strTitle == "") return;
			labelTitle = new CellLabel();
			labelTitle.Text = strTitle;
			labelTitle.Top = 2;
			labelTitle.Left = PosTitle+1;
			labelTitle.Width = this.Width-2;
			System.Drawing.SizeF size = _ownerPanel.grfx.MeasureString(strTitle, _ownerPanel.Font);
			if (size.Width > Width-4) {
				size = _ownerPanel.grfx.MeasureString(strTitle, _ownerPanel.Font, labelTitle.Width-4);
			} 
			labelTitle.Height = (int)size.Height+2;
			labelTitle.Width = (int)size.Width +2;
			if (objControl == null && objInactive == null) {
				Height = labelTitle.Top + labelTitle.Height + 2; 
				return;
			}
			if (objControl != null)
				Height = System.Math.Max(objControl.Top + objControl.Height, labelTitle.Top + labelTitle.Height) + 2; 
			if (objInactive != null)
				Height = System.Math.Max(objInactive.Top + objInactive.Height, labelTitle.Top + labelTitle.Height) + 2; 
		}

		/// <summary>
		/// Places a read-only text label in the cell and sets the cell's height from it. With
		/// nSkipRows 0 the text sits on the title's row: at nFieldPos when that is positive,
		/// otherwise just right of the title. With nSkipRows above 0 it goes below the title, one
		/// font size per extra row. For example, a title at Top 2 with height 17, font size 10 and
		/// nSkipRows 3 gives Top 2 + 17 + 20 = 39.
		/// </summary>
		private void InsertFixedTextObject(CellLabel objCtrl, int nSkipRows, int nFieldPos)
		{System.Drawing.SizeF size;
			this.labelFixedText = objCtrl;
			labelFixedText.Width = Width-2;
			
			size = _ownerPanel.grfx.MeasureString(this.labelFixedText.Text, _ownerPanel.Font, labelFixedText.Width-4);
			labelFixedText.Height = (int)size.Height+1; 
						
			if (nSkipRows == 0) {
				// Explicit layouts place content flush at 0, and other layouts leave a 1-pixel
				// margin. The same rule repeats in InsertControl and InsertInactiveControl.
				labelFixedText.Top= (this.Layout.ToUpper() == "EXPLICIT") ? 0 : 1;
				if (labelTitle != null) {
					if (nFieldPos > 0) {
						labelFixedText.Left = nFieldPos;
					} else {
						labelFixedText.Left = labelTitle.Left+labelTitle.Width;
						labelFixedText.Top = labelTitle.Top;
					}
					Height = System.Math.Max(labelFixedText.Top + labelFixedText.Height, labelTitle.Top + labelTitle.Height); 
					return;
				} else {
					if (this.Layout.ToUpper() == "EXPLICIT") {
						labelFixedText.Left = nFieldPos;
					} else {
						labelFixedText.Left = System.Math.Max(1, nFieldPos);
					}
				}
				this.Height = labelFixedText.Top + labelFixedText.Height;
				return;
			}
			if (labelTitle != null) {
				labelFixedText.Top = labelTitle.Top + labelTitle.Height + (int)( _ownerPanel.Font.Size * (nSkipRows-1)); 
				if (this.Layout.ToUpper() == "EXPLICIT") {
					labelFixedText.Left = nFieldPos+1;
				} else {
					labelFixedText.Left = System.Math.Max(1, nFieldPos);
				}
			} else { 
				labelFixedText.Top = (this.Layout.ToUpper() == "EXPLICIT") ? 0 : 1;
				labelFixedText.Left = 0;
			}
			this.Height = labelFixedText.Top + labelFixedText.Height;

		}
	
		/// <summary>
		/// Adds this cell's offset and every ancestor's offset to p. For example, point (3,1) in a
		/// cell at (10,20) whose root parent is at (0,100) gives (13,121), in panel coordinates.
		/// </summary>
		protected Point GetAbsolutePosition(Point p)
		{int x = p.X;
			int y = p.Y;
			TableCell td = this;
			do {x += td.Left; y += td.Top; td=td.Parent;
			} while (td != null);
			return new Point(x, y);
		}

		/// <summary>
		/// Adds a live control to the panel. Its Tag points at this cell, and its position inside
		/// the cell follows the same title and skip-row rules as fixed text. During a panel rebuild
		/// the control stays in cell-relative coordinates and the cell only grows to fit it.
		/// Outside a rebuild it is moved to panel coordinates at once.
		/// </summary>
		public void InsertControl(System.Windows.Forms.Control objCtrl, int nSkipRows, int nFieldPos)
		{_ownerPanel.SuspendLayout();
			this.objControl = objCtrl;
			this.objControl.Tag = this;
						
			if (nSkipRows == 0) {
				this.objControl.Top = (this.Layout.ToUpper() == "EXPLICIT") ? 0 : 1;
				if (this.Layout.ToUpper() == "EXPLICIT") {
					this.objControl.Left = 0;
				} else {
					this.objControl.Left = System.Math.Max(1, nFieldPos);
				}
				// Math.Max keeps the larger of the current and new heights, so a rebuild can grow
				// a cell here but never shrink it.
				if (this._ownerPanel.Rebuilding) {
					if (labelTitle != null) {
						this.Height = System.Math.Max(this.Height, System.Math.Max(this.objControl.Top + this.objControl.Height, labelTitle.Top + labelTitle.Height));
					} else {
						this.Height = System.Math.Max(this.Height, this.objControl.Top + this.objControl.Height);
					}
				}
			} else {
				if (labelTitle != null) {
					this.objControl.Top = labelTitle.Top + labelTitle.Height + (int)(_ownerPanel.Font.Size * (nSkipRows-1)); 
					if (this.Layout.ToUpper() == "EXPLICIT") {
						this.objControl.Left = nFieldPos+1;
					} else {
						this.objControl.Left = System.Math.Max(1, nFieldPos);
					}
				} else { 
					this.objControl.Top = (this.Layout.ToUpper() == "EXPLICIT") ? 0 : 1;
					this.objControl.Left = 0;
				}
				if (this._ownerPanel.Rebuilding) {
					this.Height = System.Math.Max(this.Height, this.objControl.Top + this.objControl.Height);
				}
			}
			
			if (!this._ownerPanel.Rebuilding) {
				MoveControlToAbsolutePosition();
			}
			_ownerPanel.Controls.Add(this.objControl); 
			_ownerPanel.ResumeLayout(false);
		}

		/// <summary>
		/// Reads the control's current Left and Top and adds the ancestors' offsets to them. It
		/// must run only once per placement, because a second call would shift the control again.
		/// </summary>
		public void MoveControlToAbsolutePosition()
		{if (objControl != null)
			{Point PointDoc = GetAbsolutePosition(new Point(objControl.Left, objControl.Top));
				objControl.Left = PointDoc.X;
				objControl.Top = PointDoc.Y;
			}
		}

		/// <summary>
		/// Turns the cell into a row selector. The selector is its placeholder at the top-left, the
		/// cell is registered in the panel's RowSelectors list, and the selector's Tag points back
		/// at this cell so clicks can be routed through it.
		/// </summary>
		public void InsertSelector(TableRowSelector sel)
		{CanBeInactive = true;
			InsertInactiveControl(sel, 0, 0);
			_ownerPanel.RowSelectors.Add(this);
			sel.Height = _ownerPanel.ControlHeight;
			sel.Tag = this;
}

		public TableRowSelector GetSelector()
		{if (this.objInactive is TableRowSelector) {
			 return (TableRowSelector)objInactive;
			}
			return null;
		}

		/// <summary>
		/// Forwards to the panel only when the placeholder really is a row selector.
		/// </summary>
		public void SelectorClick()
		{if (this.objInactive != null && this.objInactive is TableRowSelector) {
			TableRowSelector ctrl = (TableRowSelector)this.objInactive;
			this._ownerPanel.RowSelector_Click(ctrl);
			}
		}

		/// <summary>
		/// Positions a placeholder with the same rules as InsertControl. Unlike InsertControl, it
		/// sets Height outright rather than taking the maximum with the current height.
		/// </summary>
		public void InsertInactiveControl(CellControl objCtrl, int nSkipRows, int nFieldPos)
		{this.objInactive = objCtrl;
						
			if (nSkipRows == 0) {
				this.objInactive.Top = (this.Layout.ToUpper() == "EXPLICIT") ? 0 : 1;
				if (this.Layout.ToUpper() == "EXPLICIT") {
					this.objInactive.Left = 0;
				} else {
					this.objInactive.Left = System.Math.Max(1, nFieldPos);
				}
				if (labelTitle != null) {
					this.Height = System.Math.Max(this.objInactive.Top + this.objInactive.Height, labelTitle.Top + labelTitle.Height);
				} else {
					this.Height = this.objInactive.Top + this.objInactive.Height;
				}
				return;
			}
			if (labelTitle != null) {
				this.objInactive.Top = labelTitle.Top + labelTitle.Height + (int)(_ownerPanel.Font.Size * (nSkipRows-1)); 
				if (this.Layout.ToUpper() == "EXPLICIT") {
					this.objInactive.Left = nFieldPos+1;
				} else {
					this.objInactive.Left = System.Math.Max(1, nFieldPos);
				}
			} else { 
				this.objInactive.Top = (this.Layout.ToUpper() == "EXPLICIT") ? 0 : 1;
				this.objInactive.Left = 0;
			}
			this.Height = this.objInactive.Top + this.objInactive.Height;
		}

		/// <summary>
		/// Stacks a child vertically: the child goes at the left edge, yPos from the top of this
		/// cell.
		/// </summary>
		public void PlaceInnerCellVLayout(int yPos, TableCell InnerCell)
		{InnerCell.Top = yPos;
			this.Controls.Add(InnerCell);

			InnerCell.Left = 0;
			InnerCell.Parent = this;
		}

		/// <summary>
		/// Places a child side by side: the child goes at xPos, 1 pixel below the top of this cell.
		/// </summary>
		public void PlaceInnerCellHLayout(int xPos, TableCell InnerCell)
		{InnerCell.Top = 1;
			this.Controls.Add(InnerCell);
			InnerCell.Parent = this;
			InnerCell.Left = xPos;
		}

		/// <summary>
		/// Takes the lowest bottom edge among the title, fixed text, live control and placeholder,
		/// with a minimum of 1. In Explicit tables the live control counts one pixel less.
		/// </summary>
		public void FitHeightToContent()
		{int nHeight = 1;
			if (this.labelTitle != null) { nHeight = labelTitle.Top + labelTitle.Height; }
			if (this.labelFixedText != null) { nHeight = System.Math.Max(nHeight, labelFixedText.Top + labelFixedText.Height); }
			if (objControl != null) {
				if (this.TableType == "Explicit") {
					nHeight = System.Math.Max(nHeight, objControl.Top + objControl.Height-1);
				} else {
					nHeight = System.Math.Max(nHeight, objControl.Top + objControl.Height);
				}
			}
			if (objInactive != null) {
				nHeight = System.Math.Max(nHeight, objInactive.Top + objInactive.Height);
			}
			Height = nHeight;
		}

		/// <summary>
		/// Width is the rightmost edge of all content and children plus 2, and height the lowest
		/// bottom edge. For example, a title ending at x=80 and a child cell ending at x=120 give
		/// Width 122.
		/// </summary>
		public void FitSizeToContent()
		{int nWidth=0; int nHeight=1;
			if (labelTitle != null) { nHeight = labelTitle.Top + labelTitle.Height; }
			if (labelFixedText != null) { 
				nHeight = System.Math.Max(nHeight, labelFixedText.Top + labelFixedText.Height);
			}

			if (labelTitle != null) { nWidth =  labelTitle.Left + labelTitle.Width; }
			if (labelFixedText != null) { nWidth = System.Math.Max(nWidth, labelFixedText.Left + labelFixedText.Width); }
foreach (object obj in Controls) {
if (obj is System.Windows.Forms.Control) {
 System.Windows.Forms.Control ctrl = (System.Windows.Forms.Control)obj;
	nWidth = System.Math.Max(nWidth, ctrl.Left+ctrl.Width);
	nHeight = System.Math.Max(nHeight, ctrl.Top+ctrl.Height);	
}
if (obj is TableCell) {
 TableCell ctrl = (TableCell)obj;
	nWidth = System.Math.Max(nWidth, ctrl.Left+ctrl.Width);
	nHeight = System.Math.Max(nHeight, ctrl.Top+ctrl.Height);
}}
if (this.objControl != null) {
    nWidth = System.Math.Max(nWidth, objControl.Left + objControl.Width);
    nHeight = System.Math.Max(nHeight, objControl.Top + objControl.Height);
}
if (objInactive != null) {
    nWidth = System.Math.Max(nWidth, objInactive.Left + objInactive.Width);
    nHeight = System.Math.Max(nHeight, objInactive.Top + objInactive.Height);
}
Width = nWidth+2;
Height = nHeight;
}
		/// <summary>
		/// Draws the cell at its absolute corner. Children are drawn first, followed by the borders
		/// selected in cellBorder, the placeholder, and then the fixed text and title. The
		/// placeholder is painted only while no live control exists, because a live control paints
		/// itself.
		/// </summary>
		public void Paint(Graphics gr, Pen pen, Brush textBrush, Rectangle cr) 
		{Point CornerPoint = new Point(Left, Top);
			if (this.Parent != null) { CornerPoint = this.Parent.GetAbsolutePosition(CornerPoint); }
			foreach (TableCell tbPainted in Controls) {
				Rectangle rect = new Rectangle(tbPainted.Left + CornerPoint.X, tbPainted.Top + CornerPoint.Y, tbPainted.Width, tbPainted.Height);
				// A cr of height 0 paints every child. Otherwise a child is painted when its top
				// or bottom lies inside cr or it spans all of cr. For example, with cr from 100 to
				// 200, a child from 50 to 150 is painted because its bottom is inside.
				if (cr.Height == 0 || (rect.Top >= cr.Top && rect.Top <= cr.Bottom || rect.Bottom >= cr.Top && rect.Bottom <= cr.Bottom || rect.Top <= cr.Top && rect.Bottom >= cr.Bottom))
				{tbPainted.Paint(gr, pen, textBrush, cr);}
			}
			// The right edge is drawn at Width - 1 so it stays inside the cell. The bottom edge is
			// drawn at Top + Height.
			if ((cellBorder & (int)CellBorder.Top) != 0) {gr.DrawLine(pen, CornerPoint.X, CornerPoint.Y, CornerPoint.X + Width - 1, CornerPoint.Y);}
			if ((cellBorder & (int)CellBorder.Right) != 0) {gr.DrawLine(pen, CornerPoint.X + Width - 1, CornerPoint.Y, CornerPoint.X + Width - 1, CornerPoint.Y + Height);}
			if ((cellBorder & (int)CellBorder.Bottom) != 0) {gr.DrawLine(pen, CornerPoint.X + Width - 1, CornerPoint.Y + Height, CornerPoint.X, CornerPoint.Y + Height);}
			if ((cellBorder & (int)CellBorder.Left) != 0) {gr.DrawLine(pen, CornerPoint.X, CornerPoint.Y + Height, CornerPoint.X, CornerPoint.Y);}
			// Each placeholder kind is filled with ControlBackColor, so error colours set by
			// ShowError show here. Text and vocabulary placeholders use the panel's font;
			// hyperlinks and selectors use its label font.
			if (CanBeInactive && objControl == null && objInactive != null) {
				if (this.objInactive._type == CellControl.CellType.cText) {
					Brush brush = new SolidBrush(this.ControlBackColor);
					this.objInactive.Paint(CornerPoint, gr, pen, brush, textBrush, _ownerPanel.Font);
					brush.Dispose();
				}
				if (this.objInactive._type == CellControl.CellType.cVocControl) 
				{ Brush brush = new SolidBrush(this.ControlBackColor);
					this.objInactive.Paint(CornerPoint, gr, pen, brush, textBrush, _ownerPanel.Font);
					brush.Dispose();}
				if (this.objInactive._type == CellControl.CellType.cHyperLink) {
					Brush brush = new SolidBrush(this.ControlBackColor);
					this.objInactive.Paint(CornerPoint, gr, pen, brush, textBrush, _ownerPanel.LabelFont);
					brush.Dispose();}
				if (objInactive._type == CellControl.CellType.cSelector) {
					Brush brush = new SolidBrush(ControlBackColor);
					objInactive.Paint(CornerPoint, gr, pen, brush, textBrush, _ownerPanel.LabelFont);
					brush.Dispose();
				}
			}
			if (this.labelFixedText != null) {
				Rectangle r=this.labelFixedText.Rect;
				r.X += CornerPoint.X;
				r.Y += CornerPoint.Y;
				gr.DrawString(this.labelFixedText.Text, _ownerPanel.Font, textBrush, r);
			}
			if (labelTitle != null) {
				Rectangle r=this.labelTitle.Rect;
				r.X += CornerPoint.X;
				r.Y += CornerPoint.Y;
				gr.DrawString(this.labelTitle.Text, _ownerPanel.Font, textBrush, r);
			}
		}

		/// <summary>
		/// Wrapped by OnLinkNavHandler. It assumes the placeholder is an SmclLinkLabel and
		/// navigates only when that label has an anchor.
		/// </summary>
		private void onLinkClick(object sender, System.EventArgs e)
		{SmclLinkLabel objLabel = (SmclLinkLabel)this.objInactive;
			if (objLabel.LinkAnchor != null) {
				objLabel.LinkAnchor.Navigate();
			}
		}

		/// <summary>
		/// Changes only a live LinkLabel. Placeholder links built by InsertHyperLink are not
		/// touched.
		/// </summary>
		public void UpdateHyperLink(string strTitle)
		{if (this.objControl is System.Windows.Forms.LinkLabel) {
			System.Windows.Forms.LinkLabel objLabel = (System.Windows.Forms.LinkLabel)objControl;
			objLabel.Text = strTitle;
			}
		}

		/// <summary>
		/// Builds a painted hyperlink placeholder and registers the cell in the panel's
		/// HyperLinkCells list. The text is measured with " W" appended for padding. When that is
		/// wider than the cell, it is measured again wrapped to the cell width, so a long link gets
		/// a taller label clipped to the cell. The label is then pinned at (1,1).
		/// </summary>
		public SmclLinkLabel InsertHyperLink(string strTitle, SmclAnchor LinkAnchor)
		{System.Drawing.SizeF size;
			SmclLinkLabel objLabel = new SmclLinkLabel(LinkAnchor);
			objLabel.Text = strTitle;
			CanBeInactive = true;
			size = _ownerPanel.grfx.MeasureString(strTitle + " W", _ownerPanel.Font);
				objLabel.Width = (int)size.Width;
			if (objLabel.Width > this.Width) {
				size = _ownerPanel.grfx.MeasureString(strTitle + " W", _ownerPanel.Font, this.Width);
				objLabel.Width = this.Width;
			}
			objLabel.Height = (int)size.Height+6;
			InsertInactiveControl(objLabel, 0, 0);
			objLabel.Top = 1;
			objLabel.Left = 1;
			_ownerPanel.HyperLinkCells.Add(this);
			return objLabel;
		}

		/// <summary>
		/// Expects a live LinkLabel whose Tag holds the SmclAnchor to open. It returns false when
		/// the live control is not a LinkLabel.
		/// </summary>
		public bool NavByLink() {
			if (this.objControl is System.Windows.Forms.LinkLabel) {
				System.Windows.Forms.LinkLabel objLabel = (System.Windows.Forms.LinkLabel)objControl;
				SmclAnchor objAnchor = (SmclAnchor)objLabel.Tag;
				objAnchor.Navigate();
				return true;
			}
			return false;
		}
			
		/// <summary>
		/// Adds the title and then the text. Either one is skipped when it is null or empty, so a
		/// cell can end up with only one of them.
		/// </summary>
		public void InsertFixedText(string strTitle, string strText, int iTitlePos, int iFieldPos, int nSkipRows, int MaxCellWidth) 
		{if (strTitle!=null && strTitle!="")
			  this.InsertTitle(iTitlePos, strTitle, this._ownerPanel.Font);
			if (strText != null && strText != "") {
				CellLabel objCtrl = new CellLabel();
				objCtrl.Text = strText;
				objCtrl.Width = MaxCellWidth;
				this.InsertFixedTextObject(objCtrl, nSkipRows, iFieldPos);
			}
		}
		
		/// <summary>
		/// Returns the display text for the node's value, using the type's default when the value
		/// is null. It returns an empty string when both are null or no key matches. Keys are
		/// compared with Equals, so a key only matches a value of the same type.
		/// </summary>
		private string GetVocStringByNodeValue(SmclSimpleNode dNode)
		{System.Collections.ICollection Dict;
			object oV = dNode.Value;
			if (oV == null) { oV = dNode.NodeType.DefaultValue; }
			if (oV == null) { return "";}
			Dict = dNode.NodeType.Lookup.GetUsableValues(dNode.Text);
			foreach (System.Collections.DictionaryEntry entry in Dict) {
				if (entry.Key.Equals(oV)) {
					return entry.Value.ToString(); }
			}
			return ""; // EMPTY VOCABULARY

		}

		/// <summary>
		/// Returns the pixel width of the widest display text, skipping entries with a null key.
		/// InsertVocControl uses it to size the field.
		/// </summary>
		private int GetVocTextWidth(SmclSimpleNode dNode)
		{System.Collections.ICollection Dict;
			int nWidth = 0;
			System.Drawing.Graphics grfx1 = _ownerPanel.grfx;
			System.Drawing.SizeF size;
			Dict = dNode.NodeType.Lookup.GetUsableValues(dNode.Text);
			foreach (System.Collections.DictionaryEntry entry in Dict) { 
				if (entry.Key != null) {
					size = grfx1.MeasureString(entry.Value.ToString(), _ownerPanel.Font);
					nWidth = System.Math.Max(nWidth, (int)size.Width);}
			}
			return nWidth;
		}

		/// <summary>
		/// Opens the drop-down only when the live control is a ComboBox.
		/// </summary>
		public void ExpandVocControl()
		{if (objControl is System.Windows.Forms.ComboBox) {
			System.Windows.Forms.ComboBox objCB = (System.Windows.Forms.ComboBox)objControl;
			objCB.DroppedDown = true;}
		}

		/// <summary>
		/// On a placeholder-capable cell with no placeholder yet, this builds only a text
		/// placeholder showing the chosen item. Its width comes from nControlWidth when set, the
		/// full cell in Explicit layouts, and otherwise the widest item plus one control height
		/// plus 4, capped by maxCellWidth. For example, a widest item of 80, ControlHeight 20 and
		/// maxCellWidth 200 give 104.
		/// </summary>
		public void InsertVocControl(SmclSimpleNode dNode, EventHandler ChangeDataHandler,
			string strTitle, int iTitlePosition, int iFieldPosition, int nSkipRows, int nControlWidth, int maxCellWidth)
		{System.Drawing.SizeF size;
			string strVal = GetVocStringByNodeValue(dNode);
			int nTextWidth = GetVocTextWidth(dNode);
			size = _ownerPanel.grfx.MeasureString("0", _ownerPanel.Font);
			if (this.CanBeInactive && objInactive == null)
			{ if (nControlWidth > 0) {
					size.Width = System.Math.Min(maxCellWidth, nControlWidth);
				} else if (this.Layout.ToUpper() == "EXPLICIT") {
					size.Width = maxCellWidth;
			  } else {
					size.Width = System.Math.Min(maxCellWidth, nTextWidth + _ownerPanel.ControlHeight + 4);
				}
				strVal = this.GetVocStringByNodeValue(dNode);
				this.AddInactiveControl(dNode.NodeType, strTitle, strVal, iTitlePosition, iFieldPosition, 0, nSkipRows, nControlWidth, maxCellWidth, size);
				this.objInactive._type = CellControl.CellType.cVocControl;
				return;
			} 
			// Later calls, or cells that cannot be inactive, build the live VocControl. Its width
			// is copied from an existing placeholder so the two line up.
			if (this.objControl == null || !this.CanBeInactive) {
			 VocControl ctrl = new VocControl(dNode);
				if (objInactive != null) {ctrl.Width = objInactive.Width;
				} else {	if (nControlWidth > 0) {
						ctrl.Width = System.Math.Min(maxCellWidth, nControlWidth);
					} else if (this.Layout.ToUpper() == "EXPLICIT") {
					  ctrl.Width = maxCellWidth;
					} else {
						ctrl.Width = System.Math.Min(maxCellWidth, nTextWidth + _ownerPanel.ControlHeight+1);}
				}
				ctrl.Height = _ownerPanel.ControlHeight; 
				ctrl.ValueChanged += new EventHandler(this.onDataChanged);
				// The title is placed at position 0 here, not at iTitlePosition.
				if (strTitle != "") InsertTitle(0, strTitle, null);
				InsertControl(ctrl, nSkipRows, iFieldPosition);
			}
		}

		/// <summary>
		/// Sizes the field by measuring a run of "W" characters, one per allowed character. nSize
		/// replaces iMaxLen when it is positive, so nSize 10 measures ten of them. A mask selects
		/// the masked StringControl, which reports edits through ValueChanged. Without a mask, a
		/// TextStrBox is used and reports edits through TextChanged.
		/// </summary>
		public void InsertString(SmclSimpleNodeType node, EventHandler ChangeDataHandler,
			string strTitle, string strText, string strMask, string strAlphabet, int iTitlePosition, int iFieldPosition, int iMaxLen, 
			int nSize, int nSkipRows, int nControlWidth, int maxCellWidth)
		{string z="";
			if (nSize > 0) iMaxLen = nSize;
			for (int ii=0; ii<iMaxLen; ii++) { z += "W"; }
			System.Drawing.SizeF size;
			size = _ownerPanel.grfx.MeasureString(z, _ownerPanel.Font);
			if (this.CanBeInactive && this.objInactive == null) { 
				this.AddInactiveControl(node, strTitle, strText, iTitlePosition, iFieldPosition, iMaxLen, 
			nSkipRows, nControlWidth, maxCellWidth, size);
				return;
			} 
			if (this.objControl == null || !this.CanBeInactive) {
				System.Windows.Forms.Control ctrl;
				if (strMask != "") {
					StringControl Ctrl = new StringControl();
					Ctrl.Mask = strMask;
					Ctrl.Alphabet = strAlphabet;
					Ctrl.font = _ownerPanel.Font;
					Ctrl.ValueChanged += ChangeDataHandler;
					ctrl = Ctrl;
				} else {
					TextStrBox ustr = new TextStrBox(); 
					ustr.Width = (int)size.Width+1;
					ustr.Size = nSize;
					ustr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
					ustr.MaxLength = iMaxLen;
					ustr.Alphabet = strAlphabet;
					ustr.TextChanged += ChangeDataHandler;
					ctrl = ustr;
				}
				ctrl.Font = _ownerPanel.Font;
				ctrl.Text = strText;
				// With no title there is nothing to skip past, so the control goes on the first
				// row.
				if (strTitle != "") { InsertTitle(iTitlePosition, strTitle, null);
				} else nSkipRows = 0;
				InsertControl(ctrl, nSkipRows, iFieldPosition);
				// Width is applied after InsertControl for unmasked boxes. It is the explicit
				// width capped at maxCellWidth, or the measured width plus 1 when that fits. The
				// default length of 255 set by AddSimpleControl usually measures wider than the
				// cell, so the cell width is used.
				if (strMask == "") {
					if (nControlWidth <= 0) {
						ctrl.Width = maxCellWidth;
						if ((int)size.Width < ctrl.Width) { ctrl.Width = (int)size.Width+1; }
					} else {
						ctrl.Width = System.Math.Min(nControlWidth, maxCellWidth);
					}
				}
			}
		}

		/// <summary>
		/// Sizes the field by measuring "00.00.0000". An empty date placeholder shows the blank
		/// mask text, which SaveValue also reads as "no date".
		/// </summary>
		public void InsertDate(SmclSimpleNodeType node, string strTitle, string strDate, int iTitlePosition, int iFieldPosition, int nSkipRows, int maxCellWidth)
		{System.Drawing.SizeF size;
			size = _ownerPanel.grfx.MeasureString("00.00.0000", _ownerPanel.Font); 
			if (this.CanBeInactive && this.objInactive == null) {
				if (strDate == "") { strDate = "  .  .    ";}
				this.AddInactiveControl(node, strTitle, strDate, iTitlePosition, iFieldPosition, 0, nSkipRows, 0, maxCellWidth, size);
				return;
			}
			if (objControl == null || !CanBeInactive) {
				DateBox ctrl = new DateBox();
				ctrl.Font = _ownerPanel.Font;
				ctrl.Text = strDate;
				ctrl.Width = System.Math.Min((int)size.Width+1, maxCellWidth);
				this.Width = maxCellWidth;
				if (strTitle != "") InsertTitle(iTitlePosition, strTitle, null);
				InsertControl(ctrl, nSkipRows, iFieldPosition);
			}
		}

		/// <summary>
		/// The box width is the measured text plus "W", plus the control's Height for the check
		/// mark, plus 4. If that exceeds maxCellWidth, the width is maxCellWidth - 4 instead. The
		/// control is inserted one row down and then pinned to Left 1. An editable value becomes a
		/// CheckBox whose Click runs ChangeDataHandler, and a read-only one a FixedBoolean.
		/// </summary>
		public void InsertBoolean(EventHandler ChangeDataHandler, string strTitle, bool boolVal, int iPosition, int nSkipRows, bool bEditable, int maxCellWidth)
		{System.Drawing.SizeF size;
			size = _ownerPanel.grfx.MeasureString(strTitle+"W", _ownerPanel.Font);
			this.Width = maxCellWidth;
			if (bEditable) {
				CheckBox ch = new CheckBox();
				ch.FlatStyle = FlatStyle.Flat;
				ch.Checked = boolVal;
				ch.Font = _ownerPanel.Font;
				ch.Text = strTitle;
				if (size.Width+ch.Height  > maxCellWidth) ch.Width = maxCellWidth-4;
				else ch.Width = (int)size.Width + ch.Height + 4;
				InsertControl(ch, 1, 0);
				ch.Click += ChangeDataHandler;
				ch.Left = 1;
				ch.Tag = this;
			} else {
				FixedBoolean FxBoolean = new FixedBoolean(boolVal, strTitle);
				FxBoolean.SetFont(_ownerPanel.Font);
				if (size.Width+FxBoolean.Height > maxCellWidth) FxBoolean.Width = maxCellWidth-4;
				else FxBoolean.Width = (int)size.Width+FxBoolean.Height+4;
				InsertControl(FxBoolean, 1, 0);
				FxBoolean.Left = 1;
			}
		}

		/// <summary>
		/// Sizes the field by measuring iLength zeros, a point and iDimention zeros, with iLength
		/// defaulting to 20. For example, length 3 and dimension 2 measure "000.00", and MaxLength
		/// becomes 3 + 2 + 1 = 6 to allow for the separator.
		/// </summary>
		public void InsertReal(SmclSimpleNodeType node, string strTitle, string strVal, int iTitlePosition, int iFieldPosition, int iLength, int iDimention, 
			int nSkipRows, int nControlWidth, int maxCellWidth)
		{System.Drawing.SizeF size;
if (iLength==0) {iLength=20;}
			int j=0; string z="";
			for (j=0; j<iLength; j++) { z += "0"; }
			z += "."; 
			for (j=0; j<iDimention; j++) { z += "0"; }
			size = _ownerPanel.grfx.MeasureString(z, _ownerPanel.Font);
			// A placeholder-capable cell without a placeholder gets only the placeholder on this
			// call.
			if (this.CanBeInactive && this.objInactive == null) { 
					this.AddInactiveControl(node, strTitle, strVal, iTitlePosition, iFieldPosition, iLength, nSkipRows, nControlWidth, maxCellWidth, size);
				return;
			} 
			TextDecBox ustr = new TextDecBox();
			ustr.Font = _ownerPanel.Font;
			ustr.Text = strVal;
			ustr.Dimention = iDimention;
			ustr.Length = iLength;
			string max = node["MAXVAL"];
			string min= node["MINVAL"];
			ustr.MaxVal = double.MaxValue;
			ustr.MinVal = double.MinValue;
			string strTT = "";
			// MAXVAL and MINVAL are template (XSD) numbers with a point, read whatever the culture;
			// ones that do not parse throw a format error here, during cell construction.
			if (max != null && max != "") {ustr.MaxVal = System.Convert.ToDouble(max, System.Globalization.CultureInfo.InvariantCulture);
				strTT = "max=" + max; 
			}
			if (min != null && min != "") {ustr.MinVal = System.Convert.ToDouble(min, System.Globalization.CultureInfo.InvariantCulture); 
				if (strTT == "") { strTT = "min=" + min; } else { strTT += ", min=" + min;}
			}
			// The tooltip lists the limits actually set, for example "max=100, min=0".
			if (strTT != "") { _ownerPanel._formMain.SetToolTip(ustr, strTT); }
			if (nControlWidth > 0) ustr.Width = System.Math.Min(nControlWidth, maxCellWidth);
			else ustr.Width = System.Math.Min((int)size.Width+1, maxCellWidth); 
			ustr.MaxLength = iLength + iDimention+1;
			ustr.Left = iFieldPosition;
			ustr.Font = _ownerPanel.Font;
			ustr.Text = strVal;
			// Without a title the control goes on the first row whatever nSkipRows says.
			if (strTitle != "") {
				InsertTitle(iTitlePosition, strTitle, null);
				InsertControl(ustr, nSkipRows, iFieldPosition);
			} else {
				InsertControl(ustr, 0, iFieldPosition);
			}
		}

		/// <summary>
		/// Builds the painted text placeholder. Its width is the measured sample plus 1, capped at
		/// maxCellWidth, or the whole cell when the measurement is zero. An explicit nControlWidth
		/// is used as given. The height is one less than a control; PrepareSimpleControl adds that
		/// pixel back when it builds a text box.
		/// </summary>
		private void AddInactiveControl(SmclSimpleNodeType node, string strTitle, string strVal, int iTitlePosition, int iFieldPosition, int iLength, 
			int nSkipRows, int nControlWidth, int maxCellWidth, System.Drawing.SizeF stringSize)
		{ objInactive = new CellControl(CellControl.CellType.cText);
			if (nControlWidth == 0) { if (stringSize.Width > 0) { objInactive.Width = System.Math.Min((int)stringSize.Width+1, maxCellWidth); } else {objInactive.Width = maxCellWidth;} }
			else objInactive.Width = nControlWidth ;
			objInactive.Height = _ownerPanel.ControlHeight-1;
			objInactive.MaxLength = iLength;
			objInactive.Text = strVal;
			if (strTitle != "") this.InsertTitle(iTitlePosition, strTitle, null);
			this.InsertInactiveControl(objInactive, nSkipRows, iFieldPosition);
		}

		/// <summary>
		/// A positive iSize replaces iLength, and a zero length becomes 19, the digit count of
		/// long.MaxValue. The measured sample has one zero per digit. For example, iSize 0 and
		/// iLength 0 give iLength 19, min(19, 0) = 0, and then max = 19 zeros.
		/// </summary>
		public void InsertInteger(SmclSimpleNodeType node, string strTitle, string strVal, int iTitlePosition, int iFieldPosition, int iLength, int iSize, 
			int nSkipRows, int nControlWidth, int maxCellWidth)
		{System.Drawing.SizeF size;
			if (iSize != 0) { iLength = iSize; }
			if (iLength == 0) { iLength = 19; }
			int j;
			string y="";
			int jj = System.Math.Min(iLength, iSize);
			if (jj==0) jj = System.Math.Max(iLength, iSize);
			for (j=0; j<jj; j++) { y += "0";}
			size = _ownerPanel.grfx.MeasureString(y, _ownerPanel.Font);

			if (CanBeInactive && objInactive == null) {
				AddInactiveControl(node, strTitle, strVal, iTitlePosition, iFieldPosition, iLength, nSkipRows, nControlWidth, maxCellWidth, size);
				return;
			}

			if (objControl == null || !CanBeInactive) {
				TextIntBox ustr = new TextIntBox();
				ustr.Font = _ownerPanel.Font;
				ustr.Text = strVal;
				SmclSimpleNodeType stype = node;
				string max = stype["MAXVAL"];
				string min= stype["MINVAL"];
				ustr.MaxVal = long.MaxValue;
				ustr.MinVal = long.MinValue;
				string strTT = "";
				// Unlike the REAL limits, these are converted with the current culture. A
				// non-numeric limit throws here, during cell construction.
				if (max != null && max != "") {ustr.MaxVal = System.Convert.ToInt64(max);
					strTT = "max=" + max; 
				}
				if (min != null && min != "") {ustr.MinVal = System.Convert.ToInt64(min); 
					if (strTT == "") { strTT = "min=" + min; } else { strTT += ", min=" + min;}
				}
				// -1 stands for "no size attribute" when handed to the box.
				int fieldSize = -1;
				if (iSize > 0)
					fieldSize = iSize;
				ustr.FieldSize = fieldSize; // max field size
				if (strTT != "") { _ownerPanel._formMain.SetToolTip(ustr, strTT); }
				if (nControlWidth == 0) { ustr.Width = System.Math.Min((int)size.Width, maxCellWidth); }
				else ustr.Width = nControlWidth;
				ustr.MaxLength = iLength;
				ustr.Text = strVal;
				if (strTitle != "") {
					InsertTitle(iTitlePosition, strTitle, null);
				}
				InsertControl(ustr, nSkipRows, iFieldPosition);
			}
		}

		/// <summary>
		/// Binding a node also reads its type's EDIT attribute; "TRUE" in any letter case makes the
		/// cell editable. The setter needs a non-null node and a non-null attribute value.
		/// </summary>
		public SmclSimpleNode SimpleNode{get{return smclSimpleNode;} set
			{
				smclSimpleNode = value;
				string strVal = smclSimpleNode.NodeType["EDIT"];
				_bEditable = (strVal.ToUpper() == "TRUE");
			}
	}

		/// <summary>
		/// Builds the live control from the cell's stored Layout and node. Because the placeholder
		/// already exists, the Insert methods now take their control branch. A text box gets the
		/// placeholder's height plus 1, and its width is the placeholder's width plus 1, or the
		/// full cell in Explicit layouts. The placeholder's text, which SaveValue keeps current,
		/// then goes into the control. A placeholder must exist when this runs.
		/// </summary>
		public Control PrepareSimpleControl()
		{if (objControl == null) {
				AddSimpleControl(Width);
				if (objControl is System.Windows.Forms.TextBox) {
					((System.Windows.Forms.TextBox)objControl).Height = objInactive.Height+1;
					if (Layout != null && Layout == "Explicit" ) {
						((System.Windows.Forms.TextBox)objControl).Width = Width;
					} else {
						((System.Windows.Forms.TextBox)objControl).Width = objInactive.Width +1;
					}
				}
			objControl.Text = objInactive.Text;
		}
			return objControl;
		}  

		/// <summary>
		/// First saves and destroys the live control of any other focused cell, compared by node
		/// ID, then builds this cell's control if needed and focuses it. Focusing fires Enter, so
		/// onEnter makes this cell the panel's focused cell again.
		/// </summary>
		public Control ActivateSimpleControl()
		{if (_ownerPanel.FocusedCell != null 
				&& _ownerPanel.FocusedCell.SimpleNodeID != SimpleNodeID) {
			_ownerPanel.FocusedCell.DeactivateSimpleControl();
			_ownerPanel.FocusedCell = null;
		}
			if (objControl == null) {
				PrepareSimpleControl();
			}
			objControl.Focus();
			return objControl;
		}

		/// <summary>
		/// Acts only on placeholder-capable cells with a live control. It saves without raising
		/// errors, detaches the handlers added in AddSimpleControl, removes and disposes the
		/// control, and repaints its former area so the placeholder shows there. The rectangle is
		/// taken before disposal because the control cannot be read afterwards.
		/// </summary>
		public void DeactivateSimpleControl()
		{if (CanBeInactive && objControl != null) {
				this.SaveValue(false);
				Rectangle rect = new Rectangle(objControl.Left, objControl.Top, objControl.Width, objControl.Height);

				objControl.Leave -= OnLeaveHandler;
				objControl.Enter -= OnEnterHandler;
				if (objControl is System.Windows.Forms.TextBox) {
					((System.Windows.Forms.TextBox)objControl).TextChanged -= ChangeDataHandler;
				}
				if (objControl is VocControl) {
					((VocControl)objControl).ValueChanged -= ChangeDataHandler;
				}
				_ownerPanel.Controls.Remove(objControl);
				objControl.Dispose();
				objControl = null;
				_ownerPanel.Invalidate(rect, false);
			}
	}

		/// <summary>
		/// Reads the node type's attributes and builds the matching editor or read-only text.
		/// Vocabulary types are handled first; the others go by type name: STRING, INTEGER,
		/// BOOLEAN, REAL or DATE. LENGTH defaults to 0, DIMENTION to 5, and SKIPF to 1 row. A
		/// non-numeric LENGTH or SKIPF throws from Convert, since the conversion is not caught
		/// here.
		/// </summary>
		public void AddSimpleControl(string strTableType, SmclSimpleNode dNode, int MaxWidth)
		{this.SimpleNode = dNode;
			bool bEditable = false;
			this.Layout = strTableType;
			SmclSimpleNodeType stype = dNode.NodeType;
			string strTypeName = stype.TypeName;
			string strTitle = stype.Title;
			int iTitlePosition = stype.PosTitle;
			int iFieldPosition = stype.PosField;
			string strMask = "";
			string strVal;
			if (dNode.Value != null) {strVal = dNode.Value.ToString();
			} else { strVal = ""; }
			string strLength = "0";
			if (stype["LENGTH"] != "") { strLength = stype["LENGTH"]; }
			string strDimention = "5";
			if (stype["DIMENTION"] != "") { strDimention = stype["DIMENTION"]; }
			string strSizeF = stype["SIZEF"];
			int nControlWidth = 0;
			int iLength = System.Convert.ToInt32(strLength);
			string strDefault = stype["DEFAULT"];
			string strSkipf = stype["SKIPF"];
			int nSkipRows = 1;
			if (strSkipf != "") { nSkipRows = System.Convert.ToInt32(strSkipf); }
			string strEdit = stype["EDIT"];
			bEditable = (strEdit.ToUpper() == "TRUE");
			if (bEditable) _LastSimpleControl = this;

			// Editable fields in Explicit tables take the full width. Otherwise SIZEF is a
			// percentage of 80% of the primary screen width. For example, a 1280-pixel screen and
			// SIZEF 25 give 1280 * 80 * 25 / 10000 = 256, capped at MaxWidth. A bad SIZEF leaves
			// the width at 0.
			if (strTableType == "Explicit" && bEditable != false) {
				nControlWidth = MaxWidth;
			} else if (strSizeF != "") {
				try {
					System.Windows.Forms.Screen sc = System.Windows.Forms.Screen.PrimaryScreen;
					int nProcent = System.Convert.ToInt32(strSizeF);
					nControlWidth = sc.Bounds.Width * 80 * nProcent / 10000 ;
					if (nControlWidth > MaxWidth) nControlWidth = MaxWidth;
				} catch (Exception) {nControlWidth = 0;}
			}
			// Registration happens only during a rebuild, so calls from PrepareSimpleControl
			// outside a rebuild keep the existing index.
			if (bEditable && _ownerPanel.Rebuilding) {
				SimpleControlIndexOnPanel = _ownerPanel.AddSimpleControlToList(this);
			}
			// Summary tables show values read-only. The index registration above has already run
			// by this point.
			if (strTableType == "Summary") { bEditable = false; }

			smclSimpleNode = dNode;
			// Positions are given as percentages of the full width and become pixels relative to
			// this cell. For example, full width 600, position 50 and Left 100 give 50 * 600 / 100
			// - 100 = 200. Negative results are clamped to 0.
			if (iTitlePosition>0) {
				iTitlePosition = iTitlePosition*nFullWidth/100 - Left;}
			if (iTitlePosition<0) iTitlePosition = 0;  
			if (iFieldPosition>0) {
				iFieldPosition = iFieldPosition*nFullWidth/100 - Left;
			}
			if (iFieldPosition<0) iFieldPosition = 0; 

			if (dNode.NodeType.Lookup != null) {
				if (bEditable) { 
					// Boolean vocabularies use a checkbox whose Tag is replaced by the node. The
					// checkbox writes straight into the node through onBoolVocValueChanged.
					if (dNode.NodeType.TypeName == "BOOLEAN") {
						bool b = false;
						if (dNode.Value != null) {
							b = (bool) dNode.Value;
						} else {
							b = strDefault.ToUpper() == "TRUE";
						}
						this.InsertBoolean(ChangeDataHandler, strTitle, b, iTitlePosition, nSkipRows, true, MaxWidth);
						((System.Windows.Forms.CheckBox)this.objControl).Tag  = dNode;
						((System.Windows.Forms.CheckBox)this.objControl).CheckedChanged += new EventHandler(onBoolVocValueChanged);
					} else {
						this.CanBeInactive = true;
						this.InsertVocControl(dNode, ChangeDataHandler, strTitle, iTitlePosition, iFieldPosition, nSkipRows, nControlWidth, MaxWidth);
					}
					if (objControl != null) {
						objControl.Leave += OnLeaveHandler;
						objControl.Enter += OnEnterHandler;
					}
				} else {
					// Read-only vocabulary values are looked up by comparing key strings, falling
					// back to the DEFAULT key when the value is empty. The matching display text
					// becomes fixed text. No match shows an empty field.
					System.Collections.ICollection Dict;
					string strKey = "";
					string strValue;
					if (dNode.Value != null) {strKey = dNode.Value.ToString();}
					if (strKey == null || strKey == "") { strKey = strDefault; }
					Dict = dNode.NodeType.Lookup.GetUsableValues(dNode.Text);
					strValue = "";
					foreach (System.Collections.DictionaryEntry entry in Dict) { 
						if (entry.Key.ToString() == strKey) {
							strValue = entry.Value.ToString();
							break;
						} 
					}
					
					this.InsertFixedText(strTitle, strValue, iTitlePosition, iFieldPosition, nSkipRows, MaxWidth);
				}
			} else switch (strTypeName) {
			     // Only unmasked strings can start as a placeholder. A masked string is built as a
			     // live StringControl right away.
			     case "STRING":
						 strMask = stype["MASK"];
						 if (bEditable) { 
							if (strMask == null) {strMask="";}
							if (iLength == 0) {iLength = 255;}
							if (strVal == "") { strVal = strDefault; }
							int nSize=0;
							string strSize=dNode.NodeType["SIZE"];
							if (strSize != "") nSize = System.Convert.ToInt32(strSize);
							string strAlph =dNode.NodeType["ALPHABET"];
							if (strMask == "") { CanBeInactive = true; }
							this.InsertString(stype, ChangeDataHandler, strTitle, strVal, strMask, strAlph, iTitlePosition, iFieldPosition, iLength, nSize, nSkipRows, nControlWidth, MaxWidth);
							if (objControl != null) {
								objControl.Leave += OnLeaveHandler;
								objControl.Enter += OnEnterHandler;
							}
						 } else {
							// A read-only string shows its default text under its title. If there
							// is no default, only the title is shown; if there is no title, the
							// default is shown in the title's place.
							if (strDefault != "" && strTitle != "") {
								InsertFixedText(strTitle, strDefault, iTitlePosition, iFieldPosition, nSkipRows, MaxWidth); 
							} else if (strTitle != "") {
								InsertTitle(iTitlePosition, strTitle, _ownerPanel.Font);
							} else { InsertTitle(iTitlePosition, strDefault, _ownerPanel.Font); }
						 }
						 break;
				 case "INTEGER":
						 if (bEditable) {
							int imaxlen=0; string strSize=dNode.NodeType["SIZE"];
							if (strSize != "") imaxlen = System.Convert.ToInt32(strSize);
							if (strVal == "") {strVal = strDefault;}
							this.CanBeInactive = true;
							InsertInteger(stype, strTitle, strVal, iTitlePosition, iFieldPosition, iLength, imaxlen, 
								nSkipRows, nControlWidth, MaxWidth);
							if (objControl != null) {
								objControl.Leave += OnLeaveHandler;
								objControl.Enter += OnEnterHandler;
								objControl.TextChanged += ChangeDataHandler;
								// In Explicit tables, the control and the placeholder are both
								// trimmed to MaxWidth.
								if (strTableType == "Explicit" && objControl.Width > MaxWidth) objControl.Width = MaxWidth;
							}
							if (objInactive != null && strTableType == "Explicit" && objInactive.Width > MaxWidth) objInactive.Width = MaxWidth;
						 } else {
							if (strDefault != "") {
								InsertFixedText(strTitle, strDefault, iTitlePosition, iFieldPosition, nSkipRows, MaxWidth);
							} else {
								InsertTitle(iTitlePosition, strTitle, _ownerPanel.Font);
							}
						 }
						 break;
				 // Booleans are built as live controls and never become placeholders. Every
				 // boolean control's TextChanged runs onDataChanged, while only editable ones take
				 // part in focus handling.
				 case "BOOLEAN":
						 if (dNode.Value == null) {
							bool b = strDefault.ToUpper() == "TRUE";
							InsertBoolean(ChangeDataHandler, strTitle, b, iTitlePosition, nSkipRows, bEditable, MaxWidth);
						 } else {
							InsertBoolean(ChangeDataHandler, strTitle, (bool)dNode.Value, iTitlePosition, nSkipRows, bEditable, MaxWidth);
						 }
						 if (bEditable) {
							objControl.Leave += OnLeaveHandler;
							objControl.Enter += OnEnterHandler;
						 }
						 objControl.TextChanged += new EventHandler(this.onDataChanged);
						 break;
				 // The stored number is formatted with DIMENTION decimals, the point is turned
				 // into a comma, and trailing zeros after the comma are stripped. For example,
				 // 12.5 with DIMENTION 3 gives "12.500", then "12,500", then "12,5".
				 case "REAL":
						 if (bEditable)
						  { int idim=5; CanBeInactive = true;
							  if (strDimention != null && strDimention != "") {
										idim = System.Convert.ToInt32(strDimention);
									}
							if (strVal == "") { strVal = strDefault; 
							} else {
								string strFormat = "{0:F" + strDimention.Trim() + "}";
								double dval = System.Convert.ToDouble(strVal);
								strVal = string.Format(strFormat, dval);
								strVal = strVal.Replace(".", ",");
								while (strVal.IndexOf(",") >= 0 && strVal.Substring(strVal.Length-1,1) == "0") {
									strVal = strVal.Substring(0, strVal.Length-1);
								}
							} 
							this.InsertReal(stype, strTitle, strVal, iTitlePosition, iFieldPosition, iLength, idim, 
								nSkipRows, nControlWidth, MaxWidth);
							if (objControl != null) {
								objControl.Leave += OnLeaveHandler;
								objControl.Enter += OnEnterHandler;
								objControl.TextChanged += ChangeDataHandler;
							}
						 } else {
							InsertFixedText(strTitle, strDefault, iTitlePosition, iFieldPosition, nSkipRows, MaxWidth);
						 }
						 break;
				 // The date is shown as two-digit day, two-digit month and the year, separated by
				 // points. An empty value falls back to DEFAULT.
				 case "DATE":
						 if (bEditable) {
							if (dNode.Value != null) {
								DateTime ddtt = (DateTime) dNode.Value;
								string dayStr = ddtt.Day.ToString();
								if (dayStr.Length < 2) dayStr = "0" + dayStr;
								string monthStr = ddtt.Month.ToString();
								if (monthStr.Length < 2) monthStr = "0" + monthStr;
								strVal = dayStr + "." + monthStr +  "." + ddtt.Year; 
							} else {
								strVal = "";
							} 
							if (strVal == "") {strVal = strDefault; } 
							this.CanBeInactive = true;
						  this.InsertDate(stype, strTitle, strVal, iTitlePosition, iFieldPosition, nSkipRows, MaxWidth);
							if (objControl != null) {
								objControl.Leave += OnLeaveHandler;
								objControl.Enter += OnEnterHandler;
								objControl.TextChanged += ChangeDataHandler;
							}
						 } else {
							InsertFixedText(strTitle, strDefault, iTitlePosition, iFieldPosition, nSkipRows, MaxWidth);
						 }
						 break;
			}
			// Outside a rebuild, the live control takes the placeholder's width so the two occupy
			// the same space.
			if (objControl != null) {
				this.objControl.TabIndex = SimpleControlIndexOnPanel;
				if (objInactive != null && _ownerPanel.Rebuilding == false) objControl.Width = objInactive.Width+0;
			}
		}

		public void SetExplicitHeight(int newHeight)
		{Height = newHeight;
			if (objInactive != null) objInactive.Height =  newHeight;
		}

		/// <summary>
		/// A text box stretches from its Left to the cell's right edge, and the placeholder stops
		/// one pixel short of that edge.
		/// </summary>
		public void SetExplicitWidth(int newCellWidth)
		{Width = newCellWidth;
			if (objControl != null && objControl is System.Windows.Forms.TextBox) {
				objControl.Width = Width - objControl.Left; 
			}
			if (objInactive != null) {
				objInactive.Width = Width - objInactive.Left-1;
			}
		}

		public void AddSimpleControl(int MaxWidth)
		{this.AddSimpleControl(this.Layout, this.smclSimpleNode, MaxWidth);}

		/// <summary>
		/// Invalidates a rectangle the size of the placeholder at the cell's absolute origin and
		/// returns it. A cell without a placeholder invalidates nothing and returns an empty
		/// rectangle.
		/// </summary>
		public Rectangle InvalidateCellArea()
		{if (this.objInactive != null) {
				Point p = GetAbsolutePosition(new Point(0, 0));
				Rectangle r = this.objInactive.Rectangle;
				r.Location = p;
				this._ownerPanel.Invalidate(r, false);
				return r;
			}
			return new Rectangle(0,0,0,0);
	}

		/// <summary>
		/// Child cells are disposed first, depth-first, and then detached. The live control loses
		/// its handlers and is disposed, and the placeholder reference is dropped.
		/// </summary>
		public void Dispose()
		{foreach (TableCell tCell in Controls) { tCell.Dispose(); }
			smclSimpleNode = null;
			Controls.Clear();
			if (objControl != null) {
				objControl.Leave -= OnLeaveHandler;
				objControl.Enter -= OnEnterHandler;
				if (objControl is System.Windows.Forms.LinkLabel) {
					System.Windows.Forms.LinkLabel mylink = (System.Windows.Forms.LinkLabel)objControl;
					mylink.Click -= OnLinkNavHandler;
				}
				objControl.Dispose();
				objControl = null;
			}
			if (objInactive != null) {
				objInactive = null;
			}
		}

		/// <summary>
		/// Both edges count as inside. For example, a cell at (10,20) of size 50x30 accepts X from
		/// 10 to 60 and Y from 20 to 50.
		/// </summary>
		public bool MouseInside(int X, int Y)
		{Point PointCell = GetAbsolutePosition(new Point(0, 0));
			if (X >= PointCell.X && X <= PointCell.X + Width && 
				Y >= PointCell.Y && Y <= PointCell.Y + Height)
			{return true;}
			return false;
		}

		/// <summary>
		/// Sets a plain, non-vocabulary field from text. If no live control exists, one is built
		/// for the duration of the call, the text is saved without raising errors, and the control
		/// is removed again. REAL text has its points turned into commas, and numbers lose their
		/// spaces, so "1 234.5" becomes "1234,5". It returns false only for vocabularies; failures
		/// are swallowed.
		/// </summary>
		public bool SetValue(string strValue)
		{string strType = smclSimpleNode.NodeType.TypeName;
			if (smclSimpleNode.NodeType.Lookup != null) {
				return false; //for vocabularies
			}
			bool bCtrlFlag = (objControl != null);
			if (strType == "STRING" || strType == "INTEGER" || strType == "REAL" || strType == "DATE") {
				try {
					if (!bCtrlFlag) {  // No Control - No Focus - Invisible
						PrepareSimpleControl();
					}
					HideError();
					if (strType == "REAL") strValue = strValue.Replace(".", ",");
					if (strType == "INTEGER" || strType == "REAL") strValue = strValue.Replace(" ", "");

					objControl.Text = strValue;
					this.SaveValue(false);
					if (!bCtrlFlag) {    // Destroy controls.
						DeactivateSimpleControl();
					}

				} catch (System.Exception) {
				}
			}
			return true;
		}

		/// <summary>
		/// Matching ignores spaces and letter case, with upper-casing done under ru-RU rules, so
		/// "ab c" matches an item shown as "A BC". The node takes the item's key and the
		/// placeholder shows its display text.
		/// </summary>
		private bool SetInactiveVocValue(string strItemName)
		{strItemName = strItemName.Replace(" ", "");
			strItemName = strItemName.ToUpper(new System.Globalization.CultureInfo("ru-RU"));
			SmclSimpleNode dNode = this.SimpleNode;
			System.Collections.ICollection Dict = dNode.NodeType.Lookup.GetUsableValues(dNode.Text);
			foreach (System.Collections.DictionaryEntry entry in Dict) {
				string str = entry.Value.ToString().ToUpper(new System.Globalization.CultureInfo("ru-RU"));
				str = str.Replace(" ", "");
				if (str == strItemName) {
					dNode.Value = (IComparable)entry.Key;
					objInactive.Text = entry.Value.ToString();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With a live VocControl the control does the matching; with no live control the
		/// placeholder path is used. A live control of any other kind returns false.
		/// </summary>
		public bool SetVocValue(string strValue)
		{if (smclSimpleNode.NodeType.Lookup == null) {
				return false;
			}
			bool bCtrlFlag = (objControl != null);
			if (bCtrlFlag) {
				if (objControl is Evnorio.Smcl.GUI.Controls.VocControl) {
					VocControl vc = (VocControl)objControl;
					return vc.SetValueByItemName(strValue);
				}
			} else {
				return SetInactiveVocValue(strValue); 
			}
			return false;
		}
		}
}

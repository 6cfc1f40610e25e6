/*
 * Finds required SMCL values that are still empty and lets the UI step through them. CheckDocument
 * starts at the layout's root navigation node. It walks form tables recursively and adds one
 * ErrDescription to errorsList for each required simple node whose value is null. Summary tables
 * and repeating-form headers are skipped. The navigation methods move the currentItem cursor over
 * errorsList, jump to the erroneous form through its anchor, and re-read the visible panel's
 * simple-control cells to find the one with the matching node ID. CheckDocument must run before
 * navigating, and reset returns the cursor to before the first error.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Evnorio.Smcl.Debug;
using Evnorio.Smcl.UI;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.SOM;

using Evnorio.Smcl;
using Evnorio.Smcl.GUI.Layout;

using SMCLForms.Layout;


namespace SMCLForms.Errors
{
    /// <summary>
    /// One missing required value: the anchor identifies the form to navigate to, and the node ID
    /// identifies the cell to locate there afterwards.
    /// </summary>
    internal class ErrDescription
    {
        public SmclAnchor formAnchor = null;
        public long SimpleControlID = 0;
        public string Description = null;
    }

    internal class ErrChecker
    {
        /// <summary>
        /// -1 means "before the first error", so the first NextErrCell moves to index 0.
        /// </summary>
        private int currentItem = -1;
        private TreeNode currentNode = null;
        /// <summary>
        /// Tree view nodes flattened in pre-order when the checker is created; later changes to the
        /// tree view are not picked up.
        /// </summary>
        private ArrayList tNodes = null;
        private ArrayList simpleControls = null; // список всех SimpleControls на форме
        private TreeView _tv = null;
        private TableCell _tCell = null;
        private int CurrentNodeNumber = 0;

        public int Index
        {
            get { return currentItem; }
        }

        private DocumentLayout _dLayout = null;
        /// <summary>
        /// Filled only by CheckDocument, which clears it first; its count equals the value
        /// CheckDocument returns.
        /// </summary>
        public ArrayList errorsList = null;

        public ErrChecker(TreeView tv, DocumentLayout dLayout)
        {
            _tv = tv;
            _dLayout = dLayout;

            tNodes = new ArrayList();
            simpleControls = null;

            errorsList = new ArrayList();

            // Collects the tree nodes before reset, because reset only loads the simple-control
            // list when at least one tree node exists.
            FillNodesList(_tv);
            reset();
        }

        /// <summary>
        /// Returns the number of errors it adds to errorsList. For example, a table with one empty
        /// required cell plus a complex cell whose nested table has another empty required cell
        /// returns 2 and adds two entries.
        /// </summary>
        private long CheckTable(SmclTable smclTable, SmclAnchor formAnchor)
        {
            long errCounter = 0;

            if (smclTable.TableType.ToString() == "Summary")
                return errCounter;
            ErrDescription err;
            foreach (SmclTableRow row in smclTable.Rows)            
                foreach (SmclTableCell cell in row.Cells)            
                    if(cell.SimpleContent != null)
                    {
                        SmclSimpleNode sNode = cell.SimpleContent;
                        SmclSimpleNodeType sNodeType = sNode.NodeType;

                        // Only null counts as empty: an empty string value is not reported.
                        if ((sNodeType.Use == SimpleNodeUse.Required) &&
                           (sNode.Value == null))
                        {
                            errCounter++;
                            err = new ErrDescription();
                            // For example, element title "Name" in form "Client" gives: Не
                            // заполнен обязательный элемент "Name" в форме "Client". A missing
                            // title simply drops that part.
                            if ((sNodeType.Title != null) && (sNodeType.Title != ""))
                                err.Description = "Не заполнен обязательный элемент \"" + sNodeType.Title + "\"";
                            else
                                err.Description = "Не заполнен обязательный элемент";
                            if ((formAnchor.Title != null) && (formAnchor.Title != ""))
                                err.Description += " в форме \"" + formAnchor.Title + "\".";
                            else
                                err.Description += ".";
                            err.SimpleControlID = sNode.ID;
                            err.formAnchor = formAnchor;

                            errorsList.Add(err);
                        
                        }
                    }
                    else if (cell.ComplexContent != null)
                    {
                        // Nested tables keep the enclosing form's anchor, so their errors navigate
                        // to the same form.
                        foreach (SmclTable tbl in cell.ComplexContent.Tables)
                            if (tbl.TableType.ToString() != "Summary")
                                errCounter += CheckTable(tbl, formAnchor);
                    }
            return errCounter;
        }

        /// <summary>
        /// Returns 0 for a null node. Otherwise the anchor target is cast to SmclSubform, so a
        /// non-subform target throws InvalidCastException.
        /// </summary>
        public long CheckForm(SmclNavTreeNode navNode)
        {
            long errCounter = 0;

            if (navNode == null)
                return errCounter;

            SmclSubform subform = (SmclSubform)navNode.Anchor.Target;
            if (subform.DataSource is SmclArray) // Если это хидер повторяющейся формы, то она должна уже быть заполнена данными
                return errCounter; 

            // Set when a summary table's last row is bound to an ARRAY node; that marks the form
            // as a repeating-form header.
            bool bRepeatingFormHeader = false;
            //Вычисляем заполненность формы
            foreach (SmclTable frmTable in subform.Tables)
                if (frmTable.TableType.ToString() != "Summary")
                    errCounter += CheckTable(frmTable, navNode.Anchor);
                // the last row is a data row; the first is the heading row of a summary with columns
                else if (frmTable.Rows[frmTable.Rows.Length - 1].DataSource.NodeType.TypeName == "ARRAY")
                    bRepeatingFormHeader = true; //Если это хидер кратной формы, то детий не проверяем

            // Recurses into child forms depth-first, so errors are listed in navigation-tree
            // order.
            if(!bRepeatingFormHeader) // Если форма не кратная, то смотрим детей
                foreach (SmclNavTreeNode chNode in navNode.Children)
                    errCounter += CheckForm(chNode);

            return errCounter;
        }

        /// <summary>
        /// Clearing first keeps repeated checks from piling up entries. The cursor is not changed
        /// here, so call reset to restart from the first error.
        /// </summary>
        public long CheckDocument()
        {
            SmclLayout smclLayout = _dLayout.GetLayout();
            long errCounter = 0;

            errorsList.Clear();

            if (smclLayout == null)
                return 0;

            errCounter += CheckForm(smclLayout.RootNavTreeNode);

            return errCounter;
        }

        /// <summary>
        /// Recurses in pre-order: each node is added before its children.
        /// </summary>
        private void FillNodesList(TreeView tv)
        {           
            foreach (TreeNode treeNode in tv.Nodes)
                FillNodesList(treeNode);
        }

        private void FillNodesList(TreeNode tn)
        {
            tNodes.Add(tn);

            foreach (TreeNode treeNode in tn.Nodes)
                FillNodesList(treeNode);
        }

        /// <summary>
        /// Clears the cursor and reloads the simple-control cells from the panel that is currently
        /// visible.
        /// </summary>
        public void reset()
        {
            currentItem = -1;
            CurrentNodeNumber = 0;
            _tCell = null;

            if (tNodes.Count > 0)
            {
                currentNode = (TreeNode)tNodes[0];
                FillSimpleControlsList();
            }
            else
                currentNode = null;
        }

        private void FillSimpleControlsList()
        {
            // Re-read after every navigation, because the visible panel, and so its cells, changes
            // when another form is shown.
            simpleControls = _dLayout.visiblePanel.SimpleControlTableCells;
        }

        // Коплексный метод заполнения simpleControls, модификация рекурсивного КЛП
        private void FillSimpleControlsList(object ctrl)
        {
            // For a DocPanel, adds each child cell marked as a simple control and then recurses
            // into that child; an exception from one child is swallowed so collection goes on.
            if (ctrl is DocPanel)
            {
                DocPanel control = (DocPanel)ctrl;
                foreach (object curCtrl in control.Controls)
                {
                    try
                    {

                        if (curCtrl is TableCell)
                        {
                            TableCell tCell = (TableCell)curCtrl;
                            if (tCell.isSimpleControl == true)
                                simpleControls.Add(tCell);
                        }


                    }
                    catch (Exception) { /* do nothing */ }
                    FillSimpleControlsList(curCtrl);
                }
            }
            else if (ctrl is Table)
            {
                FillSimpleControlsList(ctrl);
            }
            else if (ctrl is TableCell)
            {
                try
                {

                    if (ctrl is TableCell)
                    {
                        TableCell tCell = (TableCell)ctrl;
                        if (tCell.isSimpleControl == true)
                            simpleControls.Add(tCell);
                    }

                }
                catch (Exception) { /* do nothing */ }
                FillSimpleControlsList(ctrl);
            }
        }



        /// <summary>
        /// Linear search that returns the first cell whose node ID matches, or null when the
        /// current form shows no such cell.
        /// </summary>
        private TableCell GetCellByControlID(long idNode, DocPanel dPanel)
        {
            TableCell tcell = null;
            
            for (int i = 0; i < simpleControls.Count; i++)
            {
                tcell = (TableCell)simpleControls[i];
                if (tcell.SimpleNodeID == idNode)
                    return tcell;
            }

            return null;

        }

        /// <summary>
        /// An out-of-range index returns null without navigating. Navigation must happen before the
        /// refill so the lookup searches the newly shown form's cells. The cursor is not moved.
        /// </summary>
        public TableCell ErrCell(DocPanel dPanel, int itemNumber)
        {
            TableCell tCell = null;
            if (itemNumber < 0 || itemNumber >= errorsList.Count)
                return tCell;

            ErrDescription err = (ErrDescription)errorsList[itemNumber];
            err.formAnchor.Navigate();

            FillSimpleControlsList();

            long ctrlID = err.SimpleControlID;
            tCell = GetCellByControlID(ctrlID, dPanel);
            return tCell;
        }

        public TableCell NextErrCell(DocPanel dPanel)
        {
            // Pre-increment moves the cursor before the lookup; with 3 errors and the cursor at 2,
            // it returns null and the cursor stays at 2.
            if (currentItem < errorsList.Count - 1)
                return ErrCell(dPanel, ++currentItem);
            else
                return null;
        }

        public TableCell PrevErrCell(DocPanel dPanel)
        {
            // From 0 or -1 it returns null; from 1 it moves to 0.
            if (currentItem > 0)
                return ErrCell(dPanel, --currentItem);
            else
                return null;
        }

        public TableCell ErrCellByIndex (DocPanel dPanel, int Index)
        {
            // The cursor moves only for a valid index, so an invalid request leaves the current
            // position unchanged.
            if (Index >= 0 && Index < errorsList.Count)
            {
                currentItem = Index;
                return ErrCell(dPanel, currentItem);
            }
            else
                return null;
        }
    }
}

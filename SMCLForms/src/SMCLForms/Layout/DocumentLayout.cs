/*
 * Hosts the editable view of an SMCL document using two DocPanel slots: one shown, one hidden
 * "shadow" panel where each new layout is built before `swapPanels` brings it forward and disposes
 * the old one. Navigation events from `SmclLayout.NavigateAnchor` arrive in `OnNavHandler`. It
 * validates the shown panel, may autosave, builds the target subform in the shadow panel and
 * swaps. `OpenFileAndBuildLayout` (document file) and `BuildLayout` (template resource) tear down
 * the current view, attach a new data source and build the root subform, with `_Rebuilding` set so
 * navigation skips validation meanwhile. Fields set before a scroll-keeping swap, such as
 * `LastRowOperation`, `RowIDBefore` and the Excel clipboard target, tell `swapPanels` where to put
 * focus afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Evnorio.Smcl;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.GUI.Layout;
using Evnorio.Smcl.SOM;
using Evnorio.Smcl.UI;

using Evnorio.Smcl.Debug;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using System.ComponentModel;
using Microsoft.Win32;
using System.IO;

using Evnorio.Crypt;
namespace SMCLForms.Layout
{
    //Хранит:
    //1. Компоновку документа в текущем состоянии: панели (аннексы, вложенные таблицы) с размещенными на них элементами
    //2. Массив данных

    public class DocumentLayout
    {
        /// <summary>
        /// Two panel slots. `visiblePanelIndex` and `shadowPanelIndex` start as 1 and 0 and are
        /// only ever exchanged, so they always name different slots.
        /// </summary>
        private DocPanel[] documentPanels;
        private int visiblePanelIndex;
        private int shadowPanelIndex;
        public System.Windows.Forms.Panel _panelParent;

        private Form1 _formMain;

        ///
            /// Флажок, устанавливающийся если в текущем документе были сделаны какие-либо изменения, но не были сохранены
            /// 
        private bool _isDirty;

        ///
        /// Данные с шаблоном по которому строится компоновка. 

        private SmclLayout smclLayout;
        /// <summary>
        /// Copied onto the document root by `SaveDocumentToFile` before every save.
        /// </summary>
        public Certificate SigningCert;
        /// <summary>
        /// Checked both in `OnNavHandler` and again inside `AutoSaveFile`; both must pass before an
        /// autosave is written.
        /// </summary>
        public bool bAutoSaveOnNavigate = false;
        public bool bUpdateOnChange = true;

        /// <summary>
        /// -1 means nothing has been autosaved yet under `_AutoSaveFileName`; afterwards it
        /// alternates between 0 and 1.
        /// </summary>
        private int _AutoSaveIndex = -1;
        private string _AutoSaveFileName;
        /// <summary>
        /// Compared in `swapPanels` against "DELETE", "INSERT" and "INSERT_Excel", and reset to
        /// empty there after a scroll-keeping swap.
        /// </summary>
        public string LastRowOperation;
        public long ChangedTableIndex;
        /// <summary>
        /// True while a document or template is being loaded; `OnNavHandler` skips validation of
        /// the shown panel while it is set.
        /// </summary>
        private bool _Rebuilding = false;
        

        /// <summary>
        /// Subform shown in the visible panel; rebuilt by `RefreshForm` and used to move the tree
        /// back when navigation is refused or fails.
        /// </summary>
        private SmclSubform currentSubForm;

        public bool bValidateOnNavigate = true;

        /// <summary>
        /// Kept in a field so the same delegate instance can be removed from the old `SmclLayout`
        /// in `BuildLayout` and added to the new one.
        /// </summary>
        NavigateAnchorEvent _navHandler;

        /// <summary>
        /// Both slots start empty with visible index 1 and shadow index 0, so the first build goes
        /// into slot 0 and the first swap makes slot 0 visible.
        /// </summary>
        public DocumentLayout(Form1 frmMain, System.Windows.Forms.Panel panelParent)
        {
            _navHandler = new NavigateAnchorEvent(OnNavHandler);
            visiblePanelIndex = 1;
            shadowPanelIndex = 0;
            ClearCBParams();
            _panelParent = panelParent;
            _formMain = frmMain;
            _isDirty = false;

            LastRowOperation = "";
            ChangedTableIndex = -1;
            _Rebuilding = false;

            documentPanels = new DocPanel[2];
            documentPanels[0] = null;
            documentPanels[1] = null;

            smclLayout = new SmclLayout();
            smclLayout.NavigateAnchor += _navHandler;
        }

        /******************************************************************************
    ДАННЫЕ О КОМПОНОВКЕ
    *******************************************************************************/
        public string TemplateVersion
        {
            get
            {
                // Returns empty only when there is no layout object; otherwise it reads through
                // the attached document's root form.
                if (smclLayout == null) return "";
                return smclLayout.DataSource.Root.Form.Version;
            }
        }

        public string TemplateDateCreated
        {
            get
            {
                if (smclLayout == null) return "";
                return smclLayout.DataSource.Root.Form.DateCreated.ToString();
            }
        }

        public string TemplateName
        {
            get
            {
                if (smclLayout == null) return "";
                return smclLayout.DataSource.Root.Form.Name;
            }
        }


        public DocPanel visiblePanel
        {
            get
            {
                // Yields null until the first swap has filled the visible slot.
                return documentPanels[visiblePanelIndex];
            }
        }

        public DocPanel shadowPanel
        {
            get
            {
                // Created lazily, so after `swapPanels` empties the shadow slot, the next read of
                // this property makes a fresh panel.
                if (documentPanels[shadowPanelIndex] == null)
                {
                    PrepareShadowPanel();
                }
                return documentPanels[shadowPanelIndex];
            }
        }

        ///
        /// Полное пересоздание затененной панели

        private void PrepareShadowPanel()
        {
            // The panel width comes from the primary screen: a 1920-pixel screen gives 1920*4/5-40
            // = 1496. The panel is sent to the back so it stays hidden behind the visible panel
            // while it is built.
            documentPanels[shadowPanelIndex] = new DocPanel(_formMain, this);
            documentPanels[shadowPanelIndex].font = _formMain.CurrentFont;
            Screen screen = Screen.PrimaryScreen;
            documentPanels[shadowPanelIndex].FullWidth = screen.Bounds.Width * 4 / 5 - 40;
            documentPanels[shadowPanelIndex].Left = 0;
            documentPanels[shadowPanelIndex].Top = 0;
            _panelParent.SuspendLayout();
            _panelParent.Controls.Add(documentPanels[shadowPanelIndex]);
            documentPanels[shadowPanelIndex].SendToBack();
            _panelParent.ResumeLayout(false);
        }

        ///
        /// Меняем местами созданный экземпляр панели шаблона с панелью для текущего лэйаута

        public void swapPanels(bool bSaveAutoScrollPosition)
        {
            // The scroll offset is read before it may be reset, so it can be restored on the new
            // panel when `bSaveAutoScrollPosition` is true.
            System.Drawing.Point ptCurrent = new System.Drawing.Point(0, 0);
            ptCurrent = _panelParent.AutoScrollPosition;
            if (!bSaveAutoScrollPosition)
                _panelParent.AutoScrollPosition = new System.Drawing.Point(0, 0);
            // The shadow panel fills the parent's client area before it becomes the shown panel.
            shadowPanel.Width = _panelParent.ClientSize.Width;
            shadowPanel.Height = _panelParent.ClientSize.Height;
            shadowPanel.Top = 0;
            shadowPanel.Left = 0;

            // Exchanging the indices turns the freshly built shadow panel into the visible one,
            // and the old visible panel becomes the shadow.
            int tmpswp = visiblePanelIndex;
            visiblePanelIndex = shadowPanelIndex;
            shadowPanelIndex = tmpswp;
            visiblePanel.Enabled = true;
            visiblePanel.BringToFront();
            _formMain.StartResize();
            // This check always passes because the getter creates a panel for an empty slot. On
            // the first swap, when no old panel exists, a new one is created here and then torn
            // down.
            if (shadowPanel != null)
            {
                try
                {
                    // An exception while disabling the old panel is ignored so the removal and
                    // disposal below still run.
                    shadowPanel.Enabled = false;
                }
                catch (Exception ex) { }

                _panelParent.Controls.Remove(shadowPanel);
                // The old panel is detached in this order: remove from the parent, drop focus,
                // unlink handlers, clear, dispose. The slot is then nulled so the next build
                // starts from a new panel.
                shadowPanel.ClearFocusedCell();
              
                shadowPanel.UnlinkEventHandlers();
                shadowPanel.Clear();
                shadowPanel.Dispose();
                documentPanels[shadowPanelIndex] = null;
            }
            // Handlers are linked only after the old panel's handlers were unlinked.
            visiblePanel.LinkEventHandlers();
            if (bSaveAutoScrollPosition)
            {
                // AutoScrollPosition reads back negative offsets but must be assigned positive
                // ones, so both are negated. A read of (-30, -240) is restored by assigning
                // (30, 240).
                ptCurrent.X = -ptCurrent.X;
                ptCurrent.Y = -ptCurrent.Y;
                _panelParent.AutoScrollPosition = ptCurrent;
                //Если была удалена строка таблицы, то необходимо установить курсор на первый элемент предыдущей строки
                if (LastRowOperation == "DELETE" && RowIDBefore > 0 && ChangedTableIndex > 0)
                {
                    long lResult = -1;
                    // After a row delete, focus goes to the row before the removed one:
                    // RowIDBefore 3 looks up row 2 of table ChangedTableIndex. A negative result
                    // leaves focus as it is.
                    lResult = visiblePanel.GetFirstControlInTheRow(RowIDBefore - 1, ChangedTableIndex);
                    if (lResult >= 0)
                        visiblePanel.SetFocusByID(lResult);
                }
                // For an insert, RowIDBefore may be 0 because the lookup is for the row after it,
                // for example the first control of the row following row 0.
                if (LastRowOperation == "INSERT" && RowIDBefore >= 0 && ChangedTableIndex > 0)
                {
                    long lResult = -1;
                    lResult = visiblePanel.GetFirstControlInTheNextRow(RowIDBefore, ChangedTableIndex);
                    if (lResult >= 0)
                        visiblePanel.SetFocusByID(lResult);
                }
                if (LastRowOperation == "INSERT_Excel")
                {
                    // This branch works only when `SetExcelCBParams` stored a clipboard before the
                    // rebuild.
                    if (_ExcelCB == null) return;
                    bool bFound = false;
                    // The target cell is found by position: the table by tag, then the
                    // `_nRowIndex`-th row and `_nCellIndex`-th cell in `Controls` order. Row 2,
                    // column 1 means the third row and its second cell.
                    Table tmpTable = FindTableByTag(_nTableIndex);
                    if (tmpTable != null)
                    {
                        int nIndexOfRow = 0;
                        foreach (TableRow tCurrentRow in tmpTable.Controls)
                        {
                            if (nIndexOfRow == _nRowIndex)
                            {
                                int nIndexOfCol = 0;
                                foreach (TableCell tmpCell in tCurrentRow.Controls)
                                {
                                    if (nIndexOfCol == _nCellIndex)
                                    {
                                        bFound = true;
                                        // If no simple control can be prepared, focus is not
                                        // moved, and the paste below then depends on the panel
                                        // already having a focused cell.
                                        if (tmpCell.PrepareSimpleControl() == null)
                                            break;
                                        tmpCell.SetFocus();
                                        visiblePanel.FocusedCell = tmpCell;
                                        break;
                                    }
                                    nIndexOfCol++;
                                }
                            }
                            if (bFound)
                                break;
                            nIndexOfRow++;
                        }
                    }
                    if (bFound && visiblePanel.FocusedCell != null)
                    {
                        _formMain.Cursor = Cursors.WaitCursor;
                        visiblePanel.PasteDataFromExcel(_ExcelCB);
                        _formMain.Cursor = Cursors.Default;
                    }
                    // Clearing the stored target keeps a later rebuild from pasting the same
                    // clipboard again.
                    ClearCBParams();

                }
                LastRowOperation = "";
            }
        }
        /// <summary>
        /// Excel paste target stored by `SetExcelCBParams`; -1 and null mean no pending paste.
        /// </summary>
        int _nTableIndex = -1, _nRowIndex = -1, _nCellIndex = -1;
        ExcelClipBoard _ExcelCB = null;
        public long RowIDBefore;

        /// <summary>
        /// Stores a paste target for the next `swapPanels(true)` run with `LastRowOperation` set to
        /// "INSERT_Excel". `Table` is matched against table tags, and `Row` and `Col` are
        /// zero-based positions.
        /// </summary>
        public void SetExcelCBParams(ExcelClipBoard ecb, int Table, int Row, int Col)
        {
            _ExcelCB = ecb;
            _nTableIndex = Table;
            _nRowIndex = Row;
            _nCellIndex = Col;
        }

        public void ClearCBParams()
        {
            _ExcelCB = null;
            _nTableIndex = -1;
            _nRowIndex = -1;
            _nCellIndex = -1;
        }

        ///
        /// Возвращает таблицу, у которой есть нужный тег.

        private Table FindTableByTag(int TagVal)
        {
            // Depth-first search. Each root table is checked first, then searched inside before
            // moving to the next root, so the first match in that order wins. Tags compare as
            // strings, so a tag of 5 or "5" matches `TagVal` 5.
            Table resultTable = null;
            string strTagVal = TagVal.ToString();

            //Сначала поищем в корневых таблицах
            foreach (Table tCurrentTable in visiblePanel.Tables)
            {
                if (tCurrentTable.TableTag != null && tCurrentTable.TableTag.ToString() == strTagVal)
                    return tCurrentTable;
                else
                {
                    //Если не нашли, посмотрим во всех вложенных
                    resultTable = FindTableByTag(tCurrentTable, TagVal);
                    if (resultTable != null)
                        return resultTable;
                }
            }
            return null;
        }

        /// <summary>
        /// Recursive step over a cell's child controls: a child table whose tag matches is
        /// returned, otherwise the child is searched in turn. Null means no match below `tCell`.
        /// </summary>
        private Table FindTableByTag(TableCell tCell, int TagVal)
        {
            Table resultTable = null;
            string strTagVal = TagVal.ToString();
            foreach (TableCell tChild in tCell.Controls)
            {
                if (tChild is Table)
                {
                    resultTable = (Table)tChild;
                    if (resultTable.TableTag != null && resultTable.TableTag.ToString() == strTagVal)
                        return resultTable;
                }
                resultTable = FindTableByTag(tChild, TagVal);
                if (resultTable != null)
                    return resultTable;
            }
            return null;
        }

        /// <summary>
        /// Set by `onDataChange` and cleared only by a save that ran with validation.
        /// </summary>
        public bool isDataDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        public SmclLayout GetLayout()
        {
            return smclLayout;
        }


        /// <summary>
        /// Handler that rebuilds the current subform on each change unless `bUpdateOnChange` is
        /// off.
        /// </summary>
        public void onChildrenChange(object Source, System.EventArgs ea)
        {

            if (bUpdateOnChange)
                RebuildCurrentLayout();

        }

        /// <summary>
        /// Every path returns false. Navigation is carried out here by rebuilding and swapping, or
        /// refused by moving the tree back to `currentSubForm`.
        /// </summary>
        public bool OnNavHandler(object source, NavigateAnchorEventArgs ea)
        {
            ErrDataEventArgs err = null;
            if (visiblePanel != null)
            {
                if (!_Rebuilding && bValidateOnNavigate)
                {
                    // On the first invalid element the user is told, the tree is moved back to the
                    // current subform and the offending cell is activated, and the panel stays as
                    // it is.
                    err = visiblePanel.CheckAndSaveSimpleControls();
                    if (err != null)
                    {
                        string strErrMsg = "Элемент \"" + err.Name + "\"" + err.Message + ".\nНеобходимо заполнить форму корректно\nперед тем, как перейти к другой форме.";
                        MessageBox.Show(strErrMsg, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                        _formMain.SynchronizeTree(currentSubForm.GetAnchor());
                        //в случае некорректного заполнения вернемся на старую закладку
                        visiblePanel.ClearWarning();
                        err.tCell.HideError();
                        err.tCell.ActivateSimpleControl();
                        return false;
                    }
                }
                if (bAutoSaveOnNavigate)
                {
                    // The autosave name prefers `strFilePreffix`. Otherwise it uses the document
                    // name without folder or extension, so "C:\docs\report.smcl" gives "report".
                    if (_formMain.strFilePreffix != null && _formMain.strFilePreffix != "")
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        AutoSaveFile(_formMain.strFilePreffix);
                        Cursor.Current = Cursors.WaitCursor;
                    }
                    else if (_formMain.strDocumentName != null && _formMain.strDocumentName != "")
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        AutoSaveFile(Path.GetFileNameWithoutExtension(_formMain.strDocumentName));
                        Cursor.Current = Cursors.WaitCursor;
                    }

                }
            }
            // The target is built in the shadow panel first. Only on success do `currentSubForm`,
            // the tree and the shown panel change; the swap resets scrolling so the new subform
            // starts at the top.
            if (shadowPanel.BuildLayout((SmclSubform)ea.Anchor.Target))
            {
                currentSubForm = (SmclSubform)ea.Anchor.Target;

                _formMain.SynchronizeTree(ea.Anchor);
                swapPanels(false);
            }
            else
                // при ошибке в разборе возвращаемся на старую закладку
                _formMain.SynchronizeTree(currentSubForm.GetAnchor());

            return false;
        }
        public bool SaveDocumentToFile(string strFile)
        {
            // Saves with validation, so a successful save also clears the dirty flag.
            return SaveDocumentToFile(strFile, true);
        }
        ///
        /// Сохранить текущий документ в файл

        public bool SaveDocumentToFile(string strFile, bool bPerformValidation)
        {
            // Any exception from saving is shown to the user and reported as false. Unvalidated
            // saves such as autosaves leave `isDataDirty` unchanged.
            if (smclLayout == null) return false;
            try
            {
                smclLayout.DataSource.Root.SigningCert = SigningCert;
                smclLayout.DataSource.Root.Save(strFile, bPerformValidation);
                if (bPerformValidation)
                    isDataDirty = false;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка");
                return false;
            }
        }

        ///
        /// Создаем дерево навигации по автоматически сгенерированной компоновке и заполняем элементами

        public void FillTreeByCurrentLayout()
        {
            if (smclLayout == null) return;
            _formMain.FillTreeObject(smclLayout);
        }

        public string OpenFileAndBuildLayout(string strFileName)
        {
            // Any exception in this teardown stage is ignored so loading can still start. The old
            // panel is cleared and the data source detached, then finalizers and a collection run
            // before the new document is read.
            _Rebuilding = true;
            string strResult = "";
            try
            {
                if (visiblePanel != null)
                {
                    _formMain.ClearNavTree();
                    visiblePanel.UnlinkEventHandlers();
                    visiblePanel.Clear();
                }
                if (smclLayout != null)
                {
                    smclLayout.DataSource = null;
                }
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception ex) { }
            try {
                Cursor.Current = Cursors.WaitCursor;
                SetDebugMode();

                _formMain.SetPanelText("Загрузка документа и проверка по шаблону...");

                _formMain.OpenErrorList();

                SmclDocument smclDoc = null;
                try
                {
                    // If loading throws, editing is disabled, `smclDoc` stays null and nothing is
                    // built, so the method returns an empty string.
                    smclDoc = SmclDocument.Load(strFileName);
                }
                catch (Exception ex)
                {
                    _formMain.DisableDocEditing();
                    MessageBox.Show("Обнаружена ошибка при загрузке документа\n" + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    strResult = "";
                }
                if (smclDoc != null)
                {
                    // The data source is attached first because filling the tree and building the
                    // root subform both read it.
                    smclLayout.DataSource = smclDoc;
                    _formMain.SetPanelText("Подготовка документа для редактирования...");

                    FillTreeByCurrentLayout();
                    // The result is the root node's title followed by the path in parentheses,
                    // such as "Report(a.smcl)".
                    strResult = smclLayout.RootSubForm.DataSource.NodeType.Title + "(" + strFileName + ")";
                    shadowPanel.BuildLayout(smclLayout.RootSubForm);
                    currentSubForm = smclLayout.RootSubForm;
                    swapPanels(false);
                    _formMain.EnableDocEditing();
                }
                _formMain.SetPanelText("");

            }
            catch (Exception ex1)
            {
                _formMain.DisableDocEditing();
                MessageBox.Show(ex1.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                strResult = "";
            }
            finally
            {
                // Runs on success and failure alike. Clearing `_Rebuilding` here turns validation
                // on navigation back on.
                Cursor.Current = Cursors.Default;
                _formMain.SetPanelText("");
                _formMain.ShowErrorList();
                _Rebuilding = false;
            }

            return strResult;
        }

      
        /// <summary>
        /// With the debug output setting on, enables debug dumps into a DebugOutput folder next to
        /// the executable; with it off, or if the folder cannot be created, debug output is off.
        /// </summary>
        private void SetDebugMode()
        {
            DebugOutput.Enabled = false;
            if (!_formMain.isDebugOutputOn())
                return;
            // The folder sits next to the executable. `Directory.CreateDirectory` also succeeds
            // when the folder already exists.
            String workingDir = System.IO.Path.Combine(Application.StartupPath, "DebugOutput");


            DirectoryInfo di = null;
            try {

                di= Directory.CreateDirectory(workingDir);
            }catch(Exception ex) {
                MessageBox.Show("Can't create debug directory:"+ex.Message);
            }

            if (di != null && di.Exists)
            {
                DebugOutput.FilePath = workingDir;
                DebugOutput.Enabled = true;
            }
        }

        public string BuildLayout(string strTemplateFile)
        {
            SmclDocument smclDoc = null;
            _Rebuilding = true;
            string strResult = "";
            try
            {
                // Unlike `OpenFileAndBuildLayout`, this replaces the `SmclLayout` object itself.
                // The handler is removed from the old one before disposal and added to the new
                // one. Exceptions in this teardown are ignored.
                if (visiblePanel != null)
                {
                    _formMain.ClearNavTree();
                    visiblePanel.UnlinkEventHandlers();
                    visiblePanel.Clear();
                }
                if (shadowPanel != null)
                {
                    shadowPanel.Clear();
                }
                if (smclLayout != null)
                {
                    smclLayout.DataSource = null;
                }
                smclLayout.NavigateAnchor -= _navHandler;
                smclLayout.Dispose();
                smclLayout = null;
               
                 GC.WaitForPendingFinalizers();
                    GC.Collect();
                smclLayout = new SmclLayout();
                smclLayout.NavigateAnchor += _navHandler;
            }
            catch (Exception ex) { }
            try
            {
                
                Cursor.Current = Cursors.WaitCursor;
                SetDebugMode();
             

                _formMain.SetPanelText("Загрузка и проверка шаблона...");

                SmclForm smclTemplate = SmclForm.Load("res://form/" + strTemplateFile);

                smclDoc= new SmclDocument(smclTemplate);
                //файл в отладочном режиме
                if (DebugOutput.Enabled)
                {
                    // In debug mode the new document is also written, without validation, to a
                    // dump stream from `DebugOutput`.
                    using (FileStream dumpStream = DebugOutput.GetDumpFile("doc"))
                    {
                        smclDoc.Save(dumpStream, false);
                    }
                }

                smclLayout.DataSource = smclDoc;

                _formMain.SetPanelText("Подготовка документа для редактирования...");
                strResult = smclLayout.RootSubForm.DataSource.NodeType.Title;

                // The root subform is built into the shadow panel and swapped in before the
                // navigation tree is filled. The method returns only the root node's title, or an
                // empty string if an exception occurred.
                currentSubForm = smclLayout.RootSubForm;
                shadowPanel.BuildLayout(smclLayout.RootSubForm);
                swapPanels(false);
                FillTreeByCurrentLayout();
                
                _formMain.SetPanelText("");
                _formMain.EnableDocEditing();
            }
            catch (Exception ex1)
            {
                _formMain.DisableDocEditing();

                MessageBox.Show(ex1.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                _formMain.SetPanelText("");
                Cursor.Current = Cursors.Default;
                _formMain.ShowErrorList();
                _Rebuilding = false;
            }
            return strResult;
        }
        //Отрисовка текущей формы в соответствии с текущими данными
        public void RefreshForm()
        {
            // Rebuilds the same subform and keeps the scroll position. The scroll-keeping swap is
            // also the one that applies row-focus and Excel-paste handling.
            shadowPanel.BuildLayout(currentSubForm);
            swapPanels(true);
        }

        public void onDataChange(Object sender, System.EventArgs ea)
        {
            // Handler that marks the document unsaved.
            _isDirty = true;
        }
        ///
        /// Перестраиваем текущую компоновку 

        public void RebuildCurrentLayout()
        {
            // Does nothing until a document or template has been loaded and `currentSubForm` set.
            if (currentSubForm != null)
                RefreshForm();
        }

        public Int64 GetFocusedControl()
        {
            // The ID is remembered so `RestoreFocusedControl` can refocus it later; a negative
            // stored ID means nothing is restored.
            _FocusedControlID = visiblePanel.GetFocusedControlID();
            return _FocusedControlID;
        }

        public void RestoreFocusedControl()
        {
            if (_FocusedControlID >= 0)
                visiblePanel.SetFocusByID(_FocusedControlID);
        }

        long _FocusedControlID;

        public void SetFocusedControlID(Int64 ControlID)
        {
            _FocusedControlID = ControlID;
        }

        private string AutoSaveFileName()
        {
            // `Path.GetTempPath` ends with a separator, so name "report" with index 1 gives
            // "<temp>reportAutoSave1.smcl".
            return Path.GetTempPath() + _AutoSaveFileName + "AutoSave" + _AutoSaveIndex + ".smcl";
        }

        private void AutoSaveFile(string strFileName)
        {
            if (!bAutoSaveOnNavigate) return;
            // A different name restarts the cycle. Saves then alternate 0, 1, 0, 1, so each
            // autosave leaves the previous file untouched.
            if (_AutoSaveFileName != strFileName)
                _AutoSaveIndex = -1;
            _AutoSaveFileName = strFileName;

            if (_AutoSaveIndex == -1)
                _AutoSaveIndex = 0;
            else if (_AutoSaveIndex == 0)
                _AutoSaveIndex = 1;
            else _AutoSaveIndex = 0;
            string fileName = AutoSaveFileName();
            smclLayout.DataSource.Root.SigningCert = null;
            // Saved without validation, so the dirty flag stays set. The registry records the path
            // only after a successful write.
            if (SaveDocumentToFile(fileName, false))
            {
                WriteRegKey("AutoSaveFile", fileName);
            }
        }

        public void CleanAutoSave()
        {
            // An empty value means no autosave is recorded, and `GetAutoSavedFile` then returns an
            // empty string.
            WriteRegKey("AutoSaveFile", "");
        }

        public string GetAutoSavedFile()
        {
            return ReadRegKey("AutoSaveFile");
        }

        private void WriteRegKey(string strKeyName, string strKeyVal)
        {
            // `OpenSubKey` returns null when the key does not exist, and then nothing is written
            // because the key is not created here.
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\EVNORIO\Editor\1.0", true);
            if (regKey != null)
            {
                regKey.SetValue(strKeyName, strKeyVal);
                regKey.Close();
            }
        }
        private string ReadRegKey(string strKeyName)
        {
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\EVNORIO\Editor\1.0", true);
            // Returns an empty string when the key or the value is missing.
            string strResult="";
            if (regKey != null)
            {
                strResult=regKey.GetValue(strKeyName, "").ToString();
                regKey.Close();
            }
            return strResult;
        }
      
        ///
        /// Очистка кэша загруженных ресурсов

        public void ClearFormCache()
        {
            // Empties both the XML resolver's URI cache and the `SmclForm` object cache.
            Evnorio.Smcl.SmclEnv.Default.XmlResolver.UriCache.Clear();
            SmclForm.ObjectCache.Clear();
        }

        public X509CertificateCollection SignerCerts
        {
            get
            {
                // Null when there is no layout or no document attached; otherwise the root
                // document's signer certificates.
                if (smclLayout == null) return null;
                if (smclLayout.DataSource == null) return null;

                return smclLayout.DataSource.Root.SignerCerts;
            }
        }

  
    } // class DocumentLayout
}

/*
 * Main window of a form-filling editor. It loads a document through DocumentLayout into panelForm
 * and mirrors the document's navigation model in tvDoc. The two stay in step through SmclAnchor
 * objects kept in each TreeNode.Tag and a back-link kept in each navigation node's
 * Tag["TreeNode"]. Menu and toolbar handlers go through a few shared routines: saveCurrentData
 * guards New, Open, the recent files and exit; SaveDocument and SaveDocumentAs validate through
 * CheckDocBeforeSave before writing; CheckDocument fills listViewErrors and hands the error walk
 * to ErrChecker. Printing and HTML/RTF export build HTML with ConverterToHTML, and settings
 * persist as strings in a per-user registry key.
 */
namespace SMCLForms
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using Microsoft.Win32;
  using System.IO;
  using Evnorio.Smcl;
  using Evnorio.Smcl.DOM;
  using Evnorio.Smcl.GUI.Layout;
  using Evnorio.Smcl.UI;
  using SMCLForms.Errors;
  using SMCLForms.Layout;
  using Converters;
  using System.Threading;

  /// <summary>
  /// Shared state for the handlers below: strDocumentName is the save target, and an empty value
  /// sends the next save through Save As. strFilePreffix seeds the suggested file names. docLayout
  /// owns the loaded document and its visible panel.
  /// </summary>
  public class Form1 : System.Windows.Forms.Form
  {
    // документ

    // имя документа
    public string strNewDocTemplateName = "";

    // имя сохраненного файла
    public string strDocumentName = "";

    // префикс файла
    public string strFilePreffix = "";

    // шрифт
    public Font CurrentFont;

    #region Вспомогательные поля
    // ресайз картинки списка ошибок
    private int incr;

    // текущая панель
    private string FocusedPanel;

    /// <summary>
    /// Full path of the most recent file, mirrored from the LastFile1 registry value. While it is
    /// empty its menu entry stays hidden and its click handler does nothing.
    /// </summary>
    public string LastFile1;
    /// <summary>
    /// Second most recent file. ChangeRecentFilesMenu moves the previous LastFile1 here when
    /// another file is saved or opened.
    /// </summary>
    public string LastFile2;
    #endregion

    // оболочка допументов
    public DocumentLayout docLayout;

    // список ошибок в документе
    public ErrorLog errorLog;
    /// <summary>
    /// Replaced by a new instance on each full CheckDocument run and set to null by ClearErrors.
    /// The error-navigation routines read its Index and errorsList, and ClearErrors disables the
    /// next/previous commands when it drops the checker.
    /// </summary>
    private ErrChecker errChecker;

    #region Панели
    /// <summary>
    /// Toolbar buttons pick their icons by ImageIndex, so reordering the images in this list
    /// changes which icon each button shows.
    /// </summary>
    private System.Windows.Forms.ImageList imageListToolBar;
    private System.Windows.Forms.MainMenu mainMenu1;
    private System.Windows.Forms.MenuItem menuFile;
    private System.Windows.Forms.MenuItem menuNewFile;

    private System.Windows.Forms.MenuItem menuOpenFile;

    private System.Windows.Forms.MenuItem menuSaveFile;
    private System.Windows.Forms.MenuItem menuDelimiter1;
    private System.Windows.Forms.MenuItem menuPrint;

    private System.Windows.Forms.MenuItem menuPrintPreview;
    private System.Windows.Forms.MenuItem menuDelimiter2;
    private System.Windows.Forms.MenuItem menuExit;
    private System.Windows.Forms.MenuItem menuEdit;
    private System.Windows.Forms.MenuItem menuCheck;
    private System.Windows.Forms.MenuItem menuView;

    private System.Windows.Forms.MenuItem menuHelp;
    private System.Windows.Forms.MenuItem menuFont;

    private System.Windows.Forms.MenuItem menuCut;
    private System.Windows.Forms.MenuItem menuCopy;
    private System.Windows.Forms.MenuItem menuInsert;
    private System.Windows.Forms.MenuItem menuDelete;
    private System.Windows.Forms.MenuItem menuHelpContents;
    private System.Windows.Forms.MenuItem menuAbout;

    private System.Windows.Forms.ToolBar toolBarFiles;
    private System.Windows.Forms.ToolBarButton toolBarButtonNewDocument;
    private System.Windows.Forms.ToolBarButton toolBarButtonOpenDocument;
    private System.Windows.Forms.ToolBarButton toolBarButtonSaveDocument;
    private System.Windows.Forms.ToolBarButton toolBarSeparator1;
    private System.Windows.Forms.ToolBarButton toolBarButtonCut;
    private System.Windows.Forms.ToolBarButton toolBarButtonCopy;
    private System.Windows.Forms.ToolBarButton toolBarButtonPaste;
    private System.Windows.Forms.ToolBarButton toolBarButtonUndo;
    private System.Windows.Forms.ToolBarButton toolBarButtonSeparator2;
    private System.Windows.Forms.ToolBarButton toolBarButtonInsertRow;
    private System.Windows.Forms.ToolBarButton toolBarButtonDeleteRow;
    private System.Windows.Forms.ToolBarButton toolBarButtonSeparator3;
    private System.Windows.Forms.ToolBarButton toolBarButtonCheck;
    private System.Windows.Forms.ToolBarButton toolBarButtonNextError;
    private System.Windows.Forms.ToolBarButton toolBarButtonPrevError;
    private System.Windows.Forms.ToolBarButton toolBarButtonSeparator4;
    private System.Windows.Forms.ToolBarButton toolBarButtonHelp;
    private System.Windows.Forms.ToolBarButton toolBarButtonSeparator5;

    private System.Windows.Forms.StatusBar statusBar1;
    private System.Windows.Forms.ListView listViewErrors;

    private System.Windows.Forms.Splitter splitterH;
    private System.Windows.Forms.TreeView tvDoc;
    private System.Windows.Forms.Panel panelForm;

    private System.Windows.Forms.ColumnHeader lvcSeverity;
    private System.Windows.Forms.ColumnHeader lvcMessage;
    private System.Windows.Forms.Splitter splitterV;
    private System.Windows.Forms.ImageList imageListNavTree;
    private System.Windows.Forms.MenuItem menuSaveFileAs;
    private System.Windows.Forms.SaveFileDialog saveFileDialog;
    private System.Windows.Forms.OpenFileDialog openFileDialog;
    private System.Windows.Forms.FontDialog fontDialog;
    private System.Windows.Forms.MenuItem menuStartCheck;
    private System.Windows.Forms.MenuItem menuNextError;
    private System.Windows.Forms.MenuItem menuPrevError;
    private System.Windows.Forms.ColumnHeader lvcSource;
    private System.Windows.Forms.Timer timerStart;
    private System.Windows.Forms.MenuItem menuExport;
    private System.Windows.Forms.MenuItem menuSeparator4;
    private System.Windows.Forms.MenuItem menuExportHTML;
    private System.Windows.Forms.MenuItem menuExportRTF;
    private System.Windows.Forms.ContextMenu contextMenu1;
    /// <summary>
    /// The designer places this browser outside the client area. It only loads generated HTML, so
    /// that axWebBrowser_DocumentComplete can open print preview.
    /// </summary>
    private AxSHDocVw.AxWebBrowser axWebBrowser;
    private StatusBarPanel statusBarPanelActionResult;
    private System.Windows.Forms.Timer timer1;
    private MenuItem menuItem2;
    private MenuItem menuAutoSave;
    private MenuItem menuDebugOut;
    private MenuItem menuItem1;
    private MenuItem menuClearFormCache;
    private ToolTip toolTip;
    private MenuItem menuSignature;
    /// <summary>
    /// Holds the certificate choice for signing. Form1_Load sets its SettingsKey, and
    /// AssignSigningCert passes its SigningCert to docLayout.
    /// </summary>
    private Evnorio.Crypt.CryptUI cryptUI;
    private MenuItem menuCertificates;
    private MenuItem menuSelectCertificate;
    private MenuItem menuSignDocuments;
    private StatusBarPanel statusBarPanelSigned;
    private ImageList imageListStatusBar;

    private System.ComponentModel.IContainer components;
    private StatusBarPanel statusBarPanelProgress;
    /// <summary>
    /// Created in the constructor rather than by the designer and then hosted inside statusBar1. It
    /// starts hidden with Minimum 0 and Step 1; Maximum and visibility are left to whatever code
    /// reports progress.
    /// </summary>
    public ProgressBar progressPanelBar;
    private MenuItem menuExpandTree;
    private MenuItem menuSeparatorRecentFile;
    private MenuItem menuRecentFile1;
    private MenuItem menuRecentFile2;
    private ToolBarButton toolBarButtonExcel;
    private ToolBarButton toolBarButtonSeparator6;
    private ToolBarButton toolBarButtonInsertRows;
    private MenuItem menuItem3;
    private MenuItem menuPasteFromExcel;


    #endregion

    /// <summary>
    /// Copy of the designer's signed-status icon. It is taken on the first RefreshSignedPanel call,
    /// so the icon can be put back after the panel icon has been cleared.
    /// </summary>
    Icon iconSigned = null;
    private MenuItem menuDocProperties;
    private MenuItem menuItem5;
    private MenuItem menuPrintAll;
    private MenuItem menuPrintPartition;
    private MenuItem menuPrintOption;
    private MenuItem menuItem6;
    private MenuItem menuHideEmptyNodes;
    private MenuItem menuHideEmptyElements;
    private MenuItem menuPrintAllInfo;
    private MenuItem menuExportHTMLWholeDoc;
    private MenuItem menuExportHTMLCurrentNode;
    private MenuItem menuExportRTFWholeDoc;
    private MenuItem menuExportRTFCurrentNode;
    private MenuItem menuFixedTabLayout;
    private MenuItem menuItem7;
    private MenuItem menuHyphenate;
    private MenuItem menuEditableHTML;

    /// <summary>
    /// Used when a file is named on the command line. The default constructor runs first, then the
    /// name is stored so that timerStart_Tick opens it once the message loop is running.
    /// </summary>
    public Form1(String StartupFile)
      : this()
    {
      strDocumentName = StartupFile;
      timerStart.Enabled = true;
    }

    /// <summary>
    /// Builds the window and applies the stored settings. No document is loaded here; loading waits
    /// for timerStart, and the culture used for number parsing is set earlier in Main.
    /// </summary>
    public Form1()
    {
      LogMessage("Form1:InitializeComponent...");

      InitializeComponent();

      LogMessage("Form1:...InitializeComponent");

      FocusedPanel = "form";
      LastFile1 = "";
      LastFile2 = "";

      // ресайз картинки списка ошибок
      incr = 1;

      // список ошибок
      errorLog = new ErrorLog(listViewErrors);

      // размер окна
      Screen scr = Screen.PrimaryScreen;

      // размер дерева навигации
      tvDoc.Width = scr.Bounds.Width / 5;
      // On a 1280 px wide primary screen the tree gets 1280 / 5 = 256 px and the vertical splitter
      // starts at 256. The form panel then starts at 256 + 3 = 259 and is 1280 - 259 - 16 = 1005
      // px wide.
      splitterV.Left = tvDoc.Width;

      // размер панели формы
      panelForm.Left = splitterV.Left + splitterV.Width;
      panelForm.Width = scr.Bounds.Width - panelForm.Left - 16;

      // оболочка документа + xml + шаблон
      // регистрация разных интерфейсов
      //   регистрация панели формы
      //   регистрация текущей модели
      //   регистрация экземпляра текущего класса
      docLayout = new DocumentLayout(this, panelForm);


      LogMessage("Form1():axWebBrowser...");

      // The browser is never shown, so drag-and-drop, its menu bar and its status bar are all
      // turned off.
      axWebBrowser.RegisterAsDropTarget = false;
      axWebBrowser.MenuBar = false;
      axWebBrowser.StatusBar = false;

      // The window starts with the document commands disabled. The open paths call
      // EnableDocEditing once a document has loaded.
      DisableDocEditing();

      // The check marks are read from the registry here. Further down,
      // docLayout.bAutoSaveOnNavigate is copied from menuAutoSave.Checked, so autosave starts in
      // its stored state.
      menuDebugOut.Checked = isDebugOutputOn();
      menuAutoSave.Checked = isAutoSaveOn();
      menuExpandTree.Checked = isExpandTreeOn();

      // SetPrintModeMenu replaces the designer defaults of the print options with the stored
      // values. For example, Hyphenate is checked in the designer but follows the registry from
      // here on.
      SetPrintModeMenu();

      // если разрешено подписывать документы
      menuSignature.Enabled = isSigningEnabled();

      LogMessage("Form1():214");


      // The recent-file entries start hidden. A non-empty registry value shows its entry with the
      // caption from strShortFileName and keeps the full path in LastFile1 or LastFile2 for the
      // click handler.
      string strLastFile1 = GetRegKey("LastFile1", "");
      LogMessage("Form1():strLastFile1=" + strLastFile1);

      if (strLastFile1 != "")
      {
        menuRecentFile1.Text = strShortFileName(strLastFile1);

        LastFile1 = strLastFile1;
        menuRecentFile1.Visible = true;
        menuSeparatorRecentFile.Visible = true;
      }

      LogMessage("Form1():223");

      string strLastFile2 = GetRegKey("LastFile2", "");
      LogMessage("Form1(): strLastFile2 =" + strLastFile2);

      if (strLastFile2 != "")
      {
        menuRecentFile2.Text = strShortFileName(strLastFile2);

        LastFile2 = strLastFile2;
        menuRecentFile2.Visible = true;
      }

      docLayout.bAutoSaveOnNavigate = menuAutoSave.Checked;

      LogMessage("Form1():232");
      progressPanelBar = new ProgressBar();
      progressPanelBar.Visible = false;

      progressPanelBar.Step = 1;
      progressPanelBar.Width = 100;
      statusBar1.Controls.Add(progressPanelBar);
      progressPanelBar.Minimum = 0;

      LogMessage("Form1():242 - check word...");

      #region Разрешить или запретить экспорт в RTF

      try
      {
        // Creating the Word automation object is itself the test. If creation throws, or the
        // reported version is below 9.0, RTF export is disabled and a warning is shown at startup.
        MSOffice.MSWord wordApp = new MSOffice.MSWord();

        double dWordVersion = WordVersion(wordApp);
        if (dWordVersion < 9.0)
        {
          menuExportRTF.Enabled = false;
          MessageBox.Show("Word 2000 или XP на данном компьютере не установлен, \nили не сконфигурирован.\nКонвертирование в RTF невозможно",
             "Внимание",
              MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
      }
      catch (Exception)
      {
        MessageBox.Show("Word 2000 или XP на данном компьютере не установлен, \nили не сконфигурирован.\nКонвертирование в RTF невозможно",
           "Внимание",
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
        menuExportRTF.Enabled = false;
      }
      #endregion

      LogMessage("Form1():255 - ...check word");


      // The startup timer fires only once the form is processing messages. This lets autosave
      // recovery and file loading run with the window already up.
      timerStart.Enabled = true;

      // ресайз формы
      LogMessage("Form1():257 - start resize...");
      // StartResize does nothing until docLayout has a visible panel. The block after it routes
      // SmclEnv log messages into errorLog and resolves external references against the Samples
      // folder under the program directory.
      StartResize();

      {
        // log
        SmclEnv.Default.Log = errorLog;

        // обработчик внешних ссылок
        SmclEnv.Default.XmlResolver =
            new SmclResolver(Path.GetFullPath(Path.Combine(Application.StartupPath, "Samples")));

      }
    }

    /// <summary>
    /// Панель отображения формы
    /// </summary>
    private DocPanel docPanel
    {
      // Returns null before docLayout exists or while no document is shown. Handlers that call
      // members on docPanel directly therefore depend on a document being loaded.
      get
      {
        if (docLayout == null) return null;
        return docLayout.visiblePanel;
      }
    }

    /// <summary>
    /// Dispose the resources used by the application 
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // освобождение неиспользованных ресурсов
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Designer layout: listViewErrors starts at height 0 and splitterH allows size 0, so the error
    /// pane stays collapsed until a check finds errors. Every toolbar click arrives in
    /// toolBarFiles_ButtonClick. Closing is wired to SaveDataBeforeExit, Load to Form1_Load, and
    /// the panel's SizeChanged to ResizeDocumentPanel.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
      this.imageListToolBar = new System.Windows.Forms.ImageList(this.components);
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.menuFile = new System.Windows.Forms.MenuItem();
      this.menuNewFile = new System.Windows.Forms.MenuItem();
      this.menuOpenFile = new System.Windows.Forms.MenuItem();
      this.menuSaveFile = new System.Windows.Forms.MenuItem();
      this.menuSaveFileAs = new System.Windows.Forms.MenuItem();
      this.menuItem5 = new System.Windows.Forms.MenuItem();
      this.menuDocProperties = new System.Windows.Forms.MenuItem();
      this.menuDelimiter1 = new System.Windows.Forms.MenuItem();
      this.menuPrint = new System.Windows.Forms.MenuItem();
      this.menuPrintAll = new System.Windows.Forms.MenuItem();
      this.menuPrintPartition = new System.Windows.Forms.MenuItem();
      this.menuPrintPreview = new System.Windows.Forms.MenuItem();
      this.menuDelimiter2 = new System.Windows.Forms.MenuItem();
      this.menuExport = new System.Windows.Forms.MenuItem();
      this.menuExportHTML = new System.Windows.Forms.MenuItem();
      this.menuExportHTMLWholeDoc = new System.Windows.Forms.MenuItem();
      this.menuExportHTMLCurrentNode = new System.Windows.Forms.MenuItem();
      this.menuExportRTF = new System.Windows.Forms.MenuItem();
      this.menuExportRTFWholeDoc = new System.Windows.Forms.MenuItem();
      this.menuExportRTFCurrentNode = new System.Windows.Forms.MenuItem();
      this.menuSeparator4 = new System.Windows.Forms.MenuItem();
      this.menuRecentFile1 = new System.Windows.Forms.MenuItem();
      this.menuRecentFile2 = new System.Windows.Forms.MenuItem();
      this.menuSeparatorRecentFile = new System.Windows.Forms.MenuItem();
      this.menuExit = new System.Windows.Forms.MenuItem();
      this.menuEdit = new System.Windows.Forms.MenuItem();
      this.menuCut = new System.Windows.Forms.MenuItem();
      this.menuCopy = new System.Windows.Forms.MenuItem();
      this.menuInsert = new System.Windows.Forms.MenuItem();
      this.menuDelete = new System.Windows.Forms.MenuItem();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      this.menuPasteFromExcel = new System.Windows.Forms.MenuItem();
      this.menuCheck = new System.Windows.Forms.MenuItem();
      this.menuStartCheck = new System.Windows.Forms.MenuItem();
      this.menuNextError = new System.Windows.Forms.MenuItem();
      this.menuPrevError = new System.Windows.Forms.MenuItem();
      this.menuView = new System.Windows.Forms.MenuItem();
      this.menuFont = new System.Windows.Forms.MenuItem();
      this.menuItem2 = new System.Windows.Forms.MenuItem();
      this.menuExpandTree = new System.Windows.Forms.MenuItem();
      this.menuAutoSave = new System.Windows.Forms.MenuItem();
      this.menuDebugOut = new System.Windows.Forms.MenuItem();
      this.menuItem6 = new System.Windows.Forms.MenuItem();
      this.menuPrintOption = new System.Windows.Forms.MenuItem();
      this.menuHideEmptyNodes = new System.Windows.Forms.MenuItem();
      this.menuHideEmptyElements = new System.Windows.Forms.MenuItem();
      this.menuPrintAllInfo = new System.Windows.Forms.MenuItem();
      this.menuItem7 = new System.Windows.Forms.MenuItem();
      this.menuFixedTabLayout = new System.Windows.Forms.MenuItem();
      this.menuHyphenate = new System.Windows.Forms.MenuItem();
      this.menuEditableHTML = new System.Windows.Forms.MenuItem();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.menuClearFormCache = new System.Windows.Forms.MenuItem();
      this.menuSignature = new System.Windows.Forms.MenuItem();
      this.menuCertificates = new System.Windows.Forms.MenuItem();
      this.menuSelectCertificate = new System.Windows.Forms.MenuItem();
      this.menuSignDocuments = new System.Windows.Forms.MenuItem();
      this.menuHelp = new System.Windows.Forms.MenuItem();
      this.menuHelpContents = new System.Windows.Forms.MenuItem();
      this.menuAbout = new System.Windows.Forms.MenuItem();
      this.toolBarFiles = new System.Windows.Forms.ToolBar();
      this.toolBarButtonNewDocument = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonOpenDocument = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonSaveDocument = new System.Windows.Forms.ToolBarButton();
      this.toolBarSeparator1 = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonCut = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonCopy = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonPaste = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonUndo = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonSeparator2 = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonInsertRow = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonDeleteRow = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonSeparator3 = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonCheck = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonNextError = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonPrevError = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonSeparator4 = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonInsertRows = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonExcel = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonSeparator6 = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonHelp = new System.Windows.Forms.ToolBarButton();
      this.toolBarButtonSeparator5 = new System.Windows.Forms.ToolBarButton();
      this.statusBar1 = new System.Windows.Forms.StatusBar();
      this.statusBarPanelProgress = new System.Windows.Forms.StatusBarPanel();
      this.statusBarPanelActionResult = new System.Windows.Forms.StatusBarPanel();
      this.statusBarPanelSigned = new System.Windows.Forms.StatusBarPanel();
      this.listViewErrors = new System.Windows.Forms.ListView();
      this.lvcSource = new System.Windows.Forms.ColumnHeader();
      this.lvcSeverity = new System.Windows.Forms.ColumnHeader();
      this.lvcMessage = new System.Windows.Forms.ColumnHeader();
      this.splitterH = new System.Windows.Forms.Splitter();
      this.tvDoc = new System.Windows.Forms.TreeView();
      this.imageListNavTree = new System.Windows.Forms.ImageList(this.components);
      this.splitterV = new System.Windows.Forms.Splitter();
      this.panelForm = new System.Windows.Forms.Panel();
      this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
      this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.fontDialog = new System.Windows.Forms.FontDialog();
      this.timerStart = new System.Windows.Forms.Timer(this.components);
      this.contextMenu1 = new System.Windows.Forms.ContextMenu();
      this.axWebBrowser = new AxSHDocVw.AxWebBrowser();
      this.timer1 = new System.Windows.Forms.Timer(this.components);
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.cryptUI = new Evnorio.Crypt.CryptUI(this.components);
      this.imageListStatusBar = new System.Windows.Forms.ImageList(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelProgress)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelActionResult)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelSigned)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).BeginInit();
      this.SuspendLayout();
      // 
      // imageListToolBar
      // 
      this.imageListToolBar.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
      this.imageListToolBar.ImageSize = new System.Drawing.Size(16, 16);
      this.imageListToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListToolBar.ImageStream")));
      this.imageListToolBar.TransparentColor = System.Drawing.Color.Blue;
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFile,
            this.menuEdit,
            this.menuCheck,
            this.menuView,
            this.menuItem2,
            this.menuSignature,
            this.menuHelp});
      // 
      // menuFile
      // 
      this.menuFile.Index = 0;
      this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuNewFile,
            this.menuOpenFile,
            this.menuSaveFile,
            this.menuSaveFileAs,
            this.menuItem5,
            this.menuDocProperties,
            this.menuDelimiter1,
            this.menuPrint,
            this.menuPrintPreview,
            this.menuDelimiter2,
            this.menuExport,
            this.menuSeparator4,
            this.menuRecentFile1,
            this.menuRecentFile2,
            this.menuSeparatorRecentFile,
            this.menuExit});
      this.menuFile.Text = "Документ";
      // 
      // menuNewFile
      // 
      this.menuNewFile.Index = 0;
      this.menuNewFile.Text = "Новый";
      this.menuNewFile.Click += new System.EventHandler(this.menuNewFile_Click);
      // 
      // menuOpenFile
      // 
      this.menuOpenFile.Index = 1;
      this.menuOpenFile.Text = "Открыть";
      this.menuOpenFile.Click += new System.EventHandler(this.menuOpenFile_Click);
      // 
      // menuSaveFile
      // 
      this.menuSaveFile.Index = 2;
      this.menuSaveFile.Text = "Сохранить";
      this.menuSaveFile.Click += new System.EventHandler(this.menuSaveFile_Click);
      // 
      // menuSaveFileAs
      // 
      this.menuSaveFileAs.Index = 3;
      this.menuSaveFileAs.Text = "Сохранить как";
      this.menuSaveFileAs.Click += new System.EventHandler(this.menuSaveFileAs_Click);
      // 
      // menuItem5
      // 
      this.menuItem5.Index = 4;
      this.menuItem5.Text = "-";
      // 
      // menuDocProperties
      // 
      this.menuDocProperties.Enabled = false;
      this.menuDocProperties.Index = 5;
      this.menuDocProperties.Text = "Свойства";
      this.menuDocProperties.Click += new System.EventHandler(this.menuDocProperties_Click);
      // 
      // menuDelimiter1
      // 
      this.menuDelimiter1.Index = 6;
      this.menuDelimiter1.Text = "-";
      // 
      // menuPrint
      // 
      this.menuPrint.Enabled = false;
      this.menuPrint.Index = 7;
      this.menuPrint.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuPrintAll,
            this.menuPrintPartition});
      this.menuPrint.Text = "Печатать";
      this.menuPrint.Click += new System.EventHandler(this.menuPrint_Click);
      // 
      // menuPrintAll
      // 
      this.menuPrintAll.Index = 0;
      this.menuPrintAll.Text = "Весь документ";
      this.menuPrintAll.Click += new System.EventHandler(this.menuPrintAll_Click);
      // 
      // menuPrintPartition
      // 
      this.menuPrintPartition.Index = 1;
      this.menuPrintPartition.Text = "Текущий раздел";
      this.menuPrintPartition.Click += new System.EventHandler(this.menuPrintPartition_Click);
      // 
      // menuPrintPreview
      // 
      this.menuPrintPreview.Enabled = false;
      this.menuPrintPreview.Index = 8;
      this.menuPrintPreview.Text = "Предварительный просмотр";
      this.menuPrintPreview.Visible = false;
      this.menuPrintPreview.Click += new System.EventHandler(this.menuPrintPreview_Click);
      // 
      // menuDelimiter2
      // 
      this.menuDelimiter2.Index = 9;
      this.menuDelimiter2.Text = "-";
      // 
      // menuExport
      // 
      this.menuExport.Enabled = false;
      this.menuExport.Index = 10;
      this.menuExport.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuExportHTML,
            this.menuExportRTF});
      this.menuExport.Text = "Экспорт";
      // 
      // menuExportHTML
      // 
      this.menuExportHTML.Index = 0;
      this.menuExportHTML.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuExportHTMLWholeDoc,
            this.menuExportHTMLCurrentNode});
      this.menuExportHTML.Text = "HTML";
      this.menuExportHTML.Click += new System.EventHandler(this.menuExportHTML_Click);
      // 
      // menuExportHTMLWholeDoc
      // 
      this.menuExportHTMLWholeDoc.Index = 0;
      this.menuExportHTMLWholeDoc.Text = "Весь документ";
      this.menuExportHTMLWholeDoc.Click += new System.EventHandler(this.menuExportHTMLWholeDoc_Click);
      // 
      // menuExportHTMLCurrentNode
      // 
      this.menuExportHTMLCurrentNode.Index = 1;
      this.menuExportHTMLCurrentNode.Text = "Текущий раздел";
      this.menuExportHTMLCurrentNode.Click += new System.EventHandler(this.menuExportHTMLCurrentNode_Click);
      // 
      // menuExportRTF
      // 
      this.menuExportRTF.Index = 1;
      this.menuExportRTF.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuExportRTFWholeDoc,
            this.menuExportRTFCurrentNode});
      this.menuExportRTF.Text = "RTF";
      this.menuExportRTF.Click += new System.EventHandler(this.menuExportRTF_Click);
      // 
      // menuExportRTFWholeDoc
      // 
      this.menuExportRTFWholeDoc.Index = 0;
      this.menuExportRTFWholeDoc.Text = "Весь документ";
      this.menuExportRTFWholeDoc.Click += new System.EventHandler(this.menuExportRTFWholeDoc_Click);
      // 
      // menuExportRTFCurrentNode
      // 
      this.menuExportRTFCurrentNode.Index = 1;
      this.menuExportRTFCurrentNode.Text = "Текущий раздел";
      this.menuExportRTFCurrentNode.Click += new System.EventHandler(this.menuExportRTFCurrentNode_Click);
      // 
      // menuSeparator4
      // 
      this.menuSeparator4.Index = 11;
      this.menuSeparator4.Text = "-";
      // 
      // menuRecentFile1
      // 
      this.menuRecentFile1.Index = 12;
      this.menuRecentFile1.Text = "...";
      this.menuRecentFile1.Visible = false;
      this.menuRecentFile1.Click += new System.EventHandler(this.menuRecentFile1_Click);
      // 
      // menuRecentFile2
      // 
      this.menuRecentFile2.Index = 13;
      this.menuRecentFile2.Text = "...";
      this.menuRecentFile2.Visible = false;
      this.menuRecentFile2.Click += new System.EventHandler(this.menuRecentFile2_Click);
      // 
      // menuSeparatorRecentFile
      // 
      this.menuSeparatorRecentFile.Index = 14;
      this.menuSeparatorRecentFile.Text = "-";
      this.menuSeparatorRecentFile.Visible = false;
      // 
      // menuExit
      // 
      this.menuExit.Index = 15;
      this.menuExit.Text = "Выход";
      this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
      // 
      // menuEdit
      // 
      this.menuEdit.Index = 1;
      this.menuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuCut,
            this.menuCopy,
            this.menuInsert,
            this.menuDelete,
            this.menuItem3,
            this.menuPasteFromExcel});
      this.menuEdit.Text = "Редактировать";
      // 
      // menuCut
      // 
      this.menuCut.Enabled = false;
      this.menuCut.Index = 0;
      this.menuCut.Text = "Вырезать";
      this.menuCut.Click += new System.EventHandler(this.menuCut_Click);
      // 
      // menuCopy
      // 
      this.menuCopy.Enabled = false;
      this.menuCopy.Index = 1;
      this.menuCopy.Text = "Копировать";
      this.menuCopy.Click += new System.EventHandler(this.menuCopy_Click);
      // 
      // menuInsert
      // 
      this.menuInsert.Enabled = false;
      this.menuInsert.Index = 2;
      this.menuInsert.Text = "Вставить";
      this.menuInsert.Click += new System.EventHandler(this.menuInsert_Click);
      // 
      // menuDelete
      // 
      this.menuDelete.Enabled = false;
      this.menuDelete.Index = 3;
      this.menuDelete.Text = "Удалить";
      this.menuDelete.Click += new System.EventHandler(this.menuDelete_Click);
      // 
      // menuItem3
      // 
      this.menuItem3.Index = 4;
      this.menuItem3.Text = "-";
      // 
      // menuPasteFromExcel
      // 
      this.menuPasteFromExcel.Enabled = false;
      this.menuPasteFromExcel.Index = 5;
      this.menuPasteFromExcel.Text = "Вставить из Excel";
      this.menuPasteFromExcel.Click += new System.EventHandler(this.menuPasteFromExcel_Click);
      // 
      // menuCheck
      // 
      this.menuCheck.Index = 2;
      this.menuCheck.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuStartCheck,
            this.menuNextError,
            this.menuPrevError});
      this.menuCheck.Text = "Проверить";
      // 
      // menuStartCheck
      // 
      this.menuStartCheck.Index = 0;
      this.menuStartCheck.Text = "Проверить документ";
      this.menuStartCheck.Click += new System.EventHandler(this.menuStartCheck_Click);
      // 
      // menuNextError
      // 
      this.menuNextError.Enabled = false;
      this.menuNextError.Index = 1;
      this.menuNextError.Text = "Следующая ошибка";
      this.menuNextError.Click += new System.EventHandler(this.menuNextError_Click);
      // 
      // menuPrevError
      // 
      this.menuPrevError.Enabled = false;
      this.menuPrevError.Index = 2;
      this.menuPrevError.Text = "Пркдыдущая ошибка";
      this.menuPrevError.Click += new System.EventHandler(this.menuPrevError_Click);
      // 
      // menuView
      // 
      this.menuView.Index = 3;
      this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFont});
      this.menuView.Text = "Вид";
      // 
      // menuFont
      // 
      this.menuFont.Index = 0;
      this.menuFont.Text = "Шрифт";
      this.menuFont.Click += new System.EventHandler(this.menuFont_Click);
      // 
      // menuItem2
      // 
      this.menuItem2.Index = 4;
      this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuExpandTree,
            this.menuAutoSave,
            this.menuDebugOut,
            this.menuItem6,
            this.menuPrintOption,
            this.menuItem1,
            this.menuClearFormCache});
      this.menuItem2.Text = "Настройка";
      // 
      // menuExpandTree
      // 
      this.menuExpandTree.Index = 0;
      this.menuExpandTree.Text = "Развёртывать дерево";
      this.menuExpandTree.Click += new System.EventHandler(this.menuExpandTree_Click);
      // 
      // menuAutoSave
      // 
      this.menuAutoSave.Index = 1;
      this.menuAutoSave.Text = "Автосохранение";
      this.menuAutoSave.Click += new System.EventHandler(this.menuAutoSave_Click);
      // 
      // menuDebugOut
      // 
      this.menuDebugOut.Index = 2;
      this.menuDebugOut.Text = "Отладочный вывод";
      this.menuDebugOut.Click += new System.EventHandler(this.menuDebugOut_Click);
      // 
      // menuItem6
      // 
      this.menuItem6.Index = 3;
      this.menuItem6.Text = "-";
      // 
      // menuPrintOption
      // 
      this.menuPrintOption.Index = 4;
      this.menuPrintOption.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuHideEmptyNodes,
            this.menuHideEmptyElements,
            this.menuPrintAllInfo,
            this.menuItem7,
            this.menuFixedTabLayout,
            this.menuHyphenate,
            this.menuEditableHTML});
      this.menuPrintOption.Text = "Печать";
      // 
      // menuHideEmptyNodes
      // 
      this.menuHideEmptyNodes.Index = 0;
      this.menuHideEmptyNodes.RadioCheck = true;
      this.menuHideEmptyNodes.Text = "Скрыть незаполненные разделы";
      this.menuHideEmptyNodes.Click += new System.EventHandler(this.menuHideEmptyNodes_Click);
      // 
      // menuHideEmptyElements
      // 
      this.menuHideEmptyElements.Index = 1;
      this.menuHideEmptyElements.RadioCheck = true;
      this.menuHideEmptyElements.Text = "Скрыть незаполненные элементы";
      this.menuHideEmptyElements.Click += new System.EventHandler(this.menuHideEmptyElements_Click);
      // 
      // menuPrintAllInfo
      // 
      this.menuPrintAllInfo.Index = 2;
      this.menuPrintAllInfo.RadioCheck = true;
      this.menuPrintAllInfo.Text = "Выводить всю информацию";
      this.menuPrintAllInfo.Click += new System.EventHandler(this.menuPrintAllInfo_Click);
      // 
      // menuItem7
      // 
      this.menuItem7.Index = 3;
      this.menuItem7.Text = "-";
      // 
      // menuFixedTabLayout
      // 
      this.menuFixedTabLayout.Index = 4;
      this.menuFixedTabLayout.Text = "Фиксированная разметка таблиц";
      this.menuFixedTabLayout.Click += new System.EventHandler(this.menuFixedTabLayout_Click);
      // 
      // menuHyphenate
      // 
      this.menuHyphenate.Checked = true;
      this.menuHyphenate.Index = 5;
      this.menuHyphenate.Text = "Вставлять переносы";
      this.menuHyphenate.Click += new System.EventHandler(this.menuHyphenate_Click);
      // 
      // menuEditableHTML
      // 
      this.menuEditableHTML.Index = 6;
      this.menuEditableHTML.Text = "Возможность редактирования";
      this.menuEditableHTML.Click += new System.EventHandler(this.menuEditableHTML_Click);
      // 
      // menuItem1
      // 
      this.menuItem1.Index = 5;
      this.menuItem1.Text = "-";
      // 
      // menuClearFormCache
      // 
      this.menuClearFormCache.Index = 6;
      this.menuClearFormCache.Text = "Очистить кеш форм";
      this.menuClearFormCache.Click += new System.EventHandler(this.menuClearFormCache_Click);
      // 
      // menuSignature
      // 
      this.menuSignature.Enabled = false;
      this.menuSignature.Index = 5;
      this.menuSignature.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuCertificates,
            this.menuSelectCertificate,
            this.menuSignDocuments});
      this.menuSignature.Text = "Подпись/Шифрование";
      // 
      // menuCertificates
      // 
      this.menuCertificates.Index = 0;
      this.menuCertificates.Text = "Сертификаты ...";
      this.menuCertificates.Click += new System.EventHandler(this.menuCertificates_Click);
      // 
      // menuSelectCertificate
      // 
      this.menuSelectCertificate.Index = 1;
      this.menuSelectCertificate.Text = "Выбрать сертификаты ...";
      this.menuSelectCertificate.Click += new System.EventHandler(this.menuSelectCertificate_Click);
      // 
      // menuSignDocuments
      // 
      this.menuSignDocuments.Index = 2;
      this.menuSignDocuments.Text = "Подписывать документы";
      this.menuSignDocuments.Click += new System.EventHandler(this.menuSignDocuments_Click);
      // 
      // menuHelp
      // 
      this.menuHelp.Index = 6;
      this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuHelpContents,
            this.menuAbout});
      this.menuHelp.Text = "Помощь";
      // 
      // menuHelpContents
      // 
      this.menuHelpContents.Index = 0;
      this.menuHelpContents.Text = "Справка";
      this.menuHelpContents.Click += new System.EventHandler(this.menuHelpContents_Click);
      // 
      // menuAbout
      // 
      this.menuAbout.Index = 1;
      this.menuAbout.Text = "О продукте";
      this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
      // 
      // toolBarFiles
      // 
      this.toolBarFiles.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonNewDocument,
            this.toolBarButtonOpenDocument,
            this.toolBarButtonSaveDocument,
            this.toolBarSeparator1,
            this.toolBarButtonCut,
            this.toolBarButtonCopy,
            this.toolBarButtonPaste,
            this.toolBarButtonUndo,
            this.toolBarButtonSeparator2,
            this.toolBarButtonInsertRow,
            this.toolBarButtonDeleteRow,
            this.toolBarButtonSeparator3,
            this.toolBarButtonCheck,
            this.toolBarButtonNextError,
            this.toolBarButtonPrevError,
            this.toolBarButtonSeparator4,
            this.toolBarButtonInsertRows,
            this.toolBarButtonExcel,
            this.toolBarButtonSeparator6,
            this.toolBarButtonHelp,
            this.toolBarButtonSeparator5});
      this.toolBarFiles.ButtonSize = new System.Drawing.Size(22, 23);
      this.toolBarFiles.DropDownArrows = true;
      this.toolBarFiles.ImageList = this.imageListToolBar;
      this.toolBarFiles.Name = "toolBarFiles";
      this.toolBarFiles.ShowToolTips = true;
      this.toolBarFiles.Size = new System.Drawing.Size(632, 26);
      this.toolBarFiles.TabIndex = 0;
      this.toolBarFiles.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarFiles_ButtonClick);
      // 
      // toolBarButtonNewDocument
      // 
      this.toolBarButtonNewDocument.ImageIndex = 0;
      this.toolBarButtonNewDocument.ToolTipText = "Новый документ";
      // 
      // toolBarButtonOpenDocument
      // 
      this.toolBarButtonOpenDocument.ImageIndex = 1;
      this.toolBarButtonOpenDocument.ToolTipText = "Открыть документ";
      // 
      // toolBarButtonSaveDocument
      // 
      this.toolBarButtonSaveDocument.ImageIndex = 2;
      this.toolBarButtonSaveDocument.ToolTipText = "Сохранить документ";
      // 
      // toolBarSeparator1
      // 
      this.toolBarSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      // 
      // toolBarButtonCut
      // 
      this.toolBarButtonCut.ImageIndex = 3;
      this.toolBarButtonCut.ToolTipText = "Вырезать текст";
      // 
      // toolBarButtonCopy
      // 
      this.toolBarButtonCopy.ImageIndex = 4;
      this.toolBarButtonCopy.ToolTipText = "Копировать текст";
      // 
      // toolBarButtonPaste
      // 
      this.toolBarButtonPaste.ImageIndex = 5;
      this.toolBarButtonPaste.ToolTipText = "Вставить текст";
      // 
      // toolBarButtonUndo
      // 
      this.toolBarButtonUndo.ImageIndex = 6;
      this.toolBarButtonUndo.ToolTipText = "Отменить";
      // 
      // toolBarButtonSeparator2
      // 
      this.toolBarButtonSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      // 
      // toolBarButtonInsertRow
      // 
      this.toolBarButtonInsertRow.ImageIndex = 7;
      this.toolBarButtonInsertRow.ToolTipText = "Вставить строку";
      // 
      // toolBarButtonDeleteRow
      // 
      this.toolBarButtonDeleteRow.ImageIndex = 8;
      this.toolBarButtonDeleteRow.ToolTipText = "Удалить строку";
      // 
      // toolBarButtonSeparator3
      // 
      this.toolBarButtonSeparator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      // 
      // toolBarButtonCheck
      // 
      this.toolBarButtonCheck.ImageIndex = 9;
      this.toolBarButtonCheck.ToolTipText = "Проверить документ";
      // 
      // toolBarButtonNextError
      // 
      this.toolBarButtonNextError.ImageIndex = 10;
      this.toolBarButtonNextError.ToolTipText = "Следующая ошибка";
      // 
      // toolBarButtonPrevError
      // 
      this.toolBarButtonPrevError.ImageIndex = 11;
      this.toolBarButtonPrevError.ToolTipText = "Предыдущая ошибка";
      // 
      // toolBarButtonSeparator4
      // 
      this.toolBarButtonSeparator4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      // 
      // toolBarButtonInsertRows
      // 
      this.toolBarButtonInsertRows.Enabled = false;
      this.toolBarButtonInsertRows.ImageIndex = 15;
      this.toolBarButtonInsertRows.ToolTipText = "Вставить строки из Excel";
      // 
      // toolBarButtonExcel
      // 
      this.toolBarButtonExcel.Enabled = false;
      this.toolBarButtonExcel.ImageIndex = 14;
      this.toolBarButtonExcel.ToolTipText = "Копировать данные из Excel";
      // 
      // toolBarButtonSeparator6
      // 
      this.toolBarButtonSeparator6.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      // 
      // toolBarButtonHelp
      // 
      this.toolBarButtonHelp.ImageIndex = 12;
      this.toolBarButtonHelp.ToolTipText = "Помощь";
      // 
      // toolBarButtonSeparator5
      // 
      this.toolBarButtonSeparator5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
      // 
      // statusBar1
      // 
      this.statusBar1.Location = new System.Drawing.Point(0, 409);
      this.statusBar1.Name = "statusBar1";
      this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanelProgress,
            this.statusBarPanelActionResult,
            this.statusBarPanelSigned});
      this.statusBar1.ShowPanels = true;
      this.statusBar1.Size = new System.Drawing.Size(632, 24);
      this.statusBar1.TabIndex = 1;
      this.statusBar1.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.statusBar1_PanelClick);
      // 
      // statusBarPanelProgress
      // 
      this.statusBarPanelProgress.MinWidth = 100;
      this.statusBarPanelProgress.ToolTipText = "Progress";
      // 
      // statusBarPanelActionResult
      // 
      this.statusBarPanelActionResult.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
      this.statusBarPanelActionResult.MinWidth = 50;
      this.statusBarPanelActionResult.ToolTipText = "Текущее состояние";
      this.statusBarPanelActionResult.Width = 492;
      // 
      // statusBarPanelSigned
      // 
      this.statusBarPanelSigned.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
      this.statusBarPanelSigned.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
      this.statusBarPanelSigned.Icon = ((System.Drawing.Icon)(resources.GetObject("statusBarPanelSigned.Icon")));
      this.statusBarPanelSigned.Width = 24;
      // 
      // listViewErrors
      // 
      this.listViewErrors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.lvcSource,
            this.lvcSeverity,
            this.lvcMessage});
      this.listViewErrors.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.listViewErrors.HideSelection = false;
      this.listViewErrors.Location = new System.Drawing.Point(0, 409);
      this.listViewErrors.MultiSelect = false;
      this.listViewErrors.Name = "listViewErrors";
      this.listViewErrors.Size = new System.Drawing.Size(632, 0);
      this.listViewErrors.TabIndex = 99999;
      this.listViewErrors.TabStop = false;
      this.listViewErrors.View = System.Windows.Forms.View.Details;
      this.listViewErrors.SelectedIndexChanged += new System.EventHandler(this.listViewErrors_SelectedIndexChanged);
      // 
      // lvcSource
      // 
      this.lvcSource.Text = "Source";
      this.lvcSource.Width = 80;
      // 
      // lvcSeverity
      // 
      this.lvcSeverity.Text = "Severity";
      // 
      // lvcMessage
      // 
      this.lvcMessage.Text = "Message";
      this.lvcMessage.Width = 700;
      // 
      // splitterH
      // 
      this.splitterH.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.splitterH.Location = new System.Drawing.Point(0, 406);
      this.splitterH.MinExtra = 0;
      this.splitterH.MinSize = 0;
      this.splitterH.Name = "splitterH";
      this.splitterH.Size = new System.Drawing.Size(632, 3);
      this.splitterH.TabIndex = 3;
      this.splitterH.TabStop = false;
      // 
      // tvDoc
      // 
      this.tvDoc.Dock = System.Windows.Forms.DockStyle.Left;
      this.tvDoc.HideSelection = false;
      this.tvDoc.ImageIndex = 2;
      this.tvDoc.ImageList = this.imageListNavTree;
      this.tvDoc.Location = new System.Drawing.Point(0, 26);
      this.tvDoc.Name = "tvDoc";
      this.tvDoc.SelectedImageIndex = 1;
      this.tvDoc.Size = new System.Drawing.Size(184, 380);
      this.tvDoc.TabIndex = 1;
      this.tvDoc.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvDoc_AfterSelect_1);
      // 
      // imageListNavTree
      // 
      this.imageListNavTree.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
      this.imageListNavTree.ImageSize = new System.Drawing.Size(16, 16);
      this.imageListNavTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListNavTree.ImageStream")));
      this.imageListNavTree.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // splitterV
      // 
      this.splitterV.Location = new System.Drawing.Point(184, 26);
      this.splitterV.Name = "splitterV";
      this.splitterV.Size = new System.Drawing.Size(3, 380);
      this.splitterV.TabIndex = 0;
      this.splitterV.TabStop = false;
      // 
      // panelForm
      // 
      this.panelForm.AutoScroll = true;
      this.panelForm.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(205)))), ((int)(((byte)(175)))));
      this.panelForm.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panelForm.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelForm.Location = new System.Drawing.Point(187, 26);
      this.panelForm.Name = "panelForm";
      this.panelForm.Size = new System.Drawing.Size(445, 380);
      this.panelForm.TabIndex = 2;
      this.panelForm.SizeChanged += new System.EventHandler(this.ResizeDocumentPanel);
      this.panelForm.Paint += new System.Windows.Forms.PaintEventHandler(this.panelForm_Paint);
      // 
      // saveFileDialog
      // 
      this.saveFileDialog.FileName = "doc1";
      // 
      // timerStart
      // 
      this.timerStart.Tick += new System.EventHandler(this.timerStart_Tick);
      // 
      // axWebBrowser
      // 
      this.axWebBrowser.Enabled = true;
      this.axWebBrowser.Location = new System.Drawing.Point(-100, 0);
      this.axWebBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser.OcxState")));
      this.axWebBrowser.Size = new System.Drawing.Size(100, 20);
      this.axWebBrowser.TabIndex = 7;
      this.axWebBrowser.TabStop = false;
      this.axWebBrowser.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.axWebBrowser_DocumentComplete);
      // 
      // timer1
      // 
      this.timer1.Tick += new System.EventHandler(this.timer1_Tick_1);
      // 
      // cryptUI
      // 
      this.cryptUI.SettingsKey = null;
      this.cryptUI.SigningCert = null;
      // 
      // imageListStatusBar
      // 
      this.imageListStatusBar.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
      this.imageListStatusBar.ImageSize = new System.Drawing.Size(16, 16);
      this.imageListStatusBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListStatusBar.ImageStream")));
      this.imageListStatusBar.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // Form1
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(209)))), ((int)(((byte)(209)))), ((int)(((byte)(175)))));
      this.ClientSize = new System.Drawing.Size(632, 433);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.axWebBrowser,
            this.panelForm,
            this.splitterV,
            this.tvDoc,
            this.splitterH,
            this.listViewErrors,
            this.statusBar1,
            this.toolBarFiles});
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Menu = this.mainMenu1;
      this.Name = "Form1";
      this.Text = "Электронная Анкета Пример";
      this.Closing += new System.ComponentModel.CancelEventHandler(this.SaveDataBeforeExit);
      this.Load += new System.EventHandler(this.Form1_Load);
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelProgress)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelActionResult)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelSigned)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// The main entry point for the application .
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      // The ru-RU culture on the UI thread sets number formatting, including the decimal separator
      // that WordVersion finds when it parses Word's version string.
      Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");

      // Only the first argument is used, as the document to open at startup; any further arguments
      // are ignored.
      if (args.Length > 0)
      {
        Form1 F1 = new Form1(args[0]);
        Application.Run(F1);
      }
      else
      {
        Form1 F1 = new Form1();
        Application.Run(F1);
      }
    }

    /// <summary>
    /// Gives other classes the navigation tree; CheckDocument also passes tvDoc straight to
    /// ErrChecker.
    /// </summary>
    public TreeView DocTreeView
    {
      get { return tvDoc; }
    }

    /// <summary>
    /// Найти узел дерева по якорю - навигации
    /// </summary>
    public SmclNavTreeNode GetNavNodeByAnchor(SmclAnchor Anchor, SmclNavTreeNode startNode)
    {
      // Depth-first search of the navigation model. A node whose anchor target equals the searched
      // target is returned at once. A node found below a child is accepted only when its anchor
      // also equals the anchor that the searched target returns from GetAnchor. Null means no node
      // was accepted.
      if (startNode.Anchor.Target.Equals(Anchor.Target))
        return startNode;

      foreach (SmclNavTreeNode cNode in startNode.Children)
      {
        SmclNavTreeNode Node = GetNavNodeByAnchor(Anchor, cNode);

        if (Node != null && Node.Anchor.Equals(Anchor.Target.GetAnchor()))
          return Node;
      }
      return null;
    }

    /// <summary>
    /// Обновление потомков
    /// </summary>
    public void RefreshNodeChildren(SmclLayout smclLayout)
    {
      // An empty tree has no node to refresh.
      if (tvDoc.Nodes.Count == 0) return;

      object oldTag = tvDoc.Tag;
      // NoAction makes tvDoc_AfterSelect skip navigation while nodes are removed and re-added. The
      // earlier tag is restored afterwards, so a NoAction set by an outer caller stays in force.
      tvDoc.Tag = "NoAction";

      // if nothing is selected, then work with the root
      TreeNode tnCurrNode = tvDoc.SelectedNode;

      if (tnCurrNode == null) tnCurrNode = tvDoc.Nodes[0];

      // The children are rebuilt, not patched. Everything below the node is cleared, then
      // FillTreeObject re-adds each child subtree of the matching navigation node. If no
      // navigation node matches, the node is left with no children.
      tnCurrNode.Nodes.Clear();

      SmclNavTreeNode navNode = GetNavNodeByAnchor((SmclAnchor)tnCurrNode.Tag, smclLayout.RootNavTreeNode);
      if (navNode != null)
        foreach (SmclNavTreeNode child in navNode.Children)
          FillTreeObject(child, tnCurrNode);

      tvDoc.Tag = oldTag;
    }

    /// <summary>
    /// Заполнение дерева навигации
    /// </summary>
    public void FillTreeObject(SmclLayout smclLayout)
    {
      // This assumes RootSubForm is an SmclVerticalLayout. Anything else throws
      // InvalidCastException.
      string strCaption = ((SmclVerticalLayout)smclLayout.RootSubForm).DataSource.NodeType.Title ;

      // Проверка наличия дочерних вершин
      TreeNode tnRootNode;

      // A node with children gets image 2 normally and 1 when selected; a leaf keeps 0 for both.
      int imageIndex = 0;
      int imageSelectedIndex = 0;

      if (smclLayout.RootNavTreeNode.Children.Length > 0)
      {
        imageIndex = 2;
        imageSelectedIndex = 1;
      }

      tnRootNode = new TreeNode(strCaption, imageIndex, imageSelectedIndex);

      // These handlers keep the root caption and children in step with the model. They find the
      // tree node again through the back-link stored just below.
      smclLayout.RootNavTreeNode.ValueChange += new EventHandler(onValueChange);
      smclLayout.RootNavTreeNode.ChildrenChange += new EventHandler(onChildrenChange);

      // Привязка навигации
      tnRootNode.Tag = smclLayout.RootNavTreeNode.Anchor;

      // Without this back-link, onValueChange and onChildrenChange would show their "TreeNodeTag
      // not found" box for the root.
      smclLayout.RootNavTreeNode.Tag["TreeNode"] = tnRootNode;

      // Clearing before adding leaves a single root, which other methods read as tvDoc.Nodes[0].
      tvDoc.Nodes.Clear();
      tvDoc.Nodes.Add(tnRootNode);
      imageIndex = 2;
      imageSelectedIndex = 1;
      tvDoc.SelectedImageIndex = imageSelectedIndex;
      tvDoc.ImageIndex = imageIndex;

      foreach (SmclNavTreeNode navNode in smclLayout.RootNavTreeNode.Children)
      {
        FillTreeObject(navNode, tnRootNode);
      }
      if (menuExpandTree.Checked) tvDoc.ExpandAll();
      // The root is selected last, after the tree is filled and possibly expanded. That selection
      // fires tvDoc_AfterSelect, which navigates unless tvDoc.Tag is NoAction, as CreateNewFile
      // sets it.
      tvDoc.Enabled = false;
      tvDoc.SelectedNode = tvDoc.Nodes[0];
      tvDoc.Enabled = true;
    }

    /// <summary>
    /// Rebuilds the tree children of the node linked to the sending navigation node. The sender
    /// must be an SmclNavTreeNode, and a missing link shows an error box and leaves the tree
    /// unchanged.
    /// </summary>
    public void onChildrenChange(object sender, EventArgs e)
    {
      TreeNode tn = (TreeNode)((SmclNavTreeNode)sender).Tag["TreeNode"];
      SmclNavTreeNode snode = (SmclNavTreeNode)sender;
      if (tn == null)
      {
        MessageBox.Show("Error, TreeNodeTag not found");
        return;
      }
      tn.Nodes.Clear();
      foreach (SmclNavTreeNode child in snode.Children)
      {
        FillTreeObject(child, tn);
      }
    }

    /// <summary>
    /// Only the caption follows the model here; images and children are left alone.
    /// </summary>
    public void onValueChange(object sender, EventArgs e)
    {
      TreeNode tn = (TreeNode)((SmclNavTreeNode)sender).Tag["TreeNode"];
      if (tn == null)
      {
        MessageBox.Show("Error, TreeNodeTag not found");
        return;
      }
      tn.Text = ((SmclNavTreeNode)sender).Anchor.Title;
    }

    /// <summary>
    /// Показать текущую позицию в дереве
    /// </summary>
    public void SynchronizeTree(SmclAnchor Anchor)
    {
      if (Anchor == null)
        return;

      // The search starts at the root, so the tree must not be empty. Selection runs under
      // NoAction so that marking the current position does not call Anchor.Navigate again from
      // tvDoc_AfterSelect.
      TreeNode tn = getNodeByAnchor(tvDoc.Nodes[0], Anchor);

      if (tn != null)
      {
        object oldTag = tvDoc.Tag;
        tvDoc.Tag = "NoAction";
        tvDoc.SelectedNode = tn;
        tvDoc.Tag = oldTag;
      }
    }

    /// <summary>
    /// Найти вершину по якорю 
    /// </summary>
    private TreeNode getNodeByAnchor(TreeNode tStart, SmclAnchor Anchor)
    {
      // Preorder search: the first node whose stored anchor has an equal Target wins. Every
      // visited node's Tag must be an SmclAnchor, or the cast throws.
      SmclAnchor nav = (SmclAnchor)tStart.Tag;
      if (nav.Target.Equals(Anchor.Target))
        return tStart;

      foreach (TreeNode tChild in tStart.Nodes)
      {
        TreeNode tCur = getNodeByAnchor(tChild, Anchor);
        if (tCur != null)
          return tCur;
      }
      return null;
    }

    /// <summary>
    /// Рекурсия, добавляющая к i-му узлу его потомков.
    /// </summary>
    private void FillTreeObject(SmclNavTreeNode navNode, TreeNode tnCurrNode)
    {
      // Заголовок вершины
      String strCaption = "";

      // Path as header
      if (navNode.Anchor.Target is SmclSubform)
        strCaption = navNode.Anchor.Title;

      // Проверка наличия дочерних вершин
      TreeNode tnNewNode;

      // Images follow the same rule as the root. Only subform targets get their title as caption
      // here; any other target starts with an empty caption unless onValueChange later sets one.
      int imageIndex = 0;
      int imageSelectedIndex = 0;

      if (navNode.Children.Length > 0)
      {
        imageIndex = 2;
        imageSelectedIndex = 1;
      }

      // создание нового узла
      tnNewNode = new TreeNode(strCaption, imageIndex, imageSelectedIndex);

      // Связка с навигацией
      tnNewNode.Tag = navNode.Anchor;

      // связка с отображением
      navNode.Tag["TreeNode"] = tnNewNode;

      // The node is attached to its parent before its own children are added, so the recursion
      // builds each subtree top-down under its final parent.
      tnCurrNode.Nodes.Add(tnNewNode);

      // привязка обработчиков изменений
      navNode.ValueChange += new EventHandler(onValueChange);
      // Both handlers are subscribed on every navigation node visited, including nodes revisited
      // when onChildrenChange rebuilds a subtree.
      navNode.ChildrenChange += new EventHandler(onChildrenChange);

      // adding a new node
      foreach (SmclNavTreeNode navTN in navNode.Children)
      {
        FillTreeObject(navTN, tnNewNode);
      }
    }

    /// <summary>
    /// The title suffix is whatever docLayout.BuildLayout returns. CreateNewFile passes it
    /// strNewDocTemplateName.
    /// </summary>
    public void BuildLayout(string strNodeName)
    {
      this.Text = "Электронная Анкета Пример: " + docLayout.BuildLayout(strNodeName);
    }




    /// <summary>
    /// saveCurrentData overwrites the starting Yes before it is read.
    /// </summary>
    private void menuExit_Click(object sender, System.EventArgs e)
    {
      DialogResult dialogResult = DialogResult.Yes;

      if (saveCurrentData(ref dialogResult))
      {
        // Exit goes ahead only if saveCurrentData succeeded and was not cancelled. The answer
        // stands, so Closing (SaveDataBeforeExit) does not ask again after "No".
        if (dialogResult != DialogResult.Cancel)
        {
          docLayout.isDataDirty = false;
          Application.Exit();
        }
      }
    }

    /// <summary>
    /// Подготовить список ошибок
    /// </summary>
    public void OpenErrorList()
    {
      // Each OpenErrorList must be followed by UpdateErrorList, directly or through ShowErrorList,
      // so that EndUpdate balances BeginUpdate and the list repaints.
      listViewErrors.Items.Clear();
      listViewErrors.BeginUpdate();
    }

    /// <summary>
    /// Закончить список ошибок
    /// </summary>
    public void UpdateErrorList()
    {
      listViewErrors.EndUpdate();
    }

    /// <summary>
    /// Ends a batch started by OpenErrorList, then opens the pane if the batch left any rows.
    /// </summary>
    public void ShowErrorList()
    {
      UpdateErrorList();
      // The error pane opens to 64 px only when it is collapsed and has items. A docked list
      // set to height 0 reads back 1 under Mono, so both count as collapsed.
      if (listViewErrors.Items.Count > 0 && listViewErrors.Height <= 1)
        listViewErrors.Height = 64;
    }

    /// <summary>
    /// Выделить меню
    /// </summary>
    public void SetCopyPaste(bool bCopy, bool bPaste, bool bDelete, bool bUndo, string strLayout, bool bVocControl)
    {
      // Cut follows the delete permission, the same flag that drives the Delete menu item. Undo
      // has no menu item, so bUndo affects only the toolbar button.
      toolBarButtonCut.Enabled = bDelete;
      toolBarButtonCopy.Enabled = bCopy;
      toolBarButtonPaste.Enabled = bPaste;
      toolBarButtonUndo.Enabled = bUndo;

      menuCut.Enabled = bDelete;
      menuCopy.Enabled = bCopy;
      menuInsert.Enabled = bPaste;
      menuDelete.Enabled = bDelete;

      // Excel paste is offered only for the "Explicit" layout, and there when either ordinary
      // paste or bVocControl is allowed. For example, bPaste false, bVocControl true and layout
      // "Explicit" enable it. The same flags with any other layout, or null, disable it.
      if (bPaste && strLayout != null && strLayout == "Explicit")
        EnablePasteFromExcel();
      else if ((bVocControl) && strLayout == "Explicit")
        EnablePasteFromExcel();
      else
        DisablePasteFromExcel();

    }

    /// <summary>
    /// EnableDocEditing calls this, so a freshly loaded document starts with the clipboard buttons
    /// and menu items off until SetCopyPaste enables them.
    /// </summary>
    private void DisableCopyPaste()
    {
      toolBarButtonCut.Enabled = false;
      toolBarButtonCopy.Enabled = false;
      toolBarButtonPaste.Enabled = false;
      toolBarButtonUndo.Enabled = false;

      menuCut.Enabled = false;
      menuCopy.Enabled = false;
      menuInsert.Enabled = false;
    }

    /// <summary>
    /// Включить вставку из Excel
    /// </summary>
    public void EnablePasteFromExcel()
    {
      toolBarButtonExcel.Enabled = true;
      menuPasteFromExcel.Enabled = true;
    }

    /// <summary>
    /// Выключить вставку 
    /// </summary>
    public void DisablePasteFromExcel()
    {
      toolBarButtonExcel.Enabled = false;
      menuPasteFromExcel.Enabled = false;
    }

    /// <summary>
    /// Включить вставку из Excel
    /// </summary>
    public void EnableInsertFromExcel()
    {
      toolBarButtonInsertRows.Enabled = true;
    }

    /// <summary>
    /// Выключить вставку 
    /// </summary>
    public void DisableInsertFromExcel()
    {
      toolBarButtonInsertRows.Enabled = false;
    }


    /// <summary>
    /// Включить документ на редактирование
    /// </summary>
    public void EnableDocEditing()
    {
      // Turns the document commands on after a load. Error navigation stays off because no check
      // has run on this document yet.
      menuSaveFile.Enabled = true;
      menuDocProperties.Enabled = true;
      menuSaveFileAs.Enabled = true;
      menuCheck.Enabled = true;

      menuCheck.Enabled = true;
      menuEdit.Enabled = true;
      menuExport.Enabled = true;

      // While no document is open, the save toolbar button is hidden rather than disabled.
      toolBarButtonSaveDocument.Visible = true;
      menuPrint.Enabled = true;
      DisableCopyPaste();
      toolBarButtonCheck.Enabled = true;
      toolBarButtonNextError.Enabled = false;
      toolBarButtonPrevError.Enabled = false;
      menuNextError.Enabled = false;
      menuPrevError.Enabled = false;
    }

    /// <summary>
    /// Выключить документ на редактирование
    /// </summary>
    public void DisableDocEditing()
    {
      // Reverse of EnableDocEditing. It also turns off the row insert/delete buttons, which
      // EnableDocEditing leaves to EnableRowInserting and EnableRowDeleting.
      menuSaveFile.Enabled = false;
      menuDocProperties.Enabled = false;

      menuSaveFileAs.Enabled = false;
      menuEdit.Enabled = false;
      menuCheck.Enabled = false;
      menuCheck.Enabled = false;
      menuExport.Enabled = false;

      toolBarButtonSaveDocument.Visible = false;
      menuPrint.Enabled = false;



      toolBarButtonCut.Enabled = false;
      toolBarButtonCopy.Enabled = false;
      toolBarButtonPaste.Enabled = false;
      toolBarButtonUndo.Enabled = false;
      toolBarButtonInsertRow.Enabled = false;
      toolBarButtonDeleteRow.Enabled = false;
      toolBarButtonCheck.Enabled = false;
      toolBarButtonNextError.Enabled = false;
      toolBarButtonPrevError.Enabled = false;



    }

    /// <summary>
    /// Включить удаление строк
    /// </summary>
    public void EnableRowDeleting()
    {
      toolBarButtonDeleteRow.Enabled = true;
    }

    /// <summary>
    /// Включить добавление строк
    /// </summary>
    public void EnableRowInserting()
    {
      // Row insertion and row insertion from Excel share one switch: this method and
      // DisableRowInserting toggle the Excel insert button together with the insert button.
      toolBarButtonInsertRow.Enabled = true;
      EnableInsertFromExcel();

    }

    /// <summary>
    /// Выключить добавление строк
    /// </summary>
    public void DisableRowInserting()
    {
      toolBarButtonInsertRow.Enabled = false;
      DisableInsertFromExcel();
    }

    /// <summary>
    /// Выключить удаление строк
    /// </summary>
    public void DisableRowDeleting()
    {
      toolBarButtonDeleteRow.Enabled = false;
    }

    /// <summary>
    /// Очистить дерево навигации
    /// </summary>
    public void ClearNavTree()
    {
      tvDoc.Nodes.Clear();
    }

    /// <summary>
    /// Создать новый документ
    /// </summary>
    private void CreateNewFile()
    {
      // NoAction stops tree selection from navigating while a new layout is built. The tag is
      // reset to null at the end whether or not the dialog was accepted.
      tvDoc.Tag = "NoAction";

      // Errors are cleared before the dialog opens, so cancelling it still empties the current
      // error list.
      ClearErrors();
      DialogResult _dlgRes;

      frmNewDocument FrmNewDoc = new frmNewDocument();
      _dlgRes = FrmNewDoc.ShowDialog(this);

      if (_dlgRes == DialogResult.OK)
      {
        ClearNavTree();
        // BuildLayout reads strNewDocTemplateName after the dialog closes with OK. Resetting
        // strDocumentName makes the first save of the new document go through SaveDocumentAs.
        BuildLayout(strNewDocTemplateName);
        strDocumentName = "";

        // A new document starts unchanged, so closing it right away brings no save prompt.
        docLayout.isDataDirty = false;
      }
      tvDoc.Tag = null;
    }

    /// <summary>
    /// Заполняет список ошибок в окне ListView
    /// </summary>
    private void FillErrorListView(ErrChecker errChecker)
    {
      // Rows are added in errorsList order, so each row index equals the matching ErrChecker error
      // index. GoToError and the Next/Previous routines rely on this when they select a row.
      this.OpenErrorList();

      for (int i = 0; i < errChecker.errorsList.Count; i++)
      {
        String strErrorDescription = ((ErrDescription)errChecker.errorsList[i]).Description;
        long lControlID = ((ErrDescription)errChecker.errorsList[i]).SimpleControlID;

        ListViewItem item = new ListViewItem();
        // Each row holds the source "Документ", the severity "Error" and the description. The
        // control ID is added as a fourth subitem, beyond the three defined columns.
        item.Text = "Документ";

        item.SubItems.Add("Error").BackColor = Color.Red;
        item.SubItems.Add(strErrorDescription);
        item.SubItems.Add(lControlID.ToString());
        listViewErrors.Items.Add(item);
      }

      this.UpdateErrorList();
    }

    /// <summary>
    /// Перейти к следующей ошибке
    /// </summary>
    private void GoToNextError()
    {
      System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
      // Clearing bValidateOnNavigate stops listViewErrors_SelectedIndexChanged from calling
      // GoToError when the matching row is selected below. It is set back to true at the end.
      docLayout.bValidateOnNavigate = false;


      if (docLayout.visiblePanel.FocusedCell != null)
      {
        // The focused cell is stored with SaveValue(false) before the walk, so the checker sees
        // its current value.
        docLayout.visiblePanel.FocusedCell.SaveValue(false);
      }

      TableCell tCell = errChecker.NextErrCell(this.docPanel);

      if (tCell != null)
      {
        // This guard keeps the list index in range if the checker's Index lies outside the error
        // list.
        if (errChecker.Index >= 0 && errChecker.Index < errChecker.errorsList.Count)
        {
          listViewErrors.EnsureVisible(errChecker.Index);
          listViewErrors.Items[errChecker.Index].Selected = true;
        }

        // Next is disabled at the last error. With 3 errors, reaching Index 2 turns it off.
        if (errChecker.Index == errChecker.errorsList.Count - 1)
        {
          toolBarButtonNextError.Enabled = false;
          menuNextError.Enabled = false;
        }

        // The cell's editor is activated and scrolled into view, then marked with its error.
        Control sc = tCell.ActivateSimpleControl();
        ScrollControlIntoView(sc);

        tCell.ShowError();
      }
      else
      {
        // tvDoc.Tag is not NoAction here, so selecting the root navigates the form back to the
        // start of the document before the completion message.
        tvDoc.SelectedNode = tvDoc.Nodes[0];
        MessageBox.Show(this, "Просмотр списка ошибок завершен",
            "Контроль корректности заполнения", MessageBoxButtons.OK, MessageBoxIcon.Information,
            MessageBoxDefaultButton.Button1);
      }

      // Previous becomes available once the walk is past the first error; this method never turns
      // it off.
      if (errChecker.Index > 0)
      {
        toolBarButtonPrevError.Enabled = true;
        menuPrevError.Enabled = true;
      }

      docLayout.bValidateOnNavigate = true;
      Cursor.Current = System.Windows.Forms.Cursors.Default;
    }

    /// <summary>
    /// Переход к ошибке
    /// </summary>
    private void GoToError(int Index)
    {
      // Jumps straight to the error at a list row index, as when the user clicks a row. Reaching
      // index 0 disables Previous, and reaching the last index disables Next. If ErrCellByIndex
      // returns null, nothing moves.
      Cursor.Current = Cursors.WaitCursor;
      docLayout.bValidateOnNavigate = false;

      if (docLayout.visiblePanel.FocusedCell != null)
        docLayout.visiblePanel.FocusedCell.SaveValue(false);

      TableCell tCell = errChecker.ErrCellByIndex(docPanel, Index);

      if (tCell != null)
      {
        if (errChecker.Index >= 0 && errChecker.Index < errChecker.errorsList.Count)
        {
          listViewErrors.EnsureVisible(errChecker.Index);
          listViewErrors.Items[errChecker.Index].Selected = true;
        }

        if (errChecker.Index == 0)
        {
          toolBarButtonPrevError.Enabled = false;
          menuPrevError.Enabled = false;
          toolBarButtonNextError.Enabled = true;
          menuNextError.Enabled = true;
        }

        if (errChecker.Index == errChecker.errorsList.Count - 1)
        {
          toolBarButtonNextError.Enabled = false;
          menuNextError.Enabled = false;
          toolBarButtonPrevError.Enabled = true;
          menuPrevError.Enabled = true;
        }

        Control sc = tCell.ActivateSimpleControl();
        ScrollControlIntoView(sc);
        tCell.ShowError();
      }

      Cursor.Current = Cursors.Default;
      docLayout.bValidateOnNavigate = true;
    }

    /// <summary>
    /// Steps backwards through the errors and disables Previous at index 0. Next is re-enabled
    /// after every backward step.
    /// </summary>
    private void GoToPrevError()
    {
      Cursor.Current = Cursors.WaitCursor;
      docLayout.bValidateOnNavigate = false;
      if (docLayout.visiblePanel.FocusedCell != null)
      {
        docLayout.visiblePanel.FocusedCell.SaveValue(false);
      }

      TableCell tCell = errChecker.PrevErrCell(this.docPanel);

      if (tCell != null)
      {
        if (errChecker.Index >= 0 && errChecker.Index < errChecker.errorsList.Count)
        {
          listViewErrors.EnsureVisible(errChecker.Index);
          listViewErrors.Items[errChecker.Index].Selected = true;
        }

        if (errChecker.Index == 0)
        {
          toolBarButtonPrevError.Enabled = false;
          menuPrevError.Enabled = false;
        }

        Control sc = tCell.ActivateSimpleControl();
        ScrollControlIntoView(sc);

        tCell.ShowError();
      }
      else
      {
        tvDoc.SelectedNode = tvDoc.Nodes[0];
        MessageBox.Show(this, "Просмотр списка ошибок завершен",
            "Контроль корректности заполнения", MessageBoxButtons.OK, MessageBoxIcon.Information,
            MessageBoxDefaultButton.Button1);
      }

      Cursor.Current = Cursors.Default;
      docLayout.bValidateOnNavigate = true;

      toolBarButtonNextError.Enabled = true;
      menuNextError.Enabled = true;
    }

    /// <summary>
    /// Очистка списка ошибок, ассоциированного параллельного контейнера
    /// (ListView) и очистка буфера ошибок
    /// </summary>
    private void ClearErrors()
    {
      // Collapses the error pane to height 0 and takes it out of the tab order before the checker
      // is dropped.
      listViewErrors.Items.Clear();
      listViewErrors.TabStop = false;
      listViewErrors.Height = 0;
      if (errChecker != null)
        errChecker.errorsList.Clear();
      errChecker = null;
      // With no checker left there are no errors to walk.
      toolBarButtonNextError.Enabled = false;
      toolBarButtonPrevError.Enabled = false;
      menuNextError.Enabled = false;
      menuPrevError.Enabled = false;
    }

    /// <summary>
    /// Проверка документа. Проверка заполнения обязательных полей.
    /// Подсчет всех ошибок в документе и вывод их в диалоге.
    /// Переходы по ошибкам по кнопкам "След. ошибка" и "Пред. ошибка".
    /// </summary>
    private bool CheckDocument()
    {
      // The parameterless form is the interactive check and also reports a clean result in a
      // message box.
      return CheckDocument(true);
    }

    private bool CheckDocument(bool bVerbose)
    {
      Cursor.Current = Cursors.WaitCursor;
      bool bResult = false;

      // Focus moves to the tree first, taking it away from any editor in the form panel.
      tvDoc.Focus();

      // проверка первых ячеек
      TableCell tCell = docLayout.visiblePanel.ErroneousCell;

      // A cell the panel already flags cuts the check short. It is scrolled into view and shown,
      // and false is returned without running ErrChecker or touching the error list.
      if (tCell != null)
      {
        docLayout._panelParent.ScrollControlIntoView(tCell.ActivateSimpleControl());
        tCell.ShowError();
        return false;
      }

      if (docLayout.visiblePanel.FocusedCell != null)
        docLayout.visiblePanel.FocusedCell.SaveValue(false);

      // просмотр ошибок
      errChecker = new ErrChecker(tvDoc, docLayout);
      // ErrChecker is given the tree and the layout, and the error count it returns decides the
      // branch below.
      long lErrorsCount = errChecker.CheckDocument();

      if (lErrorsCount > 0)
      {
        bResult = false;
        listViewErrors.TabStop = true;
        // The pane opens only when it is collapsed (1 px or less), to four lines of the list font;
        // a 13 px font gives 52 px. A pane the user dragged taller keeps its height.
        if (listViewErrors.Height <= 1)
          listViewErrors.Height = listViewErrors.Font.Height * 4;
        FillErrorListView(errChecker);

        MessageBox.Show(this, "В документе обнаружено ошибок:" + lErrorsCount.ToString() + ".", "Контроль корректности заполнения",
            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);

        toolBarButtonNextError.Enabled = true;
        menuNextError.Enabled = true;
        toolBarButtonPrevError.Enabled = false;
        menuPrevError.Enabled = false;

        // The checker is reset and then stepped once, so the first error is shown as soon as the
        // message box closes.
        errChecker.reset();
        GoToNextError();
      }
      else
      {
        bResult = true;

        listViewErrors.Items.Clear();
        listViewErrors.TabStop = false;
        listViewErrors.Height = 0;

        // CheckDocBeforeSave passes false, so a clean document saves without an extra message box.
        if (bVerbose)
        {
          MessageBox.Show(this, "Незаполненных обязательных полей \nне обнаружено",
               "Контроль корректности заполнения",
              MessageBoxButtons.OK, MessageBoxIcon.Information,
              MessageBoxDefaultButton.Button1);
        }

        Cursor.Current = Cursors.Default;
        toolBarButtonNextError.Enabled = false;
        toolBarButtonPrevError.Enabled = false;
        menuNextError.Enabled = false;
        menuPrevError.Enabled = false;
      }

      Cursor.Current = Cursors.Default;
      return bResult;
    }

    private void toolBarFiles_ButtonClick(object sender,
        System.Windows.Forms.ToolBarButtonClickEventArgs e)
    {
      // Buttons are told apart by reference. New and Open first pass through saveCurrentData and
      // go ahead only when it returns true and the answer was not Cancel.
      if (e.Button == toolBarButtonNewDocument)
      {
        DialogResult dialogResult = DialogResult.Yes;

        if (saveCurrentData(ref dialogResult))
        {
          if (dialogResult != DialogResult.Cancel)
            CreateNewFile();
        }
      }
      else if (e.Button == toolBarButtonOpenDocument)
      {
        DialogResult dialogResult = DialogResult.Yes;

        if (saveCurrentData(ref dialogResult))
        {
          if (dialogResult != DialogResult.Cancel)
            OpenDocument();
        }
      }
      else if (e.Button == toolBarButtonSaveDocument)
      {
        SaveDocument();
      }
      else if (e.Button == toolBarButtonCut)
      {
        docPanel.Cut(this.docPanel);
      }
      else if (e.Button == toolBarButtonCopy)
      {
        docPanel.Copy(this.docPanel);
      }
      else if (e.Button == toolBarButtonPaste)
      {
        docPanel.Paste(this.docPanel);
      }
      else if (e.Button == toolBarButtonUndo)
      {
        docPanel.Undo(this.docPanel);
      }
      else if (e.Button == toolBarButtonInsertRow)
      {
        // A row insert or delete records its kind and the selected row's ID in docLayout before
        // acting, then marks the document changed. docPanel and its SelectedRow must be non-null.
        docLayout.LastRowOperation = "INSERT";
        docLayout.RowIDBefore = docPanel.SelectedRow.ID;
        docPanel.InsertRow();
        docLayout.isDataDirty = true;
      }
      else if (e.Button == toolBarButtonDeleteRow)
      {
        docLayout.LastRowOperation = "DELETE";
        docLayout.RowIDBefore = docPanel.SelectedRow.ID;
        docPanel.DeleteRow();
        docLayout.isDataDirty = true;
      }
      else if (e.Button == toolBarButtonCheck)
      {
        CheckDocument();
      }
      else if (e.Button == toolBarButtonNextError)
      {
        GoToNextError();
      }
      else if (e.Button == toolBarButtonPrevError)
      {
        GoToPrevError();
      }
      else if (e.Button == toolBarButtonInsertRows)
      {
        InsertTableFromExcel();
      }
      else if (e.Button == toolBarButtonExcel)
      {
        // The document is marked changed before the paste, whether or not anything is pasted.
        docLayout.isDataDirty = true;
        CopyTableFromExcel();
      }
      else if (e.Button == toolBarButtonHelp)
      {
        // The help file is expected next to the executable.
        string strHelpFile = Application.StartupPath + "\\SMCLForms.chm";

        Help.ShowHelp(this, strHelpFile);
      }
    }

    /// <summary>
    /// Messages that suggest saving the changes made
    /// </summary>
    private bool saveCurrentData(ref DialogResult dlgRes)
    {
      // Returns true when the caller may go ahead. A clean document gives true with Yes. Yes gives
      // true only if the save succeeded, and No gives true. Cancel gives false. dlgRes carries the
      // answer, so callers can still tell Cancel from a failed save.
      bool bResult = true;
      dlgRes = DialogResult.Yes;
      if (docLayout.isDataDirty)
      {
        dlgRes = MessageBox.Show(this, "Сохранить изменения?", "", MessageBoxButtons.YesNoCancel,
        MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

        // After a successful save the autosave copy is removed, since the file on disk now holds
        // the data. No discards the autosave copy as well.
        if (dlgRes == DialogResult.Yes)
        {
          bResult = SaveDocument();

          if (bResult)
            docLayout.CleanAutoSave();
        }
        else if (dlgRes == DialogResult.Cancel)
          bResult = false;
        else
        {
          bResult = true;
          docLayout.CleanAutoSave();
        }
      }
      return bResult;
    }

    /// <summary>
    /// Вставить таблицу из Excel
    /// </summary>
    private void InsertTableFromExcel()
    {
      // ExcelClipBoard reads the clipboard; zero rows or columns makes this do nothing. More than
      // one row asks first and shows the count, so 5 rows gives "(5 )". A single row is inserted
      // without asking.
      ExcelClipBoard excelCB = new ExcelClipBoard();

      if (excelCB.Rows > 0 && excelCB.Columns > 0)
      {
        DialogResult _dlgRes;

        if (excelCB.Rows > 1)
        {
          _dlgRes = MessageBox.Show(this, "Вставить в таблицу новыe строки с данными из Excel (" + excelCB.Rows.ToString() + " ) ?",
              "", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
              MessageBoxDefaultButton.Button1);
        }
        else
        {
          _dlgRes = DialogResult.Yes;
        }

        if (_dlgRes == DialogResult.Yes)
        {
          // Recorded the same way as a toolbar insert, under its own operation name INSERT_Excel.
          docLayout.LastRowOperation = "INSERT_Excel";
          docLayout.RowIDBefore = docPanel.SelectedRow.ID;
          docLayout.isDataDirty = true;
          docPanel.InsertExcelRows(excelCB);
        }
      }

    }

    /// <summary>
    /// Вставить таблицу из Excel
    /// </summary>
    private void CopyTableFromExcel()
    {
      // Unlike InsertTableFromExcel there is no size check or question; the panel receives the
      // clipboard as read. The clipboard is read even when no panel is shown.
      ExcelClipBoard excelCB = new ExcelClipBoard();

      if (docPanel != null)
      {
        Cursor.Current = Cursors.WaitCursor;
        docPanel.PasteDataFromExcel(excelCB);
        Cursor.Current = Cursors.Default;
      }

    }

    /// <summary>
    /// Create a new document
    /// </summary>
    private void menuNewFile_Click(object sender, System.EventArgs e)
    {
      DialogResult dialogResult = DialogResult.Yes;
      if (saveCurrentData(ref dialogResult))
      {
        if (dialogResult != DialogResult.Cancel)
          CreateNewFile();
      }

      // The signed indicator is refreshed after New whether or not a document was created.
      RefreshSignedPanel();
    }

    /// <summary>
    /// Suggests a file name that is not yet taken in a folder. It returns either a bare base name
    /// or a full path with a numeric suffix, so callers must accept both forms.
    /// </summary>
    private string GetUniqFilename(string strDirectoryPath, string strFileName, string strExtension)
    {
      string strRes = "", strFName;
      bool bExists = false;

      if (Directory.Exists(strDirectoryPath))
      {
        // A missing or empty name defaults to "form".
        if (strFileName == null || strFileName == "")
          strFileName = "form";

        // Only the text before the first dot is kept, and only when the dot is not the first
        // character. "report.v2" becomes "report", while ".hidden" stays whole.
        if (strFileName.IndexOf(".") > 0)
          strFileName = strFileName.Substring(0, strFileName.IndexOf("."));

        // Candidates are compared case-insensitively against one directory listing taken just
        // below.
        strRes = strDirectoryPath + "\\" + strFileName + strExtension;

        string[] Files = Directory.GetFiles(strDirectoryPath);
        foreach (string s in Files)
        {
          if (s.ToUpper() == strRes.ToUpper())
          {
            bExists = true;
            break;
          }
        }
        // When the name is free, only the bare base name is returned, with no folder or extension.
        // RestoreAutosavedFile tests for a backslash to tell this form from a full path.
        if (!bExists)
          return strFileName;

        // A taken name is retried with "-1", "-2" and so on, and the first free full path is
        // returned. If report.smc and report-1.smc exist, the result is Dir\report-2.smc.
        for (int i = 1; i < Int32.MaxValue; i++)
        {
          strFName = strDirectoryPath + "\\" + strFileName + "-" + i.ToString() + strExtension;

          bExists = false;
          foreach (string s in Files)
          {
            if (s.ToUpper() == strFName.ToUpper())
            {
              bExists = true;
              break;
            }
          }
          if (!bExists)
            return (strFName);
        }
      }
      // When the folder does not exist, the name comes back as given, without the "form" default
      // or the extension stripping.
      return strFileName;
    }

    /// <summary>
    /// Keeps a two-slot recent list in the registry values LastFile1 and LastFile2. A file already
    /// in either slot changes nothing, not even the order. Otherwise the new file takes slot 1, the
    /// old slot 1 moves to slot 2 and the old slot 2 is dropped: slots A, B plus C give C, A.
    /// </summary>
    private void ChangeRecentFilesMenu(string strFileName)
    {
      string strLastFile1 = GetRegKey("LastFile1", "");
      string strLastFile2 = GetRegKey("LastFile2", "");

      if (strFileName == strLastFile1 || strFileName == strLastFile2) return;

      // With an empty first slot, the second slot is cleared and its menu entry hidden.
      if (strLastFile1 == "")
      {
        SetRegKey("LastFile1", strFileName);
        SetRegKey("LastFile2", "");
        menuRecentFile2.Visible = false;
      }
      else
      {
        SetRegKey("LastFile1", strFileName);
        SetRegKey("LastFile2", strLastFile1);
      }

      menuRecentFile1.Text = strShortFileName(strFileName);

      LastFile1 = strFileName;
      menuRecentFile1.Visible = true;
      menuSeparatorRecentFile.Visible = true;

      // The second entry shows the file moved out of slot 1, when there was one.
      if (strLastFile1 != "")
      {
        menuRecentFile2.Text = strShortFileName(strLastFile1);
        LastFile2 = strLastFile1;
        menuRecentFile2.Visible = true;
      }
    }

    private bool SaveDocumentAs()
    {

      // Validation runs before the dialog, so a document that fails CheckDocBeforeSave never
      // reaches the file chooser.
      if (!CheckDocBeforeSave())
        return false;

      saveFileDialog.Filter = "smcl document files (*.smc)|*.smc|All files (*.*)|*.*";
      saveFileDialog.FilterIndex = 1;
      saveFileDialog.RestoreDirectory = true;
      saveFileDialog.DefaultExt = "*.smc";
      saveFileDialog.CheckFileExists = false;

      // The dialog starts in the LastDir folder, or in My Documents when none is stored. The
      // suggested name comes from strFilePreffix through GetUniqFilename, so a folder that already
      // holds report.smc suggests report-1.smc.
      saveFileDialog.InitialDirectory = GetRegKey("LastDir", "");

      if (saveFileDialog.InitialDirectory == "")
        saveFileDialog.InitialDirectory = Environment.GetFolderPath(
            Environment.SpecialFolder.MyDocuments);

      saveFileDialog.FileName = GetUniqFilename(saveFileDialog.InitialDirectory, strFilePreffix, ".smc");

      if (saveFileDialog.ShowDialog() == DialogResult.OK)
      {
        Cursor.Current = Cursors.WaitCursor;

        string strDirName = Path.GetDirectoryName(saveFileDialog.FileName);
        // The folder is remembered even if the write then fails.
        SetRegKey("LastDir", strDirName);

        // On success the autosave copy is removed, the recent files are updated and the document
        // is marked unchanged. strDocumentName and the title switch to the chosen file whether or
        // not the write succeeded.
        bool bResult = docLayout.SaveDocumentToFile(saveFileDialog.FileName);

        if (bResult)
        {
          docLayout.CleanAutoSave();

          ChangeRecentFilesMenu(saveFileDialog.FileName);
          docLayout.isDataDirty = false;
        }

        strDocumentName = saveFileDialog.FileName;
        this.Text = "Электронная анкета Пример: " + Path.GetFileNameWithoutExtension(strDocumentName);

        RefreshSignedPanel();
        Cursor.Current = Cursors.Default;

        return bResult;
      }
      // A cancelled Save As dialog returns false, so callers stop as after a failed save.
      return false;
    }

    /// <summary>
    /// Проверка документа перед сохранением в файл
    /// </summary>
    private bool CheckDocBeforeSave()
    {
      // CheckAndSaveSimpleControls reports the first control whose value cannot be stored. Its
      // message is shown, the error marker is hidden and the control is activated again. The
      // silent full check below then decides the result.
      ErrDataEventArgs er = docPanel.CheckAndSaveSimpleControls();

      if (er != null)
      {
        string errMsg = "Элемент \"" + er.Name + "\"\n" + er.Message
          + ".\nНеобходимо заполнить форму корректно\nперед записью на диск.\nНекоректная информация в файл не записывается";

        DialogResult dRes = MessageBox.Show(this, errMsg, "Ошибка",
              MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);


        er.tCell.HideError();
        er.tCell.ActivateSimpleControl();

        if (dRes == DialogResult.Cancel)
          return false;
      }

      if (!CheckDocument(false))
        return false;
      return true;
    }

    /// <summary>
    /// Save the document
    /// </summary>
    private bool SaveDocument()
    {
      // With a stored path the document is saved in place. Without one it falls through to
      // SaveDocumentAs, which runs the validation a second time.
      if (!CheckDocBeforeSave())
        return false;

      if (strDocumentName != null && strDocumentName != "")
      {
        Cursor.Current = Cursors.WaitCursor;

        bool bResult = docLayout.SaveDocumentToFile(strDocumentName);
        if (bResult)
        {
          docLayout.CleanAutoSave();
          ChangeRecentFilesMenu(strDocumentName);
        }
        Cursor.Current = Cursors.Default;

        RefreshSignedPanel();
        return bResult;
      }
      return SaveDocumentAs();
    }

    private void menuSaveFile_Click(object sender, System.EventArgs e)
    {
      SaveDocument();
    }

    private void menuSaveFileAs_Click(object sender, System.EventArgs e)
    {
      SaveDocumentAs();
    }

    private void OpenDocument()
    {
      // Errors are cleared before the dialog opens, so cancelling it still empties the error list.
      ClearErrors();

      openFileDialog.DefaultExt = "*.smc";
      openFileDialog.InitialDirectory = GetRegKey("LastDir", "");

      if (openFileDialog.InitialDirectory == "")
        openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

      openFileDialog.Filter = "smcl document files (*.smc)|*.smc|All files (*.*)|*.*";
      openFileDialog.FilterIndex = 1;
      openFileDialog.RestoreDirectory = true;

      if (openFileDialog.ShowDialog() == DialogResult.OK)
      {
        DialogResult dResult = DialogResult.Yes;
        // Unsaved changes are checked again after a file has been chosen. Cancel, or a failed
        // save, abandons the open before strDocumentName changes.
        if (!saveCurrentData(ref dResult) || dResult == DialogResult.Cancel)
          return;
        strDocumentName = openFileDialog.FileName;

        string strDirName = Path.GetDirectoryName(strDocumentName);
        SetRegKey("LastDir", strDirName);
        // The prefix for suggested names is the file name up to the last hyphen in the path.
        // "C:\Docs\report-2.smc" gives "report", while "C:\Docs\report.smc" has no hyphen and
        // gives "report.smc".
        int i = strDocumentName.LastIndexOf("-");

        if (i == -1)
          strFilePreffix = Path.GetFileName(strDocumentName);
        else
          strFilePreffix = Path.GetFileName((strDocumentName.Substring(0, i)));
        // A file that does not load leaves editing disabled and stays out of the recent files.
        if (docLayout.OpenFileAndBuildLayout(strDocumentName) == "")
          return;
        ChangeRecentFilesMenu(strDocumentName);

        this.Text = "Электронная анкета Пример: " + Path.GetFileNameWithoutExtension(strDocumentName);
        EnableDocEditing();

        docLayout.isDataDirty = false;
        RefreshSignedPanel();
      }
    }

    private void menuOpenFile_Click(object sender, System.EventArgs e)
    {
      DialogResult dialogResult = DialogResult.Yes;

      if (saveCurrentData(ref dialogResult))
      {
        if (dialogResult != DialogResult.Cancel)
          OpenDocument();
      }

    }

    private void tvDoc_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      // Selection is ignored while no document panel exists or while tvDoc.Tag reads NoAction.
      // Otherwise the node's anchor navigates the form, and any exception is shown in a message
      // box instead of escaping the event.
      if (docLayout.visiblePanel == null)
        return;

      if (tvDoc.Tag == null || tvDoc.Tag.ToString() != "NoAction")
      {
        try
        {
          SmclAnchor Anchor = (SmclAnchor)e.Node.Tag;

          Anchor.Navigate();
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message);
        }
      }
    }

    private void menuFont_Click(object sender, System.EventArgs e)
    {
      // The dialog's font is taken after it closes. It is given to the visible panel, and the
      // current layout is rebuilt with it.
      fontDialog.ShowDialog();
      CurrentFont = fontDialog.Font;

      if (docLayout.visiblePanel != null)
      {
        docLayout.visiblePanel.font = CurrentFont;
        docLayout.RebuildCurrentLayout();
      }
    }

    private void menuAbout_Click(object sender, System.EventArgs e)
    {
      frmAbout frmA = new frmAbout();
      frmA.ShowDialog(this);
    }

    private void menuHelpContents_Click(object sender, System.EventArgs e)
    {
      string strHelpFile = Application.StartupPath + "\\SMCLForms.chm";

      Help.ShowHelp(this, strHelpFile);
    }

    /// <summary>
    /// The handler wired to AfterSelect, which forwards to tvDoc_AfterSelect.
    /// </summary>
    private void tvDoc_AfterSelect_1(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      tvDoc_AfterSelect(sender, e);
    }

    /// <summary>
    /// Начать проверку корректности заполнения
    /// </summary>
    private void menuStartCheck_Click(object sender, System.EventArgs e)
    {
      CheckDocument();
    }

    private void menuNextError_Click(object sender, System.EventArgs e)
    {
      GoToNextError();
    }

    private void menuPrevError_Click(object sender, System.EventArgs e)
    {
      GoToPrevError();
    }

    private void menuDelete_Click(object sender, System.EventArgs e)
    {
      // Delete maps to docPanel.Del. This handler and the three after it need a document panel to
      // be shown.
      docPanel.Del(this.docPanel);
    }

    private void menuInsert_Click(object sender, System.EventArgs e)
    {
      docPanel.Paste(this.docPanel);
    }

    private void menuCopy_Click(object sender, System.EventArgs e)
    {
      docPanel.Copy(this.docPanel);
    }

    private void menuCut_Click(object sender, System.EventArgs e)
    {
      docPanel.Cut(this.docPanel);
    }

    /// <summary>
    /// Check for autosaved document file
    /// </summary>
    private string RestoreAutosavedFile()
    {
      // Returns the text from OpenFileAndBuildLayout when a leftover autosave copy is restored. It
      // returns "" when there is no copy or the user declines.
      string strResult = "";
      string autoFilePath = docLayout.GetAutoSavedFile();

      if (autoFilePath != "")
      {
        DialogResult dialogResult = MessageBox.Show("Результаты редактирования предыдущего \n документа не были сохранены.\n Возвратиться к резервной копии?",
                                                    "Внимание!",
                                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                                    MessageBoxDefaultButton.Button1);

        if (dialogResult == DialogResult.Yes)
        {
          // The recovered name is the autosave file's base name without its last nine characters.
          strDocumentName = Path.GetFileNameWithoutExtension(autoFilePath);  
          strDocumentName = strDocumentName.Substring(0, strDocumentName.Length - 9);

          this.Text = "Электронная Анкета Пример: " + strDocumentName;

          // The recovered document is saved next time under StartupPath\Documents, not to its
          // original location. GetUniqFilename gives the bare name when that name is free there.
          string strDocumentsDir = Application.StartupPath + "\\Documents";
          // CreateDirectory does nothing if the Documents folder already exists.
          Directory.CreateDirectory(strDocumentsDir);
          strDocumentName = GetUniqFilename(strDocumentsDir, strDocumentName, ".smc");
          // If the base name "report" is free in Documents, the bare name becomes
          // "<startup>\Documents\report.smc". If it is taken, GetUniqFilename has already returned
          // "<startup>\Documents\report-1.smc".
          if (strDocumentName.IndexOf("\\") < 0)
            strDocumentName = strDocumentsDir + "\\" + strDocumentName + ".smc";

          // The document is loaded from the autosave path; strDocumentName only decides where the
          // next save writes.
          strResult = docLayout.OpenFileAndBuildLayout(autoFilePath);
        }
        // The autosave copy is removed whether the user accepted or declined, so the prompt
        // appears once per leftover copy.
        docLayout.CleanAutoSave();
      }
      return strResult;
    }

    /// <summary>
    /// Start the program
    /// </summary>
    private void timerStart_Tick(object sender, System.EventArgs e)
    {
      // The timer disables itself first, so the handler runs once.
      timerStart.Enabled = false;

      string strMessage = RestoreAutosavedFile();

      // The command-line file is opened only when no autosave copy was restored. A non-empty
      // message means a document loaded, and it becomes the title suffix.
      if (strMessage == "" && strDocumentName != null && strDocumentName != "")
      {
        strMessage = docLayout.OpenFileAndBuildLayout(strDocumentName);
        docLayout.isDataDirty = false;
      }

      if (strMessage != "")
      {
        this.Text = "Электронная Анкета Пример: " + strMessage;

        EnableDocEditing();
        RefreshSignedPanel();
      }

    }

    private void menuPrintPreview_Click(object sender, System.EventArgs e)
    {
      menuPrint_Click(sender, e);
    }

    /// <summary>
    /// Get the Word version
    /// </summary>
    private double WordVersion(MSOffice.MSWord wordApp)
    {
      // The decimal separator is found by formatting 1.1 in the current culture and taking its
      // second character; under ru-RU "1,1" gives ",". A version "9.0" then becomes "9,0" and
      // parses to 9.0. A string that does not parse leaves 0, which callers treat as below 9.0.
      double dResult = 1.1;

      string strNumSeparator = dResult.ToString();
      string CurSeparator = strNumSeparator.Substring(1, 1);
      dResult = 0;

      try
      {
        dResult = Convert.ToDouble(wordApp.Version.Replace(".", CurSeparator));
      }
      catch (Exception)
      {
      }
      return dResult;
    }

    #region Export To RTF

    private void ExportToRTF(bool bOnlyCurrentNode)
    {
      // The focused control is validated and stored first. An error message stops the export
      // before any dialog opens.
      ErrDataEventArgs er = docLayout.visiblePanel.CheckAndSaveFocusedControl();
      string errMsg;

      if (er != null && er.Message != null)
      {
        errMsg = "Элемент \"" + er.Name + "\"" + er.Message + ".\nНеобходимо заполнить элемент корректно\n";

        MessageBox.Show(errMsg, "Ошибка", MessageBoxButtons.OK,
                        MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
        return;
      }

      saveFileDialog.DefaultExt = "*.rtf";
      saveFileDialog.InitialDirectory = GetRegKey("LastDir", "");

      if (saveFileDialog.InitialDirectory == "")
        saveFileDialog.InitialDirectory = Environment.GetFolderPath(
            Environment.SpecialFolder.MyDocuments);

      saveFileDialog.Filter = "RTF document files (*.rtf)|*.rtf|All files (*.*)|*.*";
      saveFileDialog.FilterIndex = 1;
      saveFileDialog.RestoreDirectory = true;

      // The dialog starts in LastDir or My Documents, with a free name built from strFilePreffix
      // and ".rtf".
      saveFileDialog.FileName = GetUniqFilename(saveFileDialog.InitialDirectory, strFilePreffix, ".rtf");

      if (saveFileDialog.ShowDialog() == DialogResult.OK)
      {
        string strDirName = Path.GetDirectoryName(saveFileDialog.FileName);
        SetRegKey("LastDir", strDirName);
        try
        {
          Cursor.Current = Cursors.WaitCursor;

          SetPanelText("Подготовка промежуточного файла в формате HTML ...");
          SmclSequenceNode rootNode = docLayout.GetLayout().DataSource;

          // For the current section, the visible form must be an SmclVerticalLayout; its data
          // source replaces the whole-document root when set.
          if (bOnlyCurrentNode && ((SmclVerticalLayout)docLayout.visiblePanel.currentForm).DataSource
                                                            != null)
            rootNode = (SmclSequenceNode)(((SmclVerticalLayout)docLayout.visiblePanel.currentForm).DataSource);



          // The three print options from the settings menu are copied into the converter, together
          // with the print mode from NodesExclusionMode.
          ConverterToHTML smclHtml = new ConverterToHTML(rootNode, NodesExclusionMode());
          smclHtml.EditableHTML = menuEditableHTML.Checked;
          smclHtml.Hyphenation = menuHyphenate.Checked;
          smclHtml.FixedHTMLLayout = menuFixedTabLayout.Checked;

          // Without a file name, SaveAsHTML returns the path of an intermediate HTML file, which
          // Word converts and which is deleted afterwards.
          string strOutputFile = smclHtml.SaveAsHTML(docLayout.visiblePanel.Font);
          statusBar1.Text = "";

          FileInfo fI = new FileInfo(strOutputFile);

          DialogResult dlgRes = DialogResult.Yes;

          // 256 * 1024 = 262144 bytes. A larger intermediate file asks before converting, with No
          // as the default button.
          if (fI.Length > 256 * 1024) // 262144
          {
            dlgRes = MessageBox.Show("Файл, конвертируемый в RTF очень большой.\nПриложению \"Microsoft Word\", вызываемму для\nконвертирования в фоновом режиме, может не\nхватить ресурсов операционной системы.\n____________________________________________\nАльтернативный вариант - сохранить документ\nв формате HTML, закрыть приложение \"Анкета\", и\nоткрыть HTML файл в Microsoft Word для печати\nили преобразования в другие форматы (DOC, RTF)\n____________________________________________\nВы хотите продолжить конвертирование ?",
                                     "Внимание",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
          }

          if (dlgRes == DialogResult.Yes)
          {
            SetPanelText("Конвертирование HTML в RTF ...");
            MSOffice.MSWord converterApp = new MSOffice.MSWord();
            double dWordVersion = WordVersion(converterApp);

            // Word is checked again at export time, because the startup check only disables the
            // menu.
            if (dWordVersion < 9.0)
            {
              MessageBox.Show("Не установлен Word 2000/XP, \n Конвертирование в RTF невозможно",
                              "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
              converterApp.ConvertToRtf(strOutputFile, saveFileDialog.FileName);
            }
          }
          // The intermediate HTML is deleted whether the conversion ran, was declined or found
          // Word too old.
          File.Delete(strOutputFile);

          Cursor.Current = Cursors.Default;
          SetPanelText("");
        }
        catch (Exception ex)
        {
          MessageBox.Show(this, "Error while converting into RFT:\n"
            + ex.Message);
          Cursor.Current = Cursors.Default;
          SetPanelText("");
        }
      }
    }

    private void menuExportRTF_Click(object sender, System.EventArgs e)
    {

    }

    #endregion

    private void PrintDocument(SmclSequenceNode smclSequenceNode)
    {
      // Printing validates and stores the focused control like the exports, then renders the given
      // node to HTML with the current print options.
      ErrDataEventArgs er = docLayout.visiblePanel.CheckAndSaveFocusedControl();
      string errMsg;

      if (er != null && er.Message != null)
      {
        errMsg = "Элемент \"" + er.Name + "\"" + er.Message + ".\nНеобходимо заполнить элемент корректно\n";

        MessageBox.Show(errMsg, "Ошибка",
         MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
        return;
      }

      object objFlags = null;
      Cursor.Current = Cursors.WaitCursor;

      ConverterToHTML converterHtml = new ConverterToHTML(smclSequenceNode, NodesExclusionMode());
      converterHtml.EditableHTML = menuEditableHTML.Checked;
      converterHtml.Hyphenation = menuHyphenate.Checked;
      converterHtml.FixedHTMLLayout = menuFixedTabLayout.Checked;

      Cursor.Current = Cursors.Default;

      string sOutputFile = converterHtml.SaveAsHTML(docLayout.visiblePanel.font);

      // Path.Combine returns sOutputFile unchanged when it is already absolute; a relative path
      // resolves under the program folder.
      axWebBrowser.Navigate(Path.Combine(Application.StartupPath, sOutputFile),
                            ref objFlags, ref objFlags, ref objFlags, ref objFlags);
    }

    /// <summary>
    /// Распечатать документ
    /// </summary>
    private void menuPrint_Click(object sender, System.EventArgs e)
    {

    }

    /// <summary>
    /// Runs after every page load in the hidden browser and opens print preview with a prompt, so
    /// each PrintDocument call ends in a preview window.
    /// </summary>
    private void axWebBrowser_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
    {
      object objFlags = null;
      axWebBrowser.ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINTPREVIEW, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER,
                            ref objFlags, ref objFlags);
    }

    #region Export to HTML
    private void ExportHTML(bool bOnlyCurrentNode)
    {
      // Same validation and dialog steps as ExportToRTF, but SaveAsHTML writes straight to the
      // chosen file and no intermediate file is made.
      ErrDataEventArgs er = docLayout.visiblePanel.CheckAndSaveFocusedControl();
      string strErrMsg;
      if (er != null && er.Message != null)
      {
        strErrMsg = "Элемент \"" + er.Name + "\"" + er.Message + ".\nНеобходимо заполнить элемент корректно\n";

        MessageBox.Show(strErrMsg, "Ошибка",
          MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
        return;
      }

      saveFileDialog.DefaultExt = "*.htm";
      saveFileDialog.InitialDirectory = GetRegKey("LastDir", "");

      if (saveFileDialog.InitialDirectory == "")
        saveFileDialog.InitialDirectory = Environment.GetFolderPath(
              Environment.SpecialFolder.MyDocuments);

      saveFileDialog.Filter = "html document files (*.htm)|*.htm|All files (*.*)|*.*";
      saveFileDialog.FilterIndex = 1;
      saveFileDialog.RestoreDirectory = true;
      saveFileDialog.FileName = GetUniqFilename(saveFileDialog.InitialDirectory, strFilePreffix, ".htm");

      if (saveFileDialog.ShowDialog() == DialogResult.OK)
      {
        Cursor.Current = Cursors.WaitCursor;
        string strFileName = saveFileDialog.FileName;
        string strDirName = Path.GetDirectoryName(strFileName);
        SetRegKey("LastDir", strDirName);
        SetPanelText("Преобразование документа в формат HTML ...");
        SmclSequenceNode rootNode = docLayout.GetLayout().DataSource;

        // The current-section option has the same cast and fallback to the whole document as in
        // ExportToRTF.
        if (bOnlyCurrentNode && ((SmclVerticalLayout)docLayout.visiblePanel.currentForm).DataSource != null)
          rootNode = (SmclSequenceNode)(((SmclVerticalLayout)docLayout.visiblePanel.currentForm).DataSource);

        ConverterToHTML smclHtml = new ConverterToHTML(rootNode, NodesExclusionMode());

        smclHtml.EditableHTML = menuEditableHTML.Checked;
        smclHtml.Hyphenation = menuHyphenate.Checked;
        smclHtml.FixedHTMLLayout = menuFixedTabLayout.Checked;

        smclHtml.SaveAsHTML(strFileName, docLayout.visiblePanel.Font);
        SetPanelText("");
      }
      Cursor.Current = Cursors.Default;
    }

    private void menuExportHTML_Click(object sender, System.EventArgs e)
    {
     
    }

    #endregion

    private void SaveDataBeforeExit(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // saveCurrentData overwrites the starting Cancel before it is read.
      DialogResult dialogResult = DialogResult.Cancel;
      bool bExitApproved = saveCurrentData(ref dialogResult);


      if (!bExitApproved || dialogResult == DialogResult.Cancel)
      {
        // The document stays marked as changed after a refused close, so the next close attempt
        // asks again.
        docLayout.isDataDirty = true;
        e.Cancel = true;
        return;
      }

      // On an approved close the autosave copy is removed.
      docLayout.CleanAutoSave();
    }

    /// <summary>
    /// Reads a flag from the editor's per-user registry key. A missing key or value gives bDefault,
    /// and the stored text is compared to "TRUE" without regard to case. "True" reads true; "yes"
    /// reads false.
    /// </summary>
    private bool GetBoolRegKey(string KeyName, bool bDefault)
    {
      bool bRes = bDefault;

      RegistryKey rKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0", true);
      if (rKey != null)
      {
        string strKey = rKey.GetValue(KeyName, bDefault.ToString()).ToString();

        bRes = strKey.ToUpper() == "TRUE";

        rKey.Close();
      }
      return bRes;
    }

    /// <summary>
    /// Чтение регистра
    /// </summary>
    public bool isDebugOutputOn()
    {
      return GetBoolRegKey("DebugOutput", false);
    }

    /// <summary>
    /// Чтение регистра
    /// </summary>
    public bool isExpandTreeOn()
    {
      return GetBoolRegKey("ExpandTree", false);
    }

    /// <summary>
    /// Чтение регистра
    /// </summary>
    public bool isSigningEnabled()
    {
      return GetBoolRegKey("SigningEnabled", false);
    }

    /// <summary>
    /// Чтение регистра
    /// </summary>
    public bool isAutoSaveOn()
    {
      // Autosave is the only flag here that defaults to on.
      return GetBoolRegKey("AutoSave", true);
    }

    private void panelForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {

    }

    /// <summary>
    /// Изменить размер панели, на которой отображается документ 
    /// </summary>
    public void ResizeDocumentPanel()
    {
      // Sizes the panel to the bounding box of its tables plus a 4 px margin. Tables ending at x
      // 300 and 520 and at y 200 and 480 give 524 × 484, also used as the scroll minimum. With no
      // tables the result is 4 × 4.
      if (docPanel == null) return;

      int maxLeft = 0;
      int maxTop = 0;
      foreach (Table table in docPanel.Tables)
      {
        if (table.Left + table.Width > maxLeft)
          maxLeft = table.Left + table.Width;

        if (table.Top + table.Height > maxTop)
          maxTop = table.Top + table.Height;
      }


      panelForm.AutoScrollMinSize = new Size(maxLeft + 4, maxTop + 4);
      docPanel.Width = maxLeft + 4;
      docPanel.Height = maxTop + 4;
    }

    private void ResizeDocumentPanel(object sender, System.EventArgs e)
    {
      ResizeDocumentPanel();
    }

    /// <summary>
    /// Текст на строке состояния
    /// </summary>
    public void SetPanelText(string strText)
    {
      statusBarPanelActionResult.Text = strText;
    }

    protected override void OnMouseWheel(MouseEventArgs mea)
    {
      // Delta is 120 per wheel notch and the arithmetic is integer, left to right. With 3 lines
      // per notch and a 15 px font, one notch gives 120 * 3 / 120 * 15 = 45 px. A small delta such
      // as 30 gives 90 / 120 = 0, so nothing scrolls. With no document shown there is nothing to
      // scroll.
      if (docLayout.visiblePanel == null)
        return;

      int scrollAmount = mea.Delta * SystemInformation.MouseWheelScrollLines / 120 *
                         docLayout.visiblePanel.font.Height;

      // AutoScrollPosition reads back negative offsets but is set with positive ones, so Y is
      // negated before the amount is subtracted. At 200 px down the getter gives -200, and a 45 px
      // step sets 200 - 45 = 155, moving up.
      Point ptScroll = panelForm.AutoScrollPosition;
      ptScroll.Y = -ptScroll.Y - scrollAmount;
      panelForm.AutoScrollPosition = ptScroll;
    }

    /// <summary>
    /// Depth-first search that returns the focused control itself, or null when nothing under c has
    /// focus.
    /// </summary>
    private Control getFocusedControl(Control c)
    {
      if (c.Focused) return c;

      foreach (Control child in c.Controls)
      {
        Control focCtrl = getFocusedControl(child);
        if (focCtrl != null) return focCtrl;
      }
      return null;
    }

    /// <summary>
    /// Задать размер полосы прокрутки панели форм
    /// </summary>
    public void SetScrollSize(Size s)
    {
      // The position is reset to the top-left before the new scroll size is applied.
      panelForm.AutoScrollPosition = new Point(0, 0);
      panelForm.AutoScrollMinSize = s;
    }

    public void StartResize()
    {
      if (docLayout.visiblePanel != null)
        docLayout.visiblePanel.ResizePanel();
    }

    /// <summary>
    /// Runs once per enabling. It changes the tree width by +1 and -1 on alternate runs, which
    /// moves the docked panels, then forces a garbage collection while a document is shown.
    /// </summary>
    private void timer1_Tick_1(object sender, System.EventArgs e)
    {
      timer1.Enabled = false;
      tvDoc.Width = tvDoc.Width + incr;
      incr = -incr;
      if (docLayout != null && docLayout.visiblePanel != null)
      {
        statusBar1.Text = "Обновлениe...";
        GC.Collect();
        statusBar1.Text = "";
      }
    }

    private void menuDebugOut_Click(object sender, System.EventArgs e)
    {
      // Toggles the stored debug flag.
      bool bDebugOutput = false;

      RegistryKey rKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0",true);
      if (rKey != null)
      {
        string strValue = rKey.GetValue("DebugOutput", "false").ToString();

        if (strValue.ToUpper() == "TRUE")
          bDebugOutput = true;

        bDebugOutput = !bDebugOutput;

        rKey.SetValue("DebugOutput", bDebugOutput.ToString());
        rKey.Close();
      }
      else
      {
        // With no settings key yet the flag counts as off, so the first click turns it on. It is
        // stored as "TRUE" here and as "True" or "False" above; GetBoolRegKey reads both the same
        // way.
        bDebugOutput = true;
        rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0");
        rKey.SetValue("DebugOutput", bDebugOutput.ToString().ToUpper());
        rKey.Close();
      }
      menuDebugOut.Checked = bDebugOutput;
    }

    private void menuAutoSave_Click(object sender, System.EventArgs e)
    {
      // Toggles autosave. Turning it off also removes any existing autosave copy.
      bool bAutoSave = false;

      RegistryKey rKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0",true);
      if (rKey != null)
      {
        string strValue = rKey.GetValue("AutoSave", "TRUE").ToString();

        if (strValue.ToUpper() == "TRUE")
          bAutoSave = true;

        bAutoSave = !bAutoSave;
        rKey.SetValue("AutoSave", bAutoSave.ToString());
        rKey.Close();
        if (!bAutoSave)
          docLayout.CleanAutoSave();
      }
      else
      {
        // With no settings yet autosave is on, as in isAutoSaveOn, so the first click turns it off.
        rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0");
        rKey.SetValue("AutoSave", bAutoSave.ToString().ToUpper());
        rKey.Close();
      }
      menuAutoSave.Checked = bAutoSave;
      // The layout reads bAutoSaveOnNavigate, so the new state applies right away.
      docLayout.bAutoSaveOnNavigate = menuAutoSave.Checked;
    }

    // очистка кеша форм
    private void menuClearFormCache_Click(object sender, System.EventArgs e)
    {
      // Clears the layout's cache of forms.
      docLayout.ClearFormCache();
    }

    private void Form1_Load(object sender, EventArgs e)
    {
      // Fills the primary screen's working area, the screen without the taskbar.
      Screen scr = Screen.PrimaryScreen;

      // окно на весь экран
      Left = 0;
      Top = 0;
      Width = scr.WorkingArea.Width;
      Height = scr.WorkingArea.Height;

      // The stored value is compared without regard to case, so "True" and "TRUE" both check the
      // menu item.
      string strSignDocuments = GetRegKey("SignDocuments", "false");
      menuSignDocuments.Checked = strSignDocuments.ToUpper() == "TRUE";

      // The crypt settings live in a "Crypt" subkey of the library's registry base. SettingsKey is
      // assigned before AssignSigningCert reads cryptUI.SigningCert.
      cryptUI.SettingsKey = Evnorio.Smcl.SmclOptions.RegistryBase.CreateSubKey("Crypt", RegistryKeyPermissionCheck.ReadWriteSubTree);

      AssignSigningCert();
      RefreshSignedPanel();
    }

    public void SetToolTip(Control ctrl, string Text)
    {
      toolTip.SetToolTip(ctrl, Text);
    }

    private void menuCertificates_Click(object sender, EventArgs e)
    {
      cryptUI.ShowManager();
    }

    private void menuSelectCertificate_Click(object sender, EventArgs e)
    {
      cryptUI.ShowSelectCertificate();
      AssignSigningCert();
    }

    private void menuSignDocuments_Click(object sender, EventArgs e)
    {
      ((MenuItem)sender).Checked = !((MenuItem)sender).Checked;

      SetRegKey("SignDocuments", ((MenuItem)sender).Checked.ToString());
      AssignSigningCert();
    }

    private void AssignSigningCert()
    {
      // Documents are signed with the selected certificate only while "Sign documents" is checked;
      // otherwise the layout gets null.
      docLayout.SigningCert = (menuSignDocuments.Checked)
              ? cryptUI.SigningCert
              : null;
    }

    private void RefreshSignedPanel()
    {
      // The designer icon is cached before the panel icon is first cleared, so it can be restored
      // later. The icon shows only while the loaded document has at least one signer certificate.
      if (iconSigned == null) iconSigned = statusBarPanelSigned.Icon;

      bool bSigned = docLayout.SignerCerts != null && docLayout.SignerCerts.Count != 0;

      if (bSigned)
        statusBarPanelSigned.Icon = iconSigned;
      else
        statusBarPanelSigned.Icon = null;
    }

    private void statusBar1_PanelClick(object sender, StatusBarPanelClickEventArgs e)
    {
      // Clicking the signed panel opens the first signer certificate; with no signers the click
      // does nothing.
      if (e.StatusBarPanel == statusBarPanelSigned
        && docLayout.SignerCerts != null
        && docLayout.SignerCerts.Count != 0)
      {
        ((Evnorio.Crypt.Certificate)docLayout.SignerCerts[0]).Display();
      }
    }

    private void progressBar1_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Returns the direct child of ctrl that has focus or contains the focused control, not the
    /// focused control itself; null when none does.
    /// </summary>
    private Control FocusedControl(Control ctrl)
    {
      Control ctrFocused = null;
      foreach (Control child in ctrl.Controls)
      {
        if (child.Focused)
        {
          ctrFocused = child;
          break;
        }
        Control temp = FocusedControl(child);

        if (temp != null)
        {
          ctrFocused = child;
          break;
        }
      }
      return ctrFocused;
    }

    /// <summary>
    /// Прочитать регистр
    /// </summary>
    public string GetRegKey(string KeyName, string strDefault)
    {
      // Reads a string value from the editor's per-user registry key, returning strDefault when
      // the key or value is missing.
      string strRes = strDefault;

      RegistryKey rKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0", true);
      if (rKey != null)
      {
        strRes = rKey.GetValue(KeyName, strDefault).ToString();
        rKey.Close();
      }
      return strRes;
    }

    private void SetRegKey(string KeyName, string KeyVal)
    {
      // Writes a string value and creates the editor's key first if it does not exist.
      RegistryKey rKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0", true);
      if (rKey == null)
      {
        rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0");
      }

      if (rKey != null)
      {
        rKey.SetValue(KeyName, KeyVal);
        rKey.Close();
      }
    }

    private void menuExpandTree_Click(object sender, System.EventArgs e)
    {
      // Toggles the expand-tree option with the same missing-key rule as the debug flag. It takes
      // effect the next time FillTreeObject fills the tree.
      bool bExpandTree = false;

      RegistryKey rKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0", true);
      if (rKey != null)
      {
        string strValue = rKey.GetValue("ExpandTree", "false").ToString();

        if (strValue.ToUpper() == "TRUE")
          bExpandTree = true;

        bExpandTree = !bExpandTree;
        rKey.SetValue("ExpandTree", bExpandTree.ToString());
        rKey.Close();
      }
      else
      {
        bExpandTree = true;
        rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\EVNORIO\\Editor\\1.0");
        rKey.SetValue("ExpandTree", bExpandTree.ToString().ToUpper());
        rKey.Close();
      }
      menuExpandTree.Checked = bExpandTree;
    }

    /// <summary>
    /// Forwards scrolling to panelForm, so callers that set this form's scroll position move the
    /// document panel instead.
    /// </summary>
    public Point AutoScrollPosition
    {
      get
      {
        return panelForm.AutoScrollPosition;
      }
      set
      {
        panelForm.AutoScrollPosition = value;
      }
    }

    /// <summary>
    /// Calls must come in pairs. ResumeLayout(false) does not run a layout pass straight away.
    /// </summary>
    public void SuspendDocLayout(bool bSuspend)
    {
      if (bSuspend)
        panelForm.SuspendLayout();
      else
        panelForm.ResumeLayout(false);
    }

    /// <summary>
    /// Shortens a path for the menu by keeping the first folder part and the file name.
    /// "C:\a\b\c.smc" gives "C:\...\c.smc"; a path with fewer than two backslashes is returned as
    /// is.
    /// </summary>
    private string strShortFileName(string strFileName)
    {
      // 1-я директория
      int i1 = strFileName.IndexOf(@"\");
      if (i1 < 0) return strFileName;

      // последняя директория
      int i2 = strFileName.LastIndexOf(@"\");
      if (i2 == i1) return strFileName;

      // Имя файла в сокращенном варианте
      string strRes = strFileName.Substring(0, i1 + 1) + "..." + strFileName.Substring(i2, strFileName.Length - i2);
      return strRes;
    }

    private void menuRecentFile1_Click(object sender, EventArgs e)
    {
      // Opens the first recent file after the same unsaved-changes check as Open. A file that
      // fails to load leaves the title and commands unchanged.
      if (LastFile1 != "")
      {
        DialogResult dialogResult = DialogResult.Yes;
        if (!saveCurrentData(ref dialogResult) || dialogResult == DialogResult.Cancel)
          return;
        ClearErrors();
        strDocumentName = LastFile1;
        if (docLayout.OpenFileAndBuildLayout(LastFile1) == "")
          return;

        this.Text = "Электронная анкета Пример: " + Path.GetFileNameWithoutExtension(LastFile1);
        EnableDocEditing();

        docLayout.isDataDirty = false;
        RefreshSignedPanel();
      }
    }

    private void menuRecentFile2_Click(object sender, EventArgs e)
    {
      // Same steps as menuRecentFile1_Click, for the second slot.
      if (LastFile2 != "")
      {
        DialogResult dialogResult = DialogResult.Yes;
        if (!saveCurrentData(ref dialogResult) || dialogResult == DialogResult.Cancel)
          return;
        ClearErrors();
        strDocumentName = LastFile2;
        if (docLayout.OpenFileAndBuildLayout(LastFile2) == "")
          return;

        this.Text = "Электронная анкета Пример: " + Path.GetFileNameWithoutExtension(LastFile2);
        EnableDocEditing();

        docLayout.isDataDirty = false;
        RefreshSignedPanel();
      }
    }

    private void listViewErrors_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Selections made by the error routines happen while bValidateOnNavigate is false and are
      // ignored here. A change that leaves no row selected does nothing.
      if (!docLayout.bValidateOnNavigate)
        return;

      if (listViewErrors.SelectedItems.Count > 0)
        GoToError(listViewErrors.SelectedItems[0].Index);
    }

    private void menuPasteFromExcel_Click(object sender, EventArgs e)
    {
      CopyTableFromExcel();
    }

    /// <summary>
    /// Свойства шаблона текущего документа
    /// </summary>
    private void menuDocProperties_Click(object sender, EventArgs e)
    {
      if (docLayout == null)
        return;

      // Shows the template's name, version and release date as held by docLayout.
      string strMessage = "Имя шаблона \t" + docLayout.TemplateName
        + "\nВерсия шаблона\t" + docLayout.TemplateVersion + "\nДата выпуска \t"
        + docLayout.TemplateDateCreated;

      MessageBox.Show(this, strMessage,
                      "Параметры шаблона документа", MessageBoxButtons.OK, MessageBoxIcon.Information
                     );
    }

    /// <summary>
    /// Печать всего документа
    /// </summary>
    private void menuPrintAll_Click(object sender, EventArgs e)
    {
      // Prints the whole document when the layout has a data source.
      SmclSequenceNode rootNode = null;

      if (docLayout.GetLayout().DataSource != null)
      {
        rootNode = docLayout.GetLayout().DataSource;
        PrintDocument(rootNode);
      }
    }

    /// <summary>
    /// Печать текущего раздела
    /// </summary>
    private void menuPrintPartition_Click(object sender, EventArgs e)
    {
      SmclSequenceNode rootNode = null;

      // Prints the section on screen; the visible form must be an SmclVerticalLayout.
      if (((SmclVerticalLayout)docLayout.visiblePanel.currentForm).DataSource != null)
      {
        rootNode = (SmclSequenceNode)(((SmclVerticalLayout)docLayout.visiblePanel.currentForm).DataSource);
        PrintDocument(rootNode);
      }
    }

    private void menuHideEmptyNodes_Click(object sender, EventArgs e)
    {
      // The three print-mode items act as a radio group: each click stores its mode as PrintMode
      // and leaves only its own item checked.
      SetRegKey("PrintMode", "HideEmptyNodes");
      menuHideEmptyNodes.Checked = true;
      menuHideEmptyElements.Checked = false;
      menuPrintAllInfo.Checked = false;
    }

    private void menuHideEmptyElements_Click(object sender, EventArgs e)
    {
      SetRegKey("PrintMode", "HideEmptyElements");
      menuHideEmptyNodes.Checked = false;
      menuHideEmptyElements.Checked = true;
      menuPrintAllInfo.Checked = false;
    }

    private void menuPrintAllInfo_Click(object sender, EventArgs e)
    {
      SetRegKey("PrintMode", "PrintAll");
      menuHideEmptyNodes.Checked = false;
      menuHideEmptyElements.Checked = false;
      menuPrintAllInfo.Checked = true;
    }

    /// <summary>
    /// Установить режим печати
    /// </summary>
    private void SetPrintModeMenu()
    {

      // PrintMode defaults to "PrintAll". The three switches are compared with the exact text
      // "True", which is what bool.ToString writes from the toggle handlers.
      string strPrintMode = GetRegKey("PrintMode", "PrintAll");
      menuPrintAllInfo.Checked = strPrintMode == "PrintAll";
      menuHideEmptyElements.Checked = strPrintMode == "HideEmptyElements";
      menuHideEmptyNodes.Checked = strPrintMode == "HideEmptyNodes";

      strPrintMode = GetRegKey("Hyphenate", "True");
      menuHyphenate.Checked = strPrintMode == "True";

      strPrintMode = GetRegKey("FixedTabLayout", "False");
      menuFixedTabLayout.Checked = strPrintMode == "True";

      strPrintMode = GetRegKey("EditableHTML", "False");
      menuEditableHTML.Checked = strPrintMode == "True";
    }

    /// <summary>
    /// Режим печати
    /// </summary>
    public OmittedNodesExclusionBoundary NodesExclusionMode()
    {
      //- скрывать разделы, которые не содержат обязательных элементов
      if (menuHideEmptyElements.Checked)
        return OmittedNodesExclusionBoundary.AnyNode;

      //- скрывать разделы
      if (menuHideEmptyNodes.Checked)
        return OmittedNodesExclusionBoundary.SequenceNode;

      //- печатать все без исключения
      if (menuPrintAllInfo.Checked)
        return OmittedNodesExclusionBoundary.ExcludeNone;

      // With no print-mode item checked, for example when PrintMode holds an unknown value, the
      // result matches "hide empty elements".
      return OmittedNodesExclusionBoundary.AnyNode;
    }

    /// <summary>
    /// Экспорт текущего документа в формат RTF
    /// </summary>
    private void menuExportRTFWholeDoc_Click(object sender, EventArgs e)
    {
      // The wait cursor covers the whole export, including the dialogs.
      Cursor.Current = Cursors.WaitCursor;
      ExportToRTF(false);
      Cursor.Current = Cursors.Default;
    }

    /// <summary>
    /// Экспорт текущего раздела
    /// </summary>
    private void menuExportRTFCurrentNode_Click(object sender, EventArgs e)
    {
      Cursor.Current = Cursors.WaitCursor;
      ExportToRTF(true);
      Cursor.Current = Cursors.Default;
    }

    /// <summary>
    /// Экспорт всего документа
    /// </summary>
    private void menuExportHTMLWholeDoc_Click(object sender, EventArgs e)
    {
      Cursor.Current = Cursors.WaitCursor;
      ExportHTML(false);
      Cursor.Current = Cursors.Default;
    }

    /// <summary>
    /// Экспорт текущего раздела
    /// </summary>
    private void menuExportHTMLCurrentNode_Click(object sender, EventArgs e)
    {
      Cursor.Current = Cursors.WaitCursor;
      ExportHTML(true);
      Cursor.Current = Cursors.Default;
    }

    public void LogMessage(string MsgText)
    {

    }

    /// <summary>
    /// Фиксированная разметка таблиц
    /// </summary>
    private void menuFixedTabLayout_Click(object sender, EventArgs e)
    {
      // Each print option toggles its item and stores "True" or "False"; the converter reads the
      // item at the next print or export.
      menuFixedTabLayout.Checked = !menuFixedTabLayout.Checked;
      SetRegKey("FixedTabLayout", menuFixedTabLayout.Checked.ToString());
    }

    /// <summary>
    /// Вставлять переносы
    /// </summary>
    private void menuHyphenate_Click(object sender, EventArgs e)
    {
      menuHyphenate.Checked = !menuHyphenate.Checked;
      SetRegKey("Hyphenate", menuHyphenate.Checked.ToString());
    }

    /// <summary>
    /// редактируемый HTML
    /// </summary>
    private void menuEditableHTML_Click(object sender, EventArgs e)
    {
      menuEditableHTML.Checked = !menuEditableHTML.Checked;
      SetRegKey("EditableHTML", menuEditableHTML.Checked.ToString());
    }
  }
}

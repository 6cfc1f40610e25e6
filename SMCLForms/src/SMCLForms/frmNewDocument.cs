/*
 * The dialog lists template names found on disk when it is built. Double-click and OK both hand
 * the selected name to the owner and close the dialog.
 */
namespace SMCLForms
{
  using System;
  using System.Drawing;
  using System.IO;
  using System.Windows.Forms;
  using SMCLForms.Constants;

  /// <summary>
  /// "New document" dialog: lists the templates in StartupPath\Samples (NAME_VERSION.xml). OK puts
  /// the chosen NAME_VERSION into the owner Form1's strNewDocTemplateName.
  /// </summary>
  public class frmNewDocument : System.Windows.Forms.Form
  {
    private System.Windows.Forms.ListBox listTemplates;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;

    public frmNewDocument()
    {
      listTemplates = new ListBox();
      listTemplates.SetBounds(8, 8, 276, 160);
      // A double-click takes the same path as OK, so it also needs a selected item.
      listTemplates.DoubleClick += new EventHandler(buttonOK_Click);

      string dir = Path.Combine(Application.StartupPath, ConstantDefinitions.TemplateDir);
      if (Directory.Exists(dir))
        foreach (string file in Directory.GetFiles(dir, "*_*.xml"))
          listTemplates.Items.Add(Path.GetFileNameWithoutExtension(file));
      if (listTemplates.Items.Count > 0)
        listTemplates.SelectedIndex = 0;

      buttonOK = new Button();
      buttonOK.Text = "OK";
      buttonOK.SetBounds(128, 176, 75, 23);
      // With no templates, OK is disabled and only Cancel closes the dialog.
      buttonOK.Enabled = listTemplates.Items.Count > 0;
      buttonOK.Click += new EventHandler(buttonOK_Click);

      buttonCancel = new Button();
      buttonCancel.Text = "Отмена";
      buttonCancel.SetBounds(209, 176, 75, 23);
      buttonCancel.DialogResult = DialogResult.Cancel;

      this.Text = "Новый документ";
      this.ClientSize = new Size(292, 207);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.AcceptButton = buttonOK;
      this.CancelButton = buttonCancel;
      this.Controls.AddRange(new Control[] { listTemplates, buttonOK, buttonCancel });
    }

    private void buttonOK_Click(object sender, EventArgs e)
    {
      if (listTemplates.SelectedItem == null)
        return;
      ((Form1)Owner).strNewDocTemplateName = (string)listTemplates.SelectedItem;
      // Setting DialogResult closes the modal dialog with OK.
      DialogResult = DialogResult.OK;
    }
  }
}

/*
 * The About box shows the program name, the product version and the SMCL version from
 * ConstantDefinitions, with a single OK button.
 */
namespace SMCLForms
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using SMCLForms.Constants;

  /// <summary>
  /// About box: the program's name, its version and the SMCL version.
  /// </summary>
  public class frmAbout : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Label labelText;
    private System.Windows.Forms.Button buttonOK;

    public frmAbout()
    {
      labelText = new Label();
      labelText.SetBounds(8, 8, 276, 60);
      labelText.Text = ConstantDefinitions.AppName + "\n\nВерсия " + ConstantDefinitions.ProductVersion +
        "\nВерсия SMCL " + ConstantDefinitions.SMCLVersion;

      buttonOK = new Button();
      buttonOK.Text = "OK";
      buttonOK.SetBounds(108, 76, 75, 23);
      buttonOK.DialogResult = DialogResult.OK;

      this.Text = "О программе";
      this.ClientSize = new Size(292, 107);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.AcceptButton = buttonOK;
      // OK is both the accept and the cancel button, so Enter and Esc both close the box with
      // DialogResult.OK.
      this.CancelButton = buttonOK;
      this.Controls.AddRange(new Control[] { labelText, buttonOK });
    }
  }
}

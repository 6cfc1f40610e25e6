using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Evnorio.Smcl;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.SOM;
using SMCLForms;
using Xunit;

namespace SMCLForms.Tests
{
	public class ProgramStartTests
	{
		[Fact]
		public void MainWindowOpensTheDocumentGivenOnTheCommandLine()
		{
			SmclDocument doc = new SmclDocument(SmclForm.Load(new SmclEnv(new SmclResolver(Path.GetFullPath("Samples")), null), "res://form/ANKETA_1"));
			((SmclSimpleNode)new SmclPath("ANKETA.LASTNAME").EvaluateRoot(doc)).Value = "Иванов";
			string file = Path.Combine(Path.GetTempPath(), "start-test.smc");
			doc.Save(file, false);

			using (Form1 form = new Form1(file))
			{
				form.Show();
				// the first tick of timerStart opens the file; it is run here rather than waited for
				typeof(Form1).GetMethod("timerStart_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
				Application.DoEvents();

				Assert.Contains(file, form.Text);
				Assert.Equal("Анкета", form.DocTreeView.Nodes[0].Text);
				Assert.True(form.DocTreeView.Nodes[0].Nodes.Count > 0);
				Assert.True(form.docLayout.visiblePanel.Controls.Count > 0);
				Assert.True(form.docLayout.visiblePanel.Visible);
			}
			File.Delete(file);
		}

		[Fact]
		public void NewDocumentDialogPicksATemplateForTheMainWindow()
		{
			using (Form1 form = new Form1())
			using (frmNewDocument dialog = new frmNewDocument())
			{
				form.Show();
				dialog.Show(form);
				ListBox list = (ListBox)dialog.Controls[0];
				Assert.True(list.Items.Contains("ANKETA_1"), Application.StartupPath + " " + Environment.CurrentDirectory + " " + list.Items.Count);
				list.SelectedItem = "ANKETA_1";
				((Button)dialog.AcceptButton).PerformClick();
				Assert.Equal(DialogResult.OK, dialog.DialogResult);

				form.BuildLayout(form.strNewDocTemplateName);
				Assert.Equal("Электронная Анкета Пример: Анкета", form.Text);
				Assert.True(form.docLayout.visiblePanel.Controls.Count > 0);
			}
		}
	}
}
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
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".smc");
			doc.Save(file, false);

			using (Form1 form = new Form1(file))
			{
				// under the test host Application.StartupPath is the host's folder, which has no Samples
				SmclEnv.Default.XmlResolver = new SmclResolver(Path.GetFullPath("Samples"));
				// an autosave left by another run would ask (modally) to be restored first
				form.docLayout.CleanAutoSave();
				form.Show();
				// the first tick of timerStart opens the file; it is run here rather than waited for
				typeof(Form1).GetMethod("timerStart_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
				Application.DoEvents();

				Assert.Contains(file, form.Text);
				Assert.Equal("Анкета", form.DocTreeView.Nodes[0].Text);
				Assert.True(form.DocTreeView.Nodes[0].Nodes.Count > 0);
				Assert.True(form.docLayout.visiblePanel.Controls.Count > 0);
				Assert.True(form.docLayout.visiblePanel.Visible);
				Assert.False(form.docLayout.isDataDirty);
			}
			File.Delete(file);
		}
	}
}
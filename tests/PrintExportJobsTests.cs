using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Evnorio.Smcl;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.SOM;
using Xunit;

namespace SMCLForms.Tests
{
	/// <summary>
	/// Print, print options, HTML and RTF export, debug output, form cache, help and about, each run from
	/// Form1's menu on a filled ANKETA_1 document. Settings the tests change are set back as found.
	/// </summary>
	public class PrintExportJobsTests : IDisposable
	{
		readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		readonly string file = Path.Combine(Path.GetTempPath(), "print-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".smc");
		readonly string mark = Guid.NewGuid().ToString("N");
		readonly Form1 form;

		// The document is opened as from the command line, under the culture Main sets.
		public PrintExportJobsTests()
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
			SmclDocument doc = new SmclDocument(SmclForm.Load(new SmclEnv(new SmclResolver(Path.GetFullPath("Samples")), null), "res://form/ANKETA_1"));
			foreach (string[] v in new[] { new[] { "LASTNAME", "Иванов" }, new[] { "FIRSTNAME", "Пётр" }, new[] { "IDDOC.PASSPORT.SERIES", "1234" }, new[] { "IDDOC.PASSPORT.NUMBER", "123456" }, new[] { "ADDRESS.POSTCODE", "300000" }, new[] { "ADDRESS.CITY", "Тула" }, new[] { "ADDRESS.STREET", mark } })
				((SmclSimpleNode)new SmclPath("ANKETA." + v[0]).EvaluateRoot(doc)).Value = v[1];
			doc.Save(file, false);
			form = new Form1(file);
			// under the test host Application.StartupPath is the host's folder, which has no Samples
			SmclEnv.Default.XmlResolver = new SmclResolver(Path.GetFullPath("Samples"));
			// autosave on navigation (another job) would leave a recovery prompt for the next start
			form.docLayout.bAutoSaveOnNavigate = false;
			form.Show();
			Invoke("timerStart_Tick");
		}

		public void Dispose()
		{
			form.Dispose();
			File.Delete(file);
			Thread.CurrentThread.CurrentCulture = culture;
		}

		void Invoke(string method)
		{
			typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
			Application.DoEvents();
		}

		MenuItem Menu(string name)
		{
			return (MenuItem)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		void Click(string menu)
		{
			Menu(menu).PerformClick();
			Application.DoEvents();
		}

		void GoToAddress()
		{
			form.DocTreeView.SelectedNode = form.DocTreeView.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Адрес места жительства");
			Application.DoEvents();
		}

		// Runs a print menu item; returns the page whose print preview the browser stand-in opened.
		string Print(string menu = "menuPrintAll")
		{
			TextWriter stdout = Console.Out;
			StringWriter w = new StringWriter();
			Console.SetOut(w);
			try { Click(menu); }
			finally { Console.SetOut(stdout); }
			string page = Regex.Match(w.ToString(), "^Print preview: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
			string html = File.ReadAllText(page);
			File.Delete(page);
			return html;
		}

		[Fact]
		public void PrintPreviewsTheWholeDocumentOrTheCurrentSectionLaidOutForPaper()
		{
			string page = Print();
			Assert.Contains("Иванов", page);
			Assert.Contains("Тула", page);
			Assert.Contains("Подпись ____", page);  // NOSHOW="screen"
			Assert.DoesNotContain("Поля без пометки", page);  // NOSHOW="paper"

			GoToAddress();
			page = Print("menuPrintPartition");
			Assert.Contains("Тула", page);
			Assert.DoesNotContain("Иванов", page);
		}

		// Pages printed with a toggled option on and off; clicked twice, the option is left as found.
		string[] OnOff(string menu)
		{
			string first = Print();
			Click(menu);
			string second = Print();
			Click(menu);
			return Menu(menu).Checked ? new[] { first, second } : new[] { second, first };
		}

		[Fact]
		public void PrintOptionsChangeTheHtml()
		{
			string mode = new[] { "menuHideEmptyNodes", "menuHideEmptyElements", "menuPrintAllInfo" }.Single(m => Menu(m).Checked);
			try
			{
				Click("menuPrintAllInfo");
				string[] p = OnOff("menuFixedTabLayout");
				Assert.Contains("table-layout: fixed", p[0]);
				Assert.Contains("table-layout: auto", p[1]);
				p = OnOff("menuHyphenate");  // titles in explicit tables
				Assert.Contains("О\u00ADр\u00ADг\u00ADа", p[0]);
				Assert.DoesNotContain("\u00AD", p[1]);
				p = OnOff("menuEditableHTML");
				Assert.Contains("<input type=\"text\" value=\"Иванов\" />", p[0]);
				Assert.DoesNotContain("<input", p[1]);

				string all = Print().Replace("\u00AD", "");
				Click("menuHideEmptyElements");
				string noElements = Print().Replace("\u00AD", "");
				Click("menuHideEmptyNodes");
				string noSections = Print().Replace("\u00AD", "");
				Assert.Equal("HideEmptyNodes", form.GetRegKey("PrintMode", ""));
				// an empty optional element, and a section of prohibited headings
				foreach (string title in new[] { "Отчество", "Годы работы" })
				{
					Assert.Contains(title, all);
					Assert.DoesNotContain(title, noElements);
				}
				Assert.Contains("Отчество", noSections);
				Assert.DoesNotContain("Годы работы", noSections);
			}
			finally { Click(mode); }
		}

		// Runs an export menu item, naming a new file in the save dialog; returns the file's text.
		string Export(string menu, string extension)
		{
			string path = Path.ChangeExtension(file, Guid.NewGuid().ToString("N") + extension);
			using (DialogDriver d = new DialogDriver(path))
			{
				Click(menu);
				Assert.Single(d.Seen);  // the save dialog only
			}
			string text = File.ReadAllText(path);
			File.Delete(path);
			return text;
		}

		[Fact]
		public void ExportHtmlWritesTheChosenFileWithValuesAndOptions()
		{
			Click("menuEditableHTML");
			try
			{
				string html = Export("menuExportHTMLWholeDoc", ".htm");
				Assert.Contains("Иванов", html);
				Assert.Equal(Menu("menuEditableHTML").Checked, html.Contains("<input type=\"text\" value=\"Иванов\""));
				GoToAddress();
				html = Export("menuExportHTMLCurrentNode", ".htm");
				Assert.Contains("Тула", html);
				Assert.DoesNotContain("Иванов", html);
			}
			finally { Click("menuEditableHTML"); }
		}

		static string Read(string path)
		{
			try { return File.ReadAllText(path); }
			catch (IOException) { return ""; }
		}

		[Fact]
		public void ExportRtfLeavesTheChosenRtfAndRemovesTheIntermediateHtml()
		{
			string rtf = Export("menuExportRTFWholeDoc", ".rtf");
			Assert.StartsWith("{\\rtf1", rtf);
			Assert.Contains(string.Concat("Иванов".Select(c => "\\u" + (int)c + "?")), rtf);
			Assert.Contains(mark, rtf);
			Assert.DoesNotContain(Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp"), f => Read(f).Contains(mark));
		}

		[Fact]
		public void DebugOutputDumpsFormAndDocumentIntoTheFolderBesideTheExecutableOnlyWhenOn()
		{
			string dir = Path.Combine(Application.StartupPath, "DebugOutput");
			string samples = Path.Combine(Application.StartupPath, "Samples");
			// the New dialog lists the templates beside the executable
			Directory.CreateDirectory(samples);
			File.Copy("Samples/ANKETA_1.xml", Path.Combine(samples, "ANKETA_1.xml"), true);
			if (Menu("menuDebugOut").Checked)
				Click("menuDebugOut");
			Action openAndNew = () =>
			{
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
				Click("menuClearFormCache");
				Invoke("timerStart_Tick");
				form.docLayout.isDataDirty = false;  // opening alone marks the document changed (left to the edit job)
				using (DialogDriver d = new DialogDriver("OK"))
				{
					Click("menuNewFile");
					Assert.Equal("Новый документ|ANKETA_1", string.Join(";", d.Seen));
				}
			};
			openAndNew();
			Assert.False(Directory.Exists(dir));

			Click("menuDebugOut");
			try
			{
				Assert.Equal("True", form.GetRegKey("DebugOutput", ""), StringComparer.OrdinalIgnoreCase);
				openAndNew();
				Assert.Equal(new[] { "doc", "doc-xsd.xsd", "form", "norm-form" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
				Assert.Contains("ANKETA", File.ReadAllText(Path.Combine(dir, "doc")));
			}
			finally
			{
				Click("menuDebugOut");
				Evnorio.Smcl.Debug.DebugOutput.Enabled = false;  // as the next New or Open would set it
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void ClearFormCacheDropsTheFormUntilTheNextOpenRebuildsIt()
		{
			UriCache cache = SmclEnv.Default.XmlResolver.UriCache;
			Uri norm = new Uri("res://form/ANKETA_1#norm"), xsd = new Uri("res://form/ANKETA_1#xsd");
			Click("menuClearFormCache");
			Assert.False(cache[norm].IsValid || cache[xsd].IsValid);
			Invoke("timerStart_Tick");
			Assert.True(cache[norm].IsValid && cache[xsd].IsValid);
			Assert.NotEmpty(form.DocTreeView.Nodes[0].Nodes);
		}

		[Fact]
		public void HelpOpensTheHelpFileBesideTheExecutableInTheViewer()
		{
			// the README's viewer script, with a stand-in for xchm that notes the file it is given
			string bin = Path.Combine(Path.GetTempPath(), "help-" + mark), seen = Path.Combine(bin, "seen");
			Directory.CreateDirectory(bin);
			File.WriteAllText(Path.Combine(bin, "xchm"), "#!/bin/sh\necho \"$1\" > " + seen + ".t && mv " + seen + ".t " + seen + "\n");
			Process.Start("chmod", "+x " + Path.Combine(bin, "xchm")).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH"), viewer = Environment.GetEnvironmentVariable("MONO_HELP_VIEWER");
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", Path.GetFullPath("../../../../stubs/chm-viewer"));
			try
			{
				Click("menuHelpContents");
				for (int i = 0; i < 100 && !File.Exists(seen); i++)
					Thread.Sleep(100);
				Assert.Equal(Path.Combine(Application.StartupPath, "SMCLForms.chm"), File.ReadAllText(seen).Trim());
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
				Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
				Directory.Delete(bin, true);
			}
			// the help file the build puts beside the program (here the test output) is a CHM
			byte[] chm = File.ReadAllBytes("SMCLForms.chm");
			Assert.Equal("ITSF", System.Text.Encoding.ASCII.GetString(chm, 0, 4));
		}

		[Fact]
		public void AboutShowsTheApplicationNameAndVersions()
		{
			using (DialogDriver d = new DialogDriver("OK"))
			{
				Click("menuAbout");
				string about = Assert.Single(d.Seen);
				Assert.Contains("Электронная анкета", about);
				Assert.Contains("Версия 1.15", about);
				Assert.Contains("Версия SMCL 3.9", about);
			}
		}
	}
}

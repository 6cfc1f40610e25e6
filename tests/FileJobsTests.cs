using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Evnorio.Smcl;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.GUI.Layout;
using Evnorio.Smcl.SOM;
using Microsoft.Win32;
using Xunit;

namespace SMCLForms.Tests
{
	/// <summary>
	/// The file jobs of the main window, each run from its menu item or toolbar button with its dialogs
	/// answered by DialogDriver.
	/// </summary>
	public class FileJobsTests : IDisposable
	{
		readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "filejobs-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Thread.CurrentThread.CurrentCulture = culture;
			// autosave (on by default) names its copies after the file prefix, here "filejobs" (taken from this
			// folder's name, before its dash); the program never deletes them
			foreach (string copy in Directory.GetFiles(Path.GetTempPath(), "filejobsAutoSave?.smcl"))
				File.Delete(copy);
			Settings().DeleteValue("AutoSaveFile", false);
			Directory.Delete(dir, true);
		}

		static RegistryKey Settings()
		{
			return Registry.CurrentUser.CreateSubKey(@"SOFTWARE\EVNORIO\Editor\1.0");
		}

		static T Field<T>(Form1 form, string name)
		{
			return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static void Click(Form1 form, string menuItem)
		{
			MenuItem item = Field<MenuItem>(form, menuItem);
			Assert.True(item.Enabled && item.Visible, menuItem);
			item.PerformClick();
			Application.DoEvents();
		}

		// toolbar buttons: 0 new, 1 open, 2 save
		static void Tool(Form1 form, int button)
		{
			ToolBar bar = Field<ToolBar>(form, "toolBarFiles");
			typeof(Form1).GetMethod("toolBarFiles_ButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(form, new object[] { bar, new ToolBarButtonClickEventArgs(bar.Buttons[button]) });
			Application.DoEvents();
		}

		static SmclSimpleNode Node(SmclNode doc, string path)
		{
			return (SmclSimpleNode)new SmclPath("ANKETA." + path).EvaluateRoot(doc);
		}

		static SmclNode Doc(Form1 form)
		{
			return form.docLayout.GetLayout().DataSource;
		}

		// a user types into the field of a node on the panel
		static void Type(Form1 form, string path, string text)
		{
			foreach (TableCell cell in form.docLayout.visiblePanel.SimpleControlTableCells)
				if (cell.SimpleNodeID == Node(Doc(form), path).ID)
					cell.InnerControl.Text = text;
			Application.DoEvents();
		}

		// the required fields of ANKETA_1 (one child: a new document has one CHILD item)
		static void Fill(SmclNode doc, string lastName)
		{
			object[] values = { "LASTNAME", lastName, "FIRSTNAME", "Иван", "BIRTHDATE", new DateTime(1980, 5, 1),
				"IDDOC.PASSPORT.SERIES", "4500", "IDDOC.PASSPORT.NUMBER", "123456", "IDDOC.PASSPORT.ISSUED", new DateTime(2000, 5, 1),
				"ADDRESS.POSTCODE", "101000", "ADDRESS.CITY", "Москва", "ADDRESS.STREET", "Тверская, 1", "WORK.ORG", "Завод",
				"WORK.YEARFROM", 2000, "WORKTOTAL.TOTAL", 5, "FILLDATE", new DateTime(2024, 2, 1),
				"CHILD.CHILD.LASTNAME", "Иванова", "CHILD.CHILD.FIRSTNAME", "Анна", "CHILD.CHILD.BIRTHDATE", new DateTime(2010, 2, 1), "CHILD.CHILD.SEX", 2 };
			for (int i = 0; i < values.Length; i += 2)
				Node(doc, (string)values[i]).Value = (IComparable)values[i + 1];
		}

		// a filled document written by the library (after StartProgram, which sets the template folder)
		string Saved(string name, string lastName)
		{
			SmclDocument doc = new SmclDocument(SmclForm.Load("res://form/ANKETA_1"));
			Fill(doc, lastName);
			doc.Save(Path.Combine(dir, name), true);
			return Path.Combine(dir, name);
		}

		[Fact]
		public void NewBuildsAnEmptyDocumentFromTheChosenTemplate()
		{
			using (Form1 form = DialogDriver.StartProgram())
			using (DialogDriver dialogs = new DialogDriver("OK"))
			{
				// the wheel over the window before any document scrolls nothing
				typeof(Form1).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120) });
				Tool(form, 0);
				Assert.Contains("ANKETA_1", Assert.Single(dialogs.Seen));
				Assert.EndsWith(": Анкета", form.Text);
				Assert.Equal("Анкета", form.DocTreeView.Nodes[0].Text);
				Assert.NotEmpty(form.DocTreeView.Nodes[0].Nodes);
				Assert.NotEmpty(form.docLayout.visiblePanel.Controls);
				Assert.Null(Node(Doc(form), "LASTNAME").Value);
				Assert.True(Field<MenuItem>(form, "menuSaveFile").Enabled);
			}
		}

		[Fact]
		public void SaveChecksFirstAndAfterNewGoesThroughSaveAs()
		{
			string file = Path.Combine(dir, "new.smc"), copy = Path.Combine(dir, "copy.smc");
			using (Form1 form = DialogDriver.StartProgram())
			using (DialogDriver dialogs = new DialogDriver("OK", "Yes", "Cancel", file, copy, "OK", "OK"))
			{
				Click(form, "menuNewFile");
				Fill(Doc(form), "Петров");
				form.docLayout.RebuildCurrentLayout();
				// Yes to the save prompt of New, then a cancelled Save As: New stops and the typed name stays
				Type(form, "LASTNAME", "Иванов");
				Click(form, "menuNewFile");
				Assert.Equal("Save As|", dialogs.Seen[2]);
				Assert.Equal("Иванов", Node(Doc(form), "LASTNAME").Value);
				Tool(form, 2);
				Assert.StartsWith("Save As|", dialogs.Seen[3]);
				Click(form, "menuSaveFileAs");
				Assert.Equal(copy, form.strDocumentName);
				Assert.False(form.docLayout.isDataDirty);
				// an emptied required field blocks the save and is shown
				Type(form, "LASTNAME", "");
				Tool(form, 2);
				Assert.Contains("\"Фамилия\"", dialogs.Seen[5]);
				Assert.Equal(7, dialogs.Seen.Count);
			}
			Assert.True(File.Exists(file));
			SmclDocument loaded = SmclDocument.Load(copy);
			Assert.Equal("Иванов", Node(loaded, "LASTNAME").Value);
			Assert.Equal("Тверская, 1", Node(loaded, "ADDRESS.STREET").Value);
			Assert.Equal(new DateTime(2010, 2, 1), Node(loaded, "CHILD.CHILD.BIRTHDATE").Value);
		}

		[Fact]
		public void OpenShowsASavedDocumentAndRefusesAnOtherFile()
		{
			string bad = Path.Combine(dir, "bad.smc");
			File.WriteAllText(bad, "not a document");
			using (Form1 form = DialogDriver.StartProgram())
			using (DialogDriver dialogs = new DialogDriver(Path.Combine(dir, "open.smc"), bad, "OK"))
			{
				Saved("open.smc", "Иванов");
				Click(form, "menuOpenFile");
				Assert.Equal("Иванов", Node(Doc(form), "LASTNAME").Value);
				Assert.EndsWith(": open", form.Text);
				Assert.Equal("Анкета", form.DocTreeView.Nodes[0].Text);
				Assert.NotEmpty(form.docLayout.visiblePanel.Controls);
				Assert.Equal(dir, form.GetRegKey("LastDir", ""));
				Tool(form, 1);
				Assert.StartsWith("Ошибка|Обнаружена ошибка при загрузке документа", dialogs.Seen[2]);
				Assert.False(Field<MenuItem>(form, "menuSaveFile").Enabled);
			}
		}

		[Fact]
		public void RecentFilesKeepTheLastTwoDocumentsAndOpenThem()
		{
			string first = Path.Combine(dir, "first.smc"), second = Path.Combine(dir, "second.smc");
			using (Form1 form = DialogDriver.StartProgram())
			using (DialogDriver dialogs = new DialogDriver(first, second, "No", "OK"))
			{
				Saved("first.smc", "Петров");
				Saved("second.smc", "Сидоров");
				Click(form, "menuOpenFile");
				Tool(form, 1);
				Click(form, "menuRecentFile2");
				Assert.Equal("Петров", Node(Doc(form), "LASTNAME").Value);
				// saving the document of the second slot leaves the list as it is
				Click(form, "menuSaveFile");
				Assert.Equal(second, form.GetRegKey("LastFile1", ""));
				Assert.Equal(first, form.GetRegKey("LastFile2", ""));
				Assert.Equal(first, form.LastFile2);
				Assert.Equal(second, Field<MenuItem>(form, "menuRecentFile1").Text);
				// a changed document is offered for saving first; a recent file gone since does not open
				Type(form, "LASTNAME", "Козлов");
				File.Delete(second);
				Click(form, "menuRecentFile1");
				Assert.Equal("|Сохранить изменения?", dialogs.Seen[2]);
				Assert.False(Field<MenuItem>(form, "menuSaveFile").Enabled);
				Assert.Equal(4, dialogs.Seen.Count);
			}
		}

		[Fact]
		public void PropertiesShowTheTemplateNameVersionAndDate()
		{
			using (Form1 form = DialogDriver.StartProgram())
			using (DialogDriver dialogs = new DialogDriver("OK", "OK"))
			{
				Click(form, "menuNewFile");
				Click(form, "menuDocProperties");
				Assert.Equal("Параметры шаблона документа|Имя шаблона \tANKETA\nВерсия шаблона\t1\nДата выпуска \t15.01.2024 0:00:00", dialogs.Seen[1]);
			}
		}

		[Fact]
		public void AutosaveOnNavigationIsOfferedAtTheNextStart()
		{
			string copy;
			Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\EVNORIO\Editor\1.0", false);
			using (Form1 form = DialogDriver.StartProgram())
			using (new DialogDriver(Path.Combine(dir, "auto.smc")))
			{
				Saved("auto.smc", "Иванов");
				// autosave is on by default; each click turns it over, under the name the setting is read by
				foreach (bool on in new[] { false, true, false, true })
				{
					Click(form, "menuAutoSave");
					Assert.Equal(on, Field<MenuItem>(form, "menuAutoSave").Checked);
					Assert.Equal(on.ToString().ToUpper(), Settings().GetValue("AutoSave").ToString().ToUpper());
				}
				Click(form, "menuOpenFile");
				form.DocTreeView.SelectedNode = form.DocTreeView.Nodes[0].Nodes[0];
				Application.DoEvents();
				copy = (string)Settings().GetValue("AutoSaveFile");
				Assert.True(File.Exists(copy));
			}
			// the program ended without saving; at the next start the copy is offered and opened
			using (DialogDriver dialogs = new DialogDriver("Yes"))
			using (Form1 form = new Form1())
			{
				form.Show();
				typeof(Form1).GetMethod("timerStart_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
				Assert.Contains("Возвратиться к резервной копии?", Assert.Single(dialogs.Seen));
				Assert.Equal("Иванов", Node(Doc(form), "LASTNAME").Value);
				// the recovered document is saved in Documents beside the program, under its name
				string documents = Path.Combine(Application.StartupPath, "Documents");
				Click(form, "menuSaveFile");
				Assert.Equal("Иванов", Node(SmclDocument.Load(Path.Combine(documents, "filejobs.smc")), "LASTNAME").Value);
				Directory.Delete(documents, true);
			}
		}

		[Fact]
		public void SaveChangesPromptAndExit()
		{
			string file = Path.Combine(dir, "prompt.smc");
			using (Form1 form = DialogDriver.StartProgram())
			{
				using (DialogDriver dialogs = new DialogDriver(file, "Cancel", "Cancel", "Yes", "Cancel", "No"))
				{
					Saved("prompt.smc", "Иванов");
					Click(form, "menuOpenFile");
					Type(form, "LASTNAME", "Петров");
					// Cancel stays: New and closing the window
					Tool(form, 0);
					form.Close();
					Assert.True(form.Visible && form.docLayout.isDataDirty);
					// Yes saves, then Open goes on to its (cancelled) file dialog
					Click(form, "menuOpenFile");
					Assert.Equal("Петров", Node(SmclDocument.Load(file), "LASTNAME").Value);
					// No discards, and Exit ends the program
					Type(form, "LASTNAME", "Сидоров");
					Click(form, "menuExit");
					Assert.Equal(new[] { "Open|", "|Сохранить изменения?", "|Сохранить изменения?", "|Сохранить изменения?", "Open|", "|Сохранить изменения?" }, dialogs.Seen);
					Assert.True(form.IsDisposed);
					Assert.Equal("Петров", Node(SmclDocument.Load(file), "LASTNAME").Value);
				}
				// the quit message Application.Exit posts is taken here, not by a later modal loop
				Application.DoEvents();
			}
		}
	}
}

/*
 * End-to-end tests of Form1 that act as a user would. Run opens a new ANKETA_1 under the ru-RU
 * culture with the start-up timer off. DialogDriver answers each dialog with the next given answer
 * and records it in Seen, which the asserts compare as caption|text strings. Clicks are sent as
 * OnMouseDown to the visible panel, toolbar buttons are pressed by position, and menus are walked
 * by their text. Protected handlers and private fields are reached through reflection, and
 * DoEvents runs the queued messages after each step.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.GUI.Controls;
using Evnorio.Smcl.GUI.Layout;
using SMCLForms;
using Xunit;

namespace SMCLForms.Tests
{
	/// <summary>
	/// Issue 8: navigate, edit, rows, clipboard, spreadsheet paste, check and view on a new ANKETA_1 document,
	/// driven as a user drives Form1: panel clicks, tree selection, toolbar buttons and menus.
	/// </summary>
	public class EditJobsTests
	{
		/// <summary>
		/// Reflection needs the non-public flag to reach private fields such as timerStart and
		/// protected handlers such as OnMouseDown.
		/// </summary>
		const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
		Form1 form;
		DialogDriver dialogs;

		/// <summary>A new ANKETA_1 document in the main window, under the culture Main sets.</summary>
		void Run(Action body, params string[] answers)
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Dates such as 31.02.2000, commas as the decimal sign, and the expected string of
			// values all rely on the ru-RU culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
			using (dialogs = new DialogDriver(answers))
			using (form = new Form1())
				try
				{
					// the start-up tick (autosave recovery, command-line file) is not part of these jobs
					((System.Windows.Forms.Timer)typeof(Form1).GetField("timerStart", Any).GetValue(form)).Enabled = false;
					// The window has to be shown before the layout is built and the panels receive
					// clicks.
					form.Show();
					form.BuildLayout("ANKETA_1");
					Application.DoEvents();
					body();
				}
				finally
				{
					// The dirty flag is cleared before the using block disposes the form, whatever
					// the body changed.
					form.docLayout.isDataDirty = false;
					Thread.CurrentThread.CurrentCulture = culture;
				}
		}

		/// <summary>
		/// The visible panel changes with each navigation, so it is read again on every use.
		/// </summary>
		DocPanel Panel { get { return form.docLayout.visiblePanel; } }
		/// <summary>
		/// This gives the path of the shown section, such as ANKETA or ANKETA.ADDRESS.
		/// </summary>
		string Shown { get { return Panel.currentForm.DataSource.ToString(); } }
		TreeView Tree { get { return form.DocTreeView; } }

		TableCell Cell(string name, int nth = 0)
		{
			// nth counts the matching cells in panel order, with 0 for the first. Null when fewer
			// cells match lets tests check that a field or a row is gone.
			foreach (TableCell c in Panel.SimpleControlTableCells)
				if (c.SimpleNode.NodeType.Name == name && nth-- == 0)
					return c;
			return null;
		}

		static object Call(object o, Type t, string method, params object[] args)
		{
			return t.GetMethod(method, Any).Invoke(o, args);
		}

		/// <summary>A mouse click in the middle of a cell of the panel.</summary>
		void Click(TableCell c)
		{
			// The centre of the cell is turned into panel coordinates, so the panel handles the
			// click as a real mouse press on that cell.
			Point p = (Point)Call(c, typeof(TableCell), "GetAbsolutePosition", new Point(c.Width / 2, c.Height / 2));
			Call(Panel, typeof(Control), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
			Application.DoEvents();
		}

		/// <summary>Clicks the field, types the text and clicks the next field, which leaves the first.</summary>
		void Type(string name, string text, string next)
		{
			Click(Cell(name));
			Cell(name).InnerControl.Text = text;
			// Clicking another field makes the first one lose focus. That is when its value is
			// checked and stored, and when any error dialog appears in Seen.
			Click(Cell(next));
		}

		ToolBar Bar
		{
			get
			{
				foreach (Control c in form.Controls)
					if (c is ToolBar)
						return (ToolBar)c;
				return null;
			}
		}

		void Button(int i)
		{
			// Buttons are pressed by position. The asserts below use 4 to 7 for the clipboard, 9
			// and 10 to insert and delete rows, 13 and 14 to walk errors, and 16 and 17 to paste
			// from a spreadsheet.
			Call(Bar, typeof(ToolBar), "OnButtonClick", new ToolBarButtonClickEventArgs(Bar.Buttons[i]));
			Application.DoEvents();
		}

		MenuItem Menu(params string[] path)
		{
			// Each text in path moves one level down, into the first item with that text.
			Menu m = form.Menu;
			foreach (string text in path)
				foreach (MenuItem i in m.MenuItems)
					if (i.Text == text)
					{
						m = i;
						break;
					}
			return (MenuItem)m;
		}

		void Select(TreeNode n)
		{
			// Setting SelectedNode runs the form's tree selection handling, which may refuse to
			// leave the current section.
			Tree.SelectedNode = n;
			Application.DoEvents();
		}

		string LinkText(TableCell c)
		{
			// Link cells show their text through the private objInactive control, so that
			// control's text is what the summary shows.
			return ((CellControl)typeof(TableCell).GetField("objInactive", Any).GetValue(c)).Text;
		}

		/// <summary>Fills the required fields the main form checks before it is left.</summary>
		void FillMain()
		{
			// The last two fields are set without leaving them. The form checks them when the
			// section is left.
			Type("LASTNAME", "Иванов", "FIRSTNAME");
			Type("FIRSTNAME", "Иван", "LASTNAME");
			Cell("SERIES").InnerControl.Text = "1234";
			Cell("NUMBER").InnerControl.Text = "567890";
		}

		[Fact]
		public void TreeAndSummaryLinksShowTheirSectionAndAWrongFieldBlocksLeaving()
		{
			Run(() =>
			{
				// With LASTNAME empty, leaving the main form is refused: the tree stays on its
				// root and one error dialog is recorded.
				Select(Tree.Nodes[0].Nodes[0]);
				Assert.Equal("ANKETA", Shown);
				Assert.Same(Tree.Nodes[0], Tree.SelectedNode);
				Assert.Contains("Ошибка|Элемент \"Фамилия\"должен быть заполнен.\nНеобходимо заполнить форму корректно\nперед тем", dialogs.Seen[0]);

				FillMain();
				Select(Tree.Nodes[0].Nodes[0]);
				Assert.Equal("ANKETA.ADDRESS", Shown);
				Cell("POSTCODE").InnerControl.Text = "123456";
				Select(Tree.Nodes[0]);
				// Values typed before the section was left are still there when the section is
				// shown again.
				Assert.Equal("Иванов", Cell("LASTNAME").InnerControl.Text);
				// The second summary link leads to the CHILD row and selects its tree node.
				Click((TableCell)Panel.HyperLinkCells[1]);
				Assert.Equal("ANKETA.CHILD.CHILD", Shown);
				Assert.Same(Tree.Nodes[0].Nodes[1], Tree.SelectedNode);
				Assert.Single(dialogs.Seen);
			});
		}

		[Fact]
		public void FieldsOfEveryKindRefuseAWrongValueOnLeavingAndStoreARightOne()
		{
			Run(() =>
			{
				Assert.False(form.docLayout.isDataDirty);
				Assert.Null(Cell("RECIPIENT")); // read-only: shown as text, no field
				// Each wrong value brings exactly one dialog when its field is left. Leaving INN
				// empty brings none, while SERIES, once entered and left empty, is reported.
				Type("LASTNAME", "", "MIDDLENAME");
				Type("BIRTHDATE", "31.02.2000", "MIDDLENAME");
				Type("YEARFROM", "1800", "YEARTO");
				Type("TOTAL", "90", "SALARY");
				Click(Cell("SERIES"));
				Click(Cell("INN"));
				Click(Cell("MIDDLENAME"));
				Assert.Equal(new[] {
					"|Элeмент \"Фамилия\" должен быть заполнен",
					"|Элeмент \"Дата рождения\"  заполнен неправильно",
					"|Элeмент \"С\"  заполнен неправильно:Значение элемента вне допустимого диапазона",
					"|Элeмент \"Стаж\"  заполнен неправильно:Значение элемента вне допустимого диапазона",
					"|Элeмент \"Серия\" должен быть заполнен" }, dialogs.Seen);

				Type("BIRTHDATE", "15.03.1980", "MIDDLENAME");
				Type("YEARFROM", "2001", "YEARTO");
				Type("TOTAL", "12,5", "MIDDLENAME");
				// Three decimals are cut to two: 1234,567 is stored as 1234,56, as the values
				// string below shows.
				Type("SALARY", "1234,567", "MIDDLENAME");
				KeyPressEventArgs latin = new KeyPressEventArgs('Q'), digit = new KeyPressEventArgs('7');
				Call(Cell("LASTNAME").InnerControl, typeof(TextStrBox), "OnKeyPress", latin); // alphabet $$RUS+-
				Call(Cell("INN").InnerControl.Controls[0], typeof(TextMaskedStrBox), "OnKeyPress", digit); // mask 0...
				// The Latin Q is refused by LASTNAME's alphabet (Handled is true), and the digit
				// is let through by INN's mask.
				Assert.True(latin.Handled);
				Assert.False(digit.Handled);
				Assert.Equal(40, ((TextBox)Cell("LASTNAME").InnerControl).MaxLength);
				// OnClick toggles MARRIED to True. CONSENT is unchecked directly.
				Call(Cell("MARRIED").InnerControl, typeof(CheckBox), "OnClick", EventArgs.Empty);
				((CheckBox)Cell("CONSENT").InnerControl).Checked = false;
				Click(Cell("SEX"));
				((ComboBox)Cell("SEX").InnerControl).SelectedIndex = 1;
				// The choice counts only once it is committed. Index 1 stores the value 2.
				Call(Cell("SEX").InnerControl, typeof(ComboBox), "OnSelectionChangeCommitted", EventArgs.Empty);
				Assert.Equal(5, dialogs.Seen.Count);
				string values = "";
				foreach (string n in new[] { "BIRTHDATE", "YEARFROM", "TOTAL", "SALARY", "MARRIED", "CONSENT", "SEX", "INN" })
					values += Cell(n).SimpleNode.Value + ";";
				// The values are joined with semicolons, and INN is still empty. The date and the
				// decimals are written in the ru-RU format.
				Assert.Equal("15.03.1980 0:00:00;2001;12,5;1234,56;True;False;2;;", values);
				Assert.True(form.docLayout.isDataDirty);

				// a child's fields name its row in the tree and in the summary of the main form
				Type("LASTNAME", "Иванов", "FIRSTNAME");
				Cell("FIRSTNAME").InnerControl.Text = "Иван";
				Cell("SERIES").InnerControl.Text = "1234";
				Cell("NUMBER").InnerControl.Text = "567890";
				Click((TableCell)Panel.HyperLinkCells[1]);
				Type("LASTNAME", "Петров", "FIRSTNAME");
				Type("FIRSTNAME", "Пётр", "LASTNAME");
				// The tree row of a child is named after its name fields and ends with a space.
				Assert.Equal("Петров Пётр ", Tree.Nodes[0].Nodes[1].Text);
				Click(Cell("SEX"));
				((ComboBox)Cell("SEX").InnerControl).SelectedIndex = 2;
				Call(Cell("SEX").InnerControl, typeof(ComboBox), "OnSelectionChangeCommitted", EventArgs.Empty);
				Type("BIRTHDATE", "01.02.2010", "LASTNAME");
				Select(Tree.Nodes[0]);
				// The summary links for the child show its name and its birth date.
				Assert.Equal("Петров Пётр", LinkText((TableCell)Panel.HyperLinkCells[1]));
				Assert.Equal("01.02.2010", LinkText((TableCell)Panel.HyperLinkCells[2]));
				Assert.Equal(5, dialogs.Seen.Count);
			});
		}

		[Fact]
		public void RowsAreInsertedAndDeletedWithTheToolbarDownToTheFloor()
		{
			Run(() =>
			{
				FillMain();
				Click((TableCell)Panel.RowSelectors[1]); // the CHILD row of the summary
				// Inserting adds a second CHILD row, so the summary has three row selectors and
				// the tree three sections.
				Button(9);
				Assert.Equal(3, Panel.RowSelectors.Count);
				Assert.Equal(3, Tree.Nodes[0].Nodes.Count);

				Click((TableCell)Panel.RowSelectors[0]); // the WORK row
				// With a single WORK row, inserting is allowed and deleting is not, because the
				// table cannot go below one row.
				Assert.True(Bar.Buttons[9].Enabled);
				Assert.False(Bar.Buttons[10].Enabled);
				Button(9);
				// The new row's first field takes the focus.
				Assert.Same(Cell("ORG", 1), Panel.FocusedCell);
				Assert.True(Cell("ORG", 1).isFocused());
				Panel.FocusedCell.InnerControl.Text = "Завод";

				Click((TableCell)Panel.RowSelectors[1]);
				Assert.True(Bar.Buttons[10].Enabled);
				// Deleting the second row moves the focus back to the first row's ORG.
				Button(10);
				Assert.Null(Cell("ORG", 1));
				Assert.True(Cell("ORG").isFocused());
				Click((TableCell)Panel.RowSelectors[0]);
				Assert.False(Bar.Buttons[10].Enabled);
				Assert.Empty(dialogs.Seen);
			});
		}

		[Fact]
		public void ClipboardCommandsActOnTheFocusedField()
		{
			Run(() =>
			{
				Click(Cell("LASTNAME"));
				TextBox box = (TextBox)Cell("LASTNAME").InnerControl;
				box.Text = "Иванов";
				// Cut is enabled on the menu and on button 7 only while a field with text has the
				// focus.
				Assert.True(Menu("Редактировать", "Вырезать").Enabled && Bar.Buttons[7].Enabled);
				Menu("Редактировать", "Копировать").PerformClick();
				Assert.Equal("Иванов", Clipboard.GetText());
				Menu("Редактировать", "Удалить").PerformClick();
				Assert.Equal("", box.Text);
				Menu("Редактировать", "Вставить").PerformClick();
				Assert.Equal("Иванов", box.Text);
				Menu("Редактировать", "Вырезать").PerformClick();
				Assert.Equal("", box.Text);
				box.Text = "Петров";
				// As the asserts show, 5 and then 4 leave the box empty, 6 brings Петров back from
				// the clipboard, and 7 empties the box while the clipboard keeps Петров.
				Button(5);
				Button(4);
				Assert.Equal("", box.Text);
				Button(6);
				Assert.Equal("Петров", box.Text);
				Button(7);
				Assert.Equal("", box.Text);
				Assert.Equal("Петров", Clipboard.GetText());
			});
		}

		static void Excel(string tsv)
		{
			DataObject data = new DataObject();
			data.SetData(DataFormats.UnicodeText, tsv);
			// Tab-separated text plus a minimal DIF header makes the clipboard look like cells
			// copied from a spreadsheet.
			data.SetData(DataFormats.Dif, "TABLE\r\n0,1\r\n\"\"\r\n");
			// True keeps the data on the clipboard after the data object is released.
			Clipboard.SetDataObject(data, true);
		}

		[Fact]
		public void SpreadsheetCellsArePastedFromTheFocusedCellAndInsertRowsAddsRowsFirst()
		{
			Run(() =>
			{
				Click(Cell("ORG"));
				// One line of three cells fills ORG, YEARFROM and YEARTO, starting from the
				// focused cell.
				Excel("Завод\t1990\t2000\r\n");
				Menu("Редактировать", "Вставить из Excel").PerformClick();
				Assert.Equal("Завод 1990 2000", Cell("ORG").SimpleNode.Value + " " + Cell("YEARFROM").SimpleNode.Value + " " + Cell("YEARTO").SimpleNode.Value);

				Click(Cell("YEARFROM"));
				Excel("1991\r\n");
				// Button 17 pastes a single value into the focused cell. It is stored as the long
				// 1991.
				Button(17);
				Assert.Equal(1991L, Cell("YEARFROM").SimpleNode.Value);

				Click(Cell("ORG"));
				Click((TableCell)Panel.RowSelectors[0]);
				Excel("Школа\t1980\t1985\r\nИнститут\t1985\t1990\r\nБанк\t2000\t\r\n");
				// Three lines but only one row: the form asks first, the "Yes" answer adds the two
				// missing rows, and all three rows are then written over, old row included.
				Button(16);
				Assert.Equal(new[] { "|Вставить в таблицу новыe строки с данными из Excel (3 ) ?" }, dialogs.Seen);
				string rows = "";
				for (int i = 0; Cell("ORG", i) != null; i++)
					rows += Cell("ORG", i).SimpleNode.Value + " " + Cell("YEARFROM", i).SimpleNode.Value + " " + Cell("YEARTO", i).SimpleNode.Value + ";";
				// The empty last cell of the third line leaves its YEARTO empty.
				Assert.Equal("Школа 1980 1985;Институт 1985 1990;Банк 2000 ;", rows);
			}, "Yes");
		}

		[Fact]
		public void CheckListsEmptyRequiredFieldsAndWalksThem()
		{
			Run(() =>
			{
				Type("LASTNAME", "Иванов", "FIRSTNAME");
				Cell("FIRSTNAME").InnerControl.Text = "Иван";
				// The check dialog counts 15 errors, the error list below gets one item for each,
				// and the focus goes to the first one, BIRTHDATE.
				Menu("Проверить", "Проверить документ").PerformClick();
				ListView list = (ListView)typeof(Form1).GetField("listViewErrors", Any).GetValue(form);
				Assert.Equal("Контроль корректности заполнения|В документе обнаружено ошибок:15.", dialogs.Seen[0]);
				Assert.Equal(15, list.Items.Count);
				Assert.True(list.Height > 1);
				Assert.Equal("Не заполнен обязательный элемент \"Серия\" в форме \"Анкета\".", list.Items[1].SubItems[2].Text);
				Assert.True(Cell("BIRTHDATE").isFocused());

				// Button 13 moves to the second error, SERIES, and the Next menu item to the
				// third, NUMBER. Button 14 and the Previous menu item then go back to BIRTHDATE,
				// where Previous becomes disabled.
				Button(13);
				Menu("Проверить", "Следующая ошибка").PerformClick();
				Assert.True(Cell("NUMBER").InnerControl.ContainsFocus);
				Button(14);
				Assert.True(Cell("SERIES").InnerControl.ContainsFocus);
				Menu("Проверить", "Пркдыдущая ошибка").PerformClick();
				Assert.True(Cell("BIRTHDATE").isFocused());
				Assert.False(Bar.Buttons[14].Enabled);

				list.Items[9].Selected = true; // "Населённый пункт" in the address form
				Application.DoEvents();
				Assert.Equal("ANKETA.ADDRESS", Shown);
				Assert.True(Cell("CITY").isFocused());

				// another document starts with no errors to walk
				Menu("Документ", "Новый").PerformClick();
				Assert.False(Menu("Проверить", "Следующая ошибка").Enabled || Menu("Проверить", "Пркдыдущая ошибка").Enabled);
				Assert.Equal(3, dialogs.Seen.Count);
			}, "OK", "No", "OK");
		}

		[Fact]
		public void FontRebuildsThePanelAndTreeExpansionIsKeptForTheNextFilling()
		{
			Run(() =>
			{
				DocPanel before = Panel;
				// The "14" answer sets the font size, and the panel is rebuilt as a new object
				// with that size in every cell.
				Menu("Вид", "Шрифт").PerformClick();
				Assert.NotSame(before, Panel);
				Assert.Equal(14f, Panel.Font.Size);
				Assert.Equal(14f, Cell("LASTNAME").InnerControl.Font.Size);

				MenuItem expand = Menu("Настройка", "Развёртывать дерево");
				// The option is kept in the registry, so its state is saved first and restored in
				// finally.
				bool was = expand.Checked;
				try
				{
					if (was)
						expand.PerformClick();
					form.BuildLayout("ANKETA_1");
					Assert.False(Tree.Nodes[0].IsExpanded);
					// Turning the option on leaves the current tree as it is. Only the next
					// BuildLayout expands it.
					expand.PerformClick();
					Assert.True(expand.Checked && form.isExpandTreeOn()); // kept in the registry
					Assert.False(Tree.Nodes[0].IsExpanded);
					form.BuildLayout("ANKETA_1");
					Assert.True(Tree.Nodes[0].IsExpanded);
				}
				finally
				{
					if (expand.Checked != was)
						expand.PerformClick();
				}
			}, "14");
		}

		[Fact]
		public void ASpreadsheetRowGoesIntoTheSelectedRowAndAnEmptyClipboardPastesNothing()
		{
			Run(() =>
			{
				// one row from the spreadsheet, with the focus outside the selected row
				Click(Cell("MIDDLENAME"));
				Click((TableCell)Panel.RowSelectors[0]);
				Excel("Завод\t1990\t2000\r\n");
				// A single line goes straight into the selected WORK row, with no confirmation,
				// even though the focus is elsewhere.
				Button(16);
				Func<string> row = () => Cell("ORG").SimpleNode.Value + " " + Cell("YEARFROM").SimpleNode.Value + " " + Cell("YEARTO").SimpleNode.Value;
				Assert.Equal("Завод 1990 2000", row());

				// an empty clipboard pastes nothing
				Clipboard.Clear();
				Assert.True(Bar.Buttons[16].Enabled && Menu("Редактировать", "Вставить из Excel").Enabled);
				Button(16);
				Menu("Редактировать", "Вставить из Excel").PerformClick();
				Assert.Equal("Завод 1990 2000", row());
				Assert.Empty(dialogs.Seen);
			});
		}

		[Fact]
		public void ACancelledOpenLeavesNoErrorsToWalk()
		{
			Run(() =>
			{
				Menu("Проверить", "Проверить документ").PerformClick();
				Menu("Документ", "Открыть").PerformClick();
				// The "OK" answer closes the check result and "Cancel" closes the open dialog. A
				// cancelled open still clears the errors to walk.
				Assert.Equal("Open|", dialogs.Seen[1]);
				Assert.False(Menu("Проверить", "Следующая ошибка").Enabled || Bar.Buttons[13].Enabled);
			}, "OK", "Cancel");
		}

		[Fact]
		public void AFieldPlacedBelowTheRowBeforeIsFollowedAfterItsRightEdge()
		{
			Run(() =>
			{
				TableCell date = Cell("FILLDATE"); // SKIPS 2, then the signer in the same row
				// The signer is the control that follows the date within the same parent.
				TableCell signer = (TableCell)date.Parent.Controls[date.Parent.Controls.IndexOf(date) + 1];
				Assert.Equal(date.Left + date.Width, signer.Left);
			});
		}

		[Fact]
		public void ADateWithoutItsYearKeepsTheYearColumnsToTypeIn()
		{
			Run(() =>
			{
				Click(Cell("BIRTHDATE"));
				DateBox box = (DateBox)Cell("BIRTHDATE").InnerControl;
				box.Text = "5.03";
				// The day is placed right-aligned in two columns, and the four year columns stay
				// blank.
				Assert.Equal(" 5.03.    ", box.Text);
				foreach (Keys key in new[] { Keys.Right, Keys.Right, Keys.D2 })
					Call(box, typeof(DateBox), "OnKeyDown", new KeyEventArgs(key));
				Assert.Equal(" 5.03.   2", box.Text);
			});
		}

		[Fact]
		public void AStringControlRestrictsBoxesMadeAfterItsAlphabetWasSet()
		{
			using (StringControl control = new StringControl())
			{
				control.Alphabet = "$$NUMBER"; // the designer's alphabetical order
				control.Mask = "VV\\-VV";
				KeyPressEventArgs letter = new KeyPressEventArgs('Q'), digit = new KeyPressEventArgs('7');
				// Controls[2] is a box that was made after Alphabet was set. It refuses the letter
				// and lets the digit through.
				Call(control.Controls[2], typeof(TextMaskedStrBox), "OnKeyPress", letter);
				Call(control.Controls[2], typeof(TextMaskedStrBox), "OnKeyPress", digit);
				Assert.True(letter.Handled);
				Assert.False(digit.Handled);
			}
		}

		[Fact]
		public void PagesTakeTheRequestedPageSize()
		{
			// 1000 is the page height in pixels.
			PageParams pages = new PageParams(1000);
			Assert.Equal(1000, pages.PageArea.Height);
			pages.ToNextPage();
			// The next page lies 1000 pixels lower, and its width is 32000.
			Assert.Equal(new Rectangle(0, 1000, 32000, 1000), pages.PageArea);
			// Pixel 1500 falls in the range 1000 to 1999, which is page index 1.
			Assert.Equal(1, pages.GetPageIndexByPixelPos(1500));
		}
	}
}

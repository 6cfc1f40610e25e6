/*
 * Builds SmclLayout objects over a document made from a loaded form and checks what each target
 * produces. The screen layout shows tear-off structures and array items as sub-forms with summary
 * rows and navigation nodes. The paper layout shows them inline and leaves out empty nodes up to a
 * chosen boundary. Other tests cover page breaks, column scaling, HTML conversion and the rebuild
 * that follows duplicating or deleting an array item. Helpers walk nested tables, collect anchored
 * summary rows, and serialize the root sub-form to XML. From that XML they build a "|"-delimited
 * list of titles to search.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Evnorio.Smcl;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.SOM;
using Evnorio.Smcl.UI;
using Xunit;

namespace SMCLForms.Tests
{
	public class LayoutTests
	{
		static SmclDocument NewDocument(string dir, string form)
		{
			// The forms directory is made absolute, so a relative "Samples" is resolved against
			// the current directory.
			return new SmclDocument(SmclForm.Load(new SmclEnv(new SmclResolver(Path.GetFullPath(dir)), null), "res://form/" + form));
		}

		static SmclLayout Layout(SmclDocument doc, LayoutTarget target, OmittedNodesExclusionBoundary boundary)
		{
			// Target and boundary are set before DataSource, and no test changes them afterwards;
			// a test that needs another setting builds a new layout.
			SmclLayout layout = new SmclLayout();
			layout.LayoutTarget = target;
			layout.OmittedNodesExclusionBoundary = boundary;
			layout.DataSource = doc;
			return layout;
		}

		/// <summary>
		/// A leading dot, as in ".ANKETA.INN", starts from the document root; a bare name such as
		/// "LASTNAME" resolves inside the given context, e.g. an array item row's DataSource.
		/// </summary>
		static void Set(SmclNode context, string path, IComparable value)
		{
			((SmclSimpleNode)new SmclPath(path).Evaluate(context)).Value = value;
		}

		// every table of a layout, nested ones included
		static List<SmclTable> Tables(SmclVerticalLayout layout, List<SmclTable> list)
		{
			// Depth-first walk: each table is added before the tables nested in its cells, and one
			// list is shared by every level of recursion.
			foreach (SmclTable table in layout.Tables)
			{
				list.Add(table);
				foreach (SmclTableRow row in table.Rows)
					foreach (SmclTableCell cell in row.Cells)
						if (cell.ComplexContent != null)
							Tables(cell.ComplexContent, list);
			}
			return list;
		}

		static List<SmclTableRow> SummaryRows(SmclLayout layout)
		{
			List<SmclTableRow> rows = new List<SmclTableRow>();
			foreach (SmclTable table in Tables(layout.RootSubForm, new List<SmclTable>()))
				foreach (SmclTableRow row in table.Rows)
					if (table.TableType == TableType.Summary && row.Anchor != null)
						rows.Add(row);
			return rows;
		}

		static XmlDocument Xml(SmclLayout layout)
		{
			StringWriter s = new StringWriter();
			XmlTextWriter w = new XmlTextWriter(s);
			layout.RootSubForm.Serialize(w);
			w.Flush();
			XmlDocument x = new XmlDocument();
			// Dropping the default namespace lets plain XPath such as "//@Title" and
			// "/layout/table" match without a namespace manager.
			x.LoadXml(s.ToString().Replace(" xmlns=\"urn:schemas-evnorio-ru:smcl-ui-layout\"", ""));
			return x;
		}

		static string Titles(SmclLayout layout)
		{
			// The leading "|" means every title sits between two bars, e.g. titles A and B give
			// "|A|B|". A search for "|Индекс|" then matches only that whole title.
			string titles = "|";
			foreach (XmlAttribute a in Xml(layout).SelectNodes("//@Title"))
				titles += a.Value + "|";
			return titles;
		}

		[Fact]
		public void ScreenLayoutMakesSubformsOfTearOffs()
		{
			SmclDocument doc = NewDocument("Samples", "ANKETA_1");
			SmclLayout layout = Layout(doc, LayoutTarget.Screen, OmittedNodesExclusionBoundary.ExcludeNone);

			// one navigation node per sub-form: the structure with NODE and the array item
			SmclNavTreeNode[] subforms = layout.RootNavTreeNode.Children;
			Assert.Equal("Анкета", layout.RootNavTreeNode.Anchor.Title);
			Assert.Equal(new[] { "Адрес места жительства", "Дети" }, new[] { subforms[0].Anchor.Title, subforms[1].Anchor.Title });
			List<SmclTableRow> rows = SummaryRows(layout);
			Assert.Equal(2, rows.Count);
			Assert.Same(rows[1].Anchor.Target, subforms[1].Anchor.Target);
			// On screen the address fields live only in the address sub-form, so "Индекс" is
			// absent from the main layout's titles.
			Assert.DoesNotContain("|Индекс|", Titles(layout));

			SmclAnchor navigated = null;
			// The handler records the anchor and returns true, so Navigate raises the event with
			// the anchor it was called on.
			layout.NavigateAnchor += delegate(object sender, NavigateAnchorEventArgs e) { navigated = e.Anchor; return true; };
			subforms[0].Anchor.Navigate();
			Assert.Same(subforms[0].Anchor, navigated);

			// the summary follows the values it shows
			Set(rows[1].DataSource, "LASTNAME", "Петров");
			Set(rows[1].DataSource, "FIRSTNAME", "Иван");
			Assert.Equal("Петров Иван", rows[1].Cells[0].Title);
			// The navigation title also takes the empty birth date, so it keeps a trailing space,
			// while the summary cell holds only the two name parts.
			Assert.Equal("Петров Иван ", layout.RootNavTreeNode.Children[1].Anchor.Title);   // and the empty date

			// duplicating or deleting an array item rebuilds the layout and the tree
			rows[1].Duplicate();
			rows = SummaryRows(layout);
			Assert.Equal(3, rows.Count);
			Assert.Equal(3, layout.RootNavTreeNode.Children.Length);
			Assert.Equal("Петров Иван", rows[1].Cells[0].Title);
			Assert.True(rows[2].CanDelete);
			rows[2].Delete();
			Assert.Equal(2, SummaryRows(layout).Count);
			// Once only one item is left, its row reports CanDelete as false.
			Assert.False(SummaryRows(layout)[1].CanDelete);
		}

		[Fact]
		public void PaperLayoutShowsTearOffsInlineAndHonoursNoShowAndPageBreaks()
		{
			SmclDocument doc = NewDocument("Samples", "ANKETA_1");
			SmclLayout paper = Layout(doc, LayoutTarget.Paper, OmittedNodesExclusionBoundary.ExcludeNone);
			string titles = Titles(paper);
			// On paper tear-offs appear inline, so there are no summary rows, no navigation
			// children, and the address's "Индекс" is shown.
			Assert.Empty(SummaryRows(paper));
			Assert.Empty(paper.RootNavTreeNode.Children);
			Assert.Contains("|Индекс|", titles);
			Assert.Contains("|Подпись ____________________|", titles);
			// The hint line is left out of the paper layout but kept on the screen layout of the
			// same document.
			Assert.DoesNotContain("|Поля без пометки «необязательно» заполняются обязательно|", titles);
			Assert.Contains("|Поля без пометки «необязательно» заполняются обязательно|", Titles(Layout(doc, LayoutTarget.Screen, OmittedNodesExclusionBoundary.ExcludeNone)));

			// PAGE on the date ends the table before it
			XmlElement broken = (XmlElement)Xml(paper).SelectSingleNode("/layout/table[@PageBreak='true']");
			Assert.Equal("Дети", broken.SelectSingleNode("row/cell/@Title").Value);
			Assert.Equal("Дата заполнения", broken.SelectSingleNode("following-sibling::table[1]/row/cell/@Title").Value);
		}

		[Fact]
		public void PaperLayoutLeavesOutEmptyNodesUpToTheBoundary()
		{
			SmclDocument doc = NewDocument("Samples", "ANKETA_1");
			string none = Titles(Layout(doc, LayoutTarget.Paper, OmittedNodesExclusionBoundary.ExcludeNone));
			string sequences = Titles(Layout(doc, LayoutTarget.Paper, OmittedNodesExclusionBoundary.SequenceNode));
			string any = Titles(Layout(doc, LayoutTarget.Paper, OmittedNodesExclusionBoundary.AnyNode));

			// the heading table holds only prohibited fields; empty optional fields stay until AnyNode
			Assert.Contains("|Трудовая деятельность|", none);
			Assert.DoesNotContain("|Трудовая деятельность|", sequences);
			Assert.Contains("|ИНН (необязательно)|", sequences);
			Assert.DoesNotContain("|ИНН (необязательно)|", any);
			Assert.Contains("|Фамилия|", any);

			// A filled optional field is kept even at the AnyNode boundary.
			Set(doc, ".ANKETA.INN", "123456789012");
			Assert.Contains("|ИНН (необязательно)|", Titles(Layout(doc, LayoutTarget.Paper, OmittedNodesExclusionBoundary.AnyNode)));
		}

		[Fact]
		public void PaperScalesTablesWiderThanThePage()
		{
			// A fixed directory, so each run overwrites WIDE_1.xml in place.
			string dir = Path.Combine(Path.GetTempPath(), "layout-wide");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "WIDE_1.xml"), "<ROOT><DOCUMENT NAME='WIDE' VERSION='1' DATACREATE='2024-01-01' TITLE='W'>" +
				"<TABLE NAME='T' PORTION='90:60'><STRING NAME='A' TITLE='A'/><STRING NAME='B' TITLE='B'/></TABLE></DOCUMENT></ROOT>");
			SmclDocument doc = NewDocument(dir, "WIDE_1");

			SmclTable screen = Layout(doc, LayoutTarget.Screen, OmittedNodesExclusionBoundary.ExcludeNone).RootSubForm.Tables[0];
			SmclTable paper = Layout(doc, LayoutTarget.Paper, OmittedNodesExclusionBoundary.ExcludeNone).RootSubForm.Tables[0];
			// PORTION 90:60 sums to 150. Screen keeps 150; paper scales it to 100, so 90*100/150 =
			// 60 and 60*100/150 = 40.
			Assert.Equal(150, screen.Width);
			Assert.Equal(100, paper.Width);
			Assert.Equal(new[] { 60, 40 }, new int[] { paper.Rows[0].Cells[0].Width, paper.Rows[0].Cells[1].Width });
		}

		[Fact]
		public void HtmlConversionShowsValuesWithTheParameters()
		{
			SmclDocument doc = NewDocument("Samples", "ANKETA_1");
			Set(doc, ".ANKETA.LASTNAME", "Сидоров");
			SmclLayout layout = Layout(doc, LayoutTarget.Paper, OmittedNodesExclusionBoundary.ExcludeNone);
			SmclHtmlConverterParameters param = new SmclHtmlConverterParameters();
			param.Font = new Font(FontFamily.GenericSerif, 14F, FontStyle.Bold);

			string html;
			layout.ConvertTo(out html, "text/html", param);
			Assert.Contains("Сидоров", html);
			Assert.Contains("font-size: 14pt", html);
			Assert.Contains("font-weight: bold", html);
			Assert.Contains("table-layout: fixed", html);
			// Soft hyphens (U+00AD) between the letters of an explicit table title show that the
			// title was hyphenated.
			Assert.Contains("О\u00ADр\u00ADг", html);   // explicit table titles are hyphenated
			Assert.Contains("page-break-after: always", html);
			// With default parameters the page is read-only, so no input elements appear.
			Assert.DoesNotContain("<input", html);

			// the same page to a stream, a file and a temporary file
			MemoryStream ms = new MemoryStream();
			layout.ConvertTo(ms, "text/html", param);
			string file = Path.GetTempFileName();
			layout.ConvertTo(file, "text/html", param);
			string temp = layout.ConvertTo("text/html", param);
			// All four outputs must match the string result byte for byte.
			Assert.Equal(html, new StreamReader(new MemoryStream(ms.ToArray())).ReadToEnd());
			Assert.Equal(html, File.ReadAllText(file));
			Assert.Equal(html, File.ReadAllText(temp));
			File.Delete(file);
			File.Delete(temp);

			// The indexer overrides a single CSS property. Editable turns values into text inputs,
			// and HyphenationMode.None removes every soft hyphen.
			param["table-layout"] = "auto";
			param.Editable = true;
			param.HyphenationMode = HyphenationMode.None;
			layout.ConvertTo(out html, "text/html", param);
			Assert.Contains("table-layout: auto", html);
			Assert.Contains("<input type=\"text\" value=\"Сидоров\"", html);
			Assert.DoesNotContain("\u00AD", html);

			// A MIME type other than text/html throws ArgumentException.
			Assert.Throws<ArgumentException>(() => layout.ConvertTo("application/rtf"));
		}

		[Fact]
		public void RebuiltNavTreeLetsGoOfItsOldNodes()
		{
			SmclDocument doc = NewDocument("Samples", "ANKETA_1");
			SmclLayout layout = Layout(doc, LayoutTarget.Screen, OmittedNodesExclusionBoundary.ExcludeNone);
			SmclTableRow row = SummaryRows(layout)[1];
			SmclNavTreeNode old = layout.RootNavTreeNode.Children[1];
			int changes = 0;
			// The handler is attached to the navigation node that exists before the rebuild.
			old.ValueChange += delegate { changes++; };

			// Duplicating rebuilds the tree, so the later value change shows in the new node's
			// title while the old node's handler never fires and changes stays 0.
			row.Duplicate();
			Set(row.DataSource, "LASTNAME", "Петров");
			Assert.StartsWith("Петров", layout.RootNavTreeNode.Children[1].Anchor.Title);
			Assert.Equal(0, changes);
		}
	}
}

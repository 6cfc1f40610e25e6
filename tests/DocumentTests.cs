/*
 * Integration tests for SMCL forms and documents, built on the Samples/ANKETA_1 form or on altered
 * copies of it in temporary folders. Env ties an environment to a folder of forms, and Field
 * resolves a dotted path to a simple node. The tests cover summary rules, repeat bounds, default
 * and vocabulary values, linked fields, save and load round trips, and bundles with an XSLT
 * transform.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Evnorio.Smcl;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.Operations;
using Evnorio.Smcl.SOM;
using Xunit;

namespace SMCLForms.Tests
{
	public class DocumentTests
	{
		static SmclEnv Env(string formsPath)
		{
			// The resolver looks for forms in this folder, so a test can point it at a temporary
			// folder holding altered forms.
			return new SmclEnv(new SmclResolver(formsPath), null);
		}

		static SmclForm Anketa()
		{
			return SmclForm.Load(Env("Samples"), "res://form/ANKETA_1");
		}

		static SmclSimpleNode Field(SmclNode context, string path)
		{
			// The cast throws if the path does not lead to a simple node.
			return (SmclSimpleNode)new SmclPath(path).Evaluate(context);
		}

		static string TempDir()
		{
			// A GUID in the folder name keeps parallel or repeated runs apart.
			string dir = Path.Combine(Path.GetTempPath(), "smcl-doc-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// A summary over the branches of a choice must cover every branch, and a case must not need two branches at once.
		[Theory]
		[InlineData("SUMOK_1", "IDDOC.PASSPORT.SERIES|IDDOC.FOREIGN,IDDOC.KIND|IDDOC.OTHER.DOCNO", null)]
		[InlineData("SUMPART_1", "IDDOC.PASSPORT.SERIES|IDDOC.FOREIGN", "incomplete element definition")]
		[InlineData("SUMBOTH_1", "IDDOC.PASSPORT.SERIES,IDDOC.FOREIGN|IDDOC.OTHER.DOCNO", "inconsistent element case")]
		public void SummaryMustCoverEveryBranchOfAChoice(string name, string nameField, string resName)
		{
			string dir = TempDir();
			// NAMECOL, PORTION and NAMEFIELD are added next to VERSION in the sample. The three
			// cases differ only in their NAMEFIELD list.
			string text = File.ReadAllText("Samples/ANKETA_1.xml").Replace("VERSION=\"1\"",
				"VERSION=\"1\" NAMECOL=\"Документ\" PORTION=\"100\" NAMEFIELD=\"" + nameField + "\"");
			// The file name has to match the name the form is loaded by below.
			File.WriteAllText(Path.Combine(dir, name + ".xml"), text, new UTF8Encoding(true));
			SmclForm form = SmclForm.Load(Env(dir), "res://form/" + name);
			if (resName == null)
				Assert.Single(form.Summary.Elements);
			else
				Assert.Equal(resName, Assert.Throws<SmclException>(() => form.Summary).ResName);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void EnforcerKeepsRepeatsWithinTheirBounds()
		{
			// A new document starts with one CHILD item.
			SmclDocument doc = new SmclDocument(Anketa());
			SmclArray children = (SmclArray)new SmclPath("CHILD").Evaluate(doc);
			SmclNode first = children.Children[0];
			ISmclDuplicable e = first.CardinalityEnforcer;
			// the array never goes below one item
			Assert.True(e.CanDuplicate);
			Assert.False(e.CanDelete);
			Assert.Equal("cardinality violated", Assert.Throws<SmclException>(() => e.Delete()).ResName);

			int changes = 0;
			children.ChildrenChange += delegate { changes++; };
			// The first item gets a value so the test can show that duplicates start empty rather
			// than as copies.
			Field(first, "LASTNAME").Value = "Petrov";
			// Two new items follow the first, so 1 becomes 3. Adding both raises ChildrenChange
			// only once.
			e.Duplicate(2);
			Assert.Equal(3, children.Children.Count);
			Assert.Equal(1, changes);
			Assert.Same(first, children.Children[0]);
			Assert.Null(Field(children.Children[1], "LASTNAME").Value);
			Assert.True(first.CardinalityEnforcer.CanDelete);
			children.Children[1].CardinalityEnforcer.Delete();
			Assert.Equal(2, children.Children.Count);

			// a repeating table row stops at its MAXOCCURS (10)
			SmclNode row = (SmclNode)new SmclPath("WORK").Evaluate(doc);
			// WORK allows at most 10 rows: starting from one row, 10 more would make 11 and is
			// refused, while 9 more reach exactly 10.
			Assert.Throws<SmclException>(() => row.CardinalityEnforcer.Duplicate(10));
			row.CardinalityEnforcer.Duplicate(9);
			Assert.False(row.CardinalityEnforcer.CanDuplicate);
			// WORK rows are direct children of the document. The child count minus the children
			// the form declares, plus one, therefore gives 10 rows.
			Assert.Equal(10, doc.Children.Count - doc.NodeType.Children.Length + 1);

			// nodes that do not repeat, and the document itself
			foreach (SmclNode n in new SmclNode[] { Field(doc, "LASTNAME"), doc })
				Assert.False(n.CardinalityEnforcer.CanDuplicate || n.CardinalityEnforcer.CanDelete);
		}
			[Fact]
		public void NewDocumentTakesValuesAndReportsAnEmptyRequiredField()
		{
			SmclDocument doc = new SmclDocument(Anketa());
			// Every new document gets a fresh non-empty Guid.
			Assert.NotEqual(Guid.Empty, doc.Guid);
			// The default for SEX is 1, held as a long. An int value of 2 is accepted, and Text
			// shows its vocabulary entry.
			Assert.Equal(1L, Field(doc, "SEX").Value);
			Field(doc, "SEX").Value = 2;
			Assert.Equal("женский", Field(doc, "SEX").Text);
			Assert.Equal("value not in voc", Assert.Throws<SmclException>(() => Field(doc, "SEX").Value = 5).ResName);
			// AssertValid reports the first required field that is empty, here LASTNAME.
			SmclException e = Assert.Throws<SmclException>(() => doc.AssertValid());
			Assert.Equal("required simple element empty", e.ResName);
			Assert.Contains("LASTNAME", e.Message);
		}

		// SIGNER follows LASTNAME, and ATTACHED's switch follows IDDOC.KIND.
		[Fact]
		public void FollowerSharesItsLeadersValueAndReportsEachChangeOnce()
		{
			SmclDocument doc = new SmclDocument(Anketa());
			SmclSimpleNode lastName = Field(doc, "LASTNAME"), signer = Field(doc, "SIGNER");
			// The two fields share one value, so clearing SIGNER also clears LASTNAME.
			lastName.Value = "Иванов";
			signer.Value = null;
			Assert.Null(lastName.Value);

			int changes = 0;
			signer.ValueChange += delegate { changes++; };
			signer.Value = "Петров";
			Assert.Equal("Петров", lastName.Value);
			Assert.Equal(1, changes);
			// Setting the same value again raises no change event. A change made through the
			// leader is still reported on the follower.
			signer.Value = "Петров";
			Assert.Equal(1, changes);
			lastName.Value = "Сидоров";
			Assert.Equal("Сидоров", signer.Value);
			Assert.Equal(2, changes);

			// A KIND of 3 switches ATTACHED to its DOCCOPY branch, and a KIND of 1 switches it to
			// PASSCOPY.
			Field(doc, "IDDOC.KIND").Value = 3L;
			Assert.NotNull(new SmclPath("ATTACHED.DOCCOPY").Evaluate(doc));
			Field(doc, "IDDOC.KIND").Value = 1L;
			Assert.NotNull(new SmclPath("ATTACHED.PASSCOPY").Evaluate(doc));
		}

		static void Fill(SmclNode node, params object[] pathValues)
		{
			// Arguments come in path and value pairs, and each value must be IComparable.
			for (int i = 0; i < pathValues.Length; i += 2)
				Field(node, (string)pathValues[i]).Value = (IComparable)pathValues[i + 1];
		}

		[Fact]
		public void SavedDocumentLoadsBack()
		{
			SmclDocument doc = new SmclDocument(Anketa());
			doc.Title = "Анкета Иванова";
			// Each field takes its own CLR type: long for whole numbers, decimal, bool and
			// DateTime.
			Fill(doc, "LASTNAME", "Иванов", "FIRSTNAME", "Иван", "BIRTHDATE", new DateTime(1980, 5, 17), "SEX", 1L,
				"IDDOC.KIND", 2L, "ADDRESS.POSTCODE", "123456", "ADDRESS.CITY", "Москва", "ADDRESS.STREET", "Тверская, 1",
				"ADDRESS.SAMEREG", false, "WORK.ORG", "НИИ", "WORK.YEARFROM", 2001L, "WORKTOTAL.TOTAL", 12.5m,
				"SALARY", 50000.25m, "FILLDATE", new DateTime(2024, 2, 1));
			Field(doc, "IDDOC.FOREIGN").Value = "1234567890";
			SmclArray children = (SmclArray)new SmclPath("CHILD").Evaluate(doc);
			children.Children[0].CardinalityEnforcer.Duplicate(2);
			for (int i = 0; i < 3; i++)
				Fill(children.Children[i], "LASTNAME", "Child" + i, "FIRSTNAME", "N", "BIRTHDATE", new DateTime(2010 + i, 1, 1), "SEX", 2L);
			// Removing the middle item leaves Child0 and Child2, which is why Child2 is read back
			// at index 1.
			children.Children[1].CardinalityEnforcer.Delete();

			string dir = TempDir(), file = Path.Combine(dir, "a.smc");
			doc.Save(file);
			// The document is loaded with a new environment, so everything checked below comes
			// from the file.
			SmclDocument loaded = SmclDocument.Load(Env("Samples"), file);
			Assert.Equal(doc.Guid, loaded.Guid);
			Assert.Equal("Анкета Иванова", loaded.Title);
			Assert.Equal(doc.OuterXml, loaded.OuterXml);
			Assert.Equal(new DateTime(1980, 5, 17), Field(loaded, "BIRTHDATE").Value);
			Assert.Equal(12.5m, Field(loaded, "WORKTOTAL.TOTAL").Value);
			Assert.Equal(false, Field(loaded, "ADDRESS.SAMEREG").Value);
			Assert.Equal("1234567890", Field(loaded, "IDDOC.FOREIGN").Value);
			// SIGNER was never set, but it follows LASTNAME, so it loads as Иванов.
			Assert.Equal("Иванов", Field(loaded, "SIGNER").Value);
			SmclArray loadedChildren = (SmclArray)new SmclPath("CHILD").Evaluate(loaded);
			Assert.Equal(2, loadedChildren.Children.Count);
			Assert.Equal("Child2", Field(loadedChildren.Children[1], "LASTNAME").Value);

			// a document element the form does not know, and a field given twice
			string text = File.ReadAllText(file);
			// Each case inserts text just before SALARY: an element the form does not define, or a
			// second SALARY.
			foreach (string[] c in new[] { new[] { "<SALARY>", "<BOGUS>1</BOGUS><SALARY>", "unknown element in doc" },
				new[] { "<SALARY>", "<SALARY>1.0</SALARY><SALARY>", "non-repeatable element repeated" } })
			{
				File.WriteAllText(file, text.Replace(c[0], c[1]));
				Assert.Equal(c[2], Assert.Throws<SmclException>(() => SmclDocument.Load(Env("Samples"), file)).ResName);
			}
			Directory.Delete(dir, true);
		}

		// Read as a document, a bundle reads its other documents with the reader's environment, which alone knows PACKET_1.
		[Fact]
		public void BundleReadAsADocumentReadsTheRestWithItsEnvironment()
		{
			string dir = TempDir();
			// PACKET_1 is the ANKETA sample with its name replaced. Only this folder's environment
			// can find it.
			File.WriteAllText(Path.Combine(dir, "PACKET_1.xml"), File.ReadAllText("Samples/ANKETA_1.xml").Replace("ANKETA", "PACKET"), new UTF8Encoding(true));
			File.Copy("Samples/ANKETA_1.xml", Path.Combine(dir, "ANKETA_1.xml"));
			SmclEnv env = Env(dir);
			SmclBundle bundle = new SmclBundle();
			bundle.Env = env;
			bundle.Add(new SmclDocument(SmclForm.Load(env, "res://form/ANKETA_1")));
			bundle.Add(new SmclDocument(SmclForm.Load(env, "res://form/PACKET_1")));
			MemoryStream saved = new MemoryStream(bundle.Save(false));

			// Clearing the form cache makes the load fetch PACKET_1 again through env, which
			// proves the bundle uses the reader's environment.
			SmclForm.ObjectCache.Clear();
			// Loading a single document from the bundle stream still builds the whole bundle,
			// which is reached through first.Bundle.
			SmclDocument first = SmclDocument.Load(env, new XmlTextReader(new StreamReader(saved, env.Encoding)));
			Assert.Equal(2, first.Bundle.Documents.Count);
			Assert.Equal("PACKET", first.Bundle[1].Form.Name);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void BundleReadsFindsSavesAndTransforms()
		{
			SmclEnv env = Env("Samples");
			SmclBundle bundle = new SmclBundle();
			bundle.Env = env;
			SmclDocument[] docs = { new SmclDocument(Anketa()), new SmclDocument(Anketa()) };
			Field(docs[0], "LASTNAME").Value = "Ivanov";
			Field(docs[1], "LASTNAME").Value = "Petrov";
			foreach (SmclDocument d in docs)
				bundle.Add(d);
			MemoryStream saved = new MemoryStream(bundle.Save(false));

			// This constructor reads back every document in the stream, and the reader's indexer
			// finds them by Guid.
			SmclBundle read = new SmclBundle(env, new XmlTextReader(new StreamReader(saved, env.Encoding)));
			Assert.Equal(2, read.Documents.Count);
			Assert.Equal("Petrov", Field(read[docs[1].Guid], "LASTNAME").Value);
			Assert.Same(read, read[docs[0].Guid].Bundle);
			string again = Encoding.UTF8.GetString(read.Save(false));
			Assert.Contains(docs[0].Guid.ToString(), again);
			Assert.Contains(docs[1].Guid.ToString(), again);

			// the caller's stylesheet titles every document with its parameter
			string dir = TempDir(), xslt = Path.Combine(dir, "title.xslt");
			// The stylesheet copies everything unchanged except TITLE, which it sets to the title
			// parameter.
			File.WriteAllText(xslt, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
				"<xsl:param name='title'/><xsl:template match='@TITLE'><xsl:attribute name='TITLE'><xsl:value-of select='$title'/></xsl:attribute></xsl:template>" +
				"<xsl:template match='@*|node()'><xsl:copy><xsl:apply-templates select='@*|node()'/></xsl:copy></xsl:template></xsl:stylesheet>");
			SmclBundleXsltTransform transform = new SmclBundleXsltTransform(new Uri(xslt));
			transform["title"] = "Copy";
			SmclBundleTransform.Result result = read.Transform(transform);
			Assert.Equal("Copy", result.Bundle[docs[1].Guid].Title);
			Assert.Equal("Ivanov", Field(result.Bundle[docs[0].Guid], "LASTNAME").Value);
			// The result exposes both the rewritten XML, through GetStream, and the document data,
			// through GetTextReader.
			Assert.Contains("TITLE=\"Copy\"", new StreamReader(result.GetStream()).ReadToEnd());
			Assert.Contains("Petrov", result.GetTextReader().ReadToEnd());
			Directory.Delete(dir, true);
		}
	}
}

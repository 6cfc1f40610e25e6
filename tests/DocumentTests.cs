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
			SmclEnv env = new SmclEnv(new SmclResolver(formsPath), null);
			env.Encoding = Encoding.UTF8;
			return env;
		}

		static SmclForm Anketa()
		{
			return SmclForm.Load(Env("Samples"), "res://form/ANKETA_1");
		}

		static SmclSimpleNode Field(SmclNode context, string path)
		{
			return (SmclSimpleNode)new SmclPath(path).Evaluate(context);
		}

		static string TempDir()
		{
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
			string text = File.ReadAllText("Samples/ANKETA_1.xml").Replace("VERSION=\"1\"",
				"VERSION=\"1\" NAMECOL=\"Документ\" PORTION=\"100\" NAMEFIELD=\"" + nameField + "\"");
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
			Field(first, "LASTNAME").Value = "Petrov";
			e.Duplicate(2);
			Assert.Equal(3, children.Children.Count);
			Assert.Equal(2, changes);
			Assert.Same(first, children.Children[0]);
			Assert.Null(Field(children.Children[1], "LASTNAME").Value);
			Assert.True(first.CardinalityEnforcer.CanDelete);
			children.Children[1].CardinalityEnforcer.Delete();
			Assert.Equal(2, children.Children.Count);

			// a repeating table row stops at its MAXOCCURS (10)
			SmclNode row = (SmclNode)new SmclPath("WORK").Evaluate(doc);
			Assert.Throws<SmclException>(() => row.CardinalityEnforcer.Duplicate(10));
			row.CardinalityEnforcer.Duplicate(9);
			Assert.False(row.CardinalityEnforcer.CanDuplicate);
			Assert.Equal(10, doc.Children.Count - doc.NodeType.Children.Length + 1);

			// nodes that do not repeat, and the document itself
			foreach (SmclNode n in new SmclNode[] { Field(doc, "LASTNAME"), doc })
				Assert.False(n.CardinalityEnforcer.CanDuplicate || n.CardinalityEnforcer.CanDelete);
		}
	}
}

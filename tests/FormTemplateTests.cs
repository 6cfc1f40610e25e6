/*
 * Loads the ANKETA_1 sample form through SmclForm.Load and checks the model it builds: node order,
 * value types, facets, vocabularies, choice cases, leaders, summaries and schema occurrences. The
 * environment pairs an SmclResolver over a forms directory with an optional log. A load passes
 * through two caches. The static SmclForm.ObjectCache holds built forms. The resolver's UriCache
 * holds on-disk "#norm" and "#xsd" copies, whose validity is kept in the registry. Broken variants
 * of the sample are written to temporary directories and must fail with a given
 * SmclException.ResName. Nodes are reached by dotted paths evaluated from the form root.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Schema;
using Evnorio.Smcl;
using Evnorio.Smcl.Debug;
using Evnorio.Smcl.SOM;
using Microsoft.Win32;
using Xunit;

// Forms share the registry-backed UriCache and the static form ObjectCache, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SMCLForms.Tests
{
	public class FormTemplateTests
	{
		const string Uri = "res://form/ANKETA_1";

		/// <summary>
		/// Tests that expect success pass a null log; only the broken-form test passes a Log to
		/// read what was reported.
		/// </summary>
		static SmclEnv Env(string formsPath, ISmclLog log)
		{
			return new SmclEnv(new SmclResolver(formsPath), log);
		}

		/// <summary>
		/// The path starts at the form root, e.g. "ANKETA.IDDOC.KIND"; an unknown segment throws
		/// SmclException with ResName "unexisting node in path".
		/// </summary>
		static SmclNodeType Node(SmclForm form, string path)
		{
			return new SmclPath(path).EvaluateRoot(form);
		}

		[Fact]
		public void TemplateLoadsAsTheFormSays()
		{
			SmclForm form = SmclForm.Load(Env("Samples", null), Uri);
			Assert.Equal("ANKETA", form.Name);
			Assert.Equal("1", form.Version);
			Assert.Equal(new DateTime(2024, 1, 15), form.DateCreated);
			Assert.Equal(3, form.Vocabularies.Count);
			Assert.Equal("YESNO", ((SmclVocabulary)form.Vocabularies["voc_YESNO"]).Name);

			// Names are joined in child order with a space after each, so the expected string
			// below also ends in a space.
			string names = "";
			foreach (SmclNodeType n in form.Children) names += n.Name + " ";
			Assert.Equal("HINT RECIPIENT LASTNAME FIRSTNAME MIDDLENAME BIRTHDATE SEX INN IDDOC ADDRESS WORKHEAD WORK WORKTOTAL SALARY MARRIED CHILD FILLDATE SIGNER CONSENT ATTACHED SIGNATURE ", names);

			// simple nodes: types, facets, use
			SmclSimpleNodeType lastName = (SmclSimpleNodeType)Node(form, "ANKETA.LASTNAME");
			Assert.Equal(typeof(string), lastName.ValueType);
			// Facet values come back as string arrays even for numeric limits, hence "40" and not
			// 40.
			Assert.Equal(new[] { "40" }, lastName.Facets["MaxLength"]);
			Assert.Equal(SimpleNodeUse.Required, lastName.Use);
			Assert.Equal(new[] { "[0-9]{12}" }, ((SmclSimpleNodeType)Node(form, "ANKETA.INN")).Facets["Pattern"]);
			SmclSimpleNodeType salary = (SmclSimpleNodeType)Node(form, "ANKETA.SALARY");
			Assert.Equal(typeof(decimal), salary.ValueType);
			Assert.Equal(new[] { "11" }, salary.Facets["TotalDigits"]);
			Assert.Equal(new[] { "2" }, salary.Facets["FractionDigits"]);
			Assert.Equal(SimpleNodeUse.Optional, salary.Use);
			Assert.Equal(new[] { "1950" }, ((SmclSimpleNodeType)Node(form, "ANKETA.WORK.YEARFROM")).Facets["MinInclusive"]);
			Assert.Equal(typeof(DateTime), ((SmclSimpleNodeType)Node(form, "ANKETA.BIRTHDATE")).ValueType);
			Assert.True(((SmclSimpleNodeType)Node(form, "ANKETA.HINT")).IsReadOnly);
			SmclSimpleNodeType recipient = (SmclSimpleNodeType)Node(form, "ANKETA.RECIPIENT");
			Assert.Equal(SimpleNodeUse.Optional, recipient.Use);
			// DefaultValue is typed by the node: a string here, a bool for CONSENT below.
			Assert.Equal("В отдел кадров", recipient.DefaultValue);
			Assert.Equal(true, ((SmclSimpleNodeType)Node(form, "ANKETA.CONSENT")).DefaultValue);

			// vocabulary field and the unused entry, offered only as the current value
			SmclSimpleNodeType kind = (SmclSimpleNodeType)Node(form, "ANKETA.IDDOC.KIND");
			Assert.Equal(typeof(long), kind.ValueType);
			// Vocabulary keys are longs, so the lookup is indexed with 4L; key 4 is the entry left
			// out of the plain usable list.
			Assert.Equal("Паспорт гражданина СССР", kind.Lookup[4L]);
			Assert.Equal(3, kind.Lookup.GetUsableValues(null).Count);
			Assert.Equal(4, kind.Lookup.GetUsableValues("Паспорт гражданина СССР").Count);

			// choice cases: DEFAULT takes the keys no other case names, the unused one included
			SmclChoiceNodeType idDoc = (SmclChoiceNodeType)Node(form, "ANKETA.IDDOC");
			Assert.Same(kind, idDoc.Switch);
			Assert.Equal("PASSPORT", ((SmclNodeType)idDoc.Cases[1L]).Name);
			Assert.Equal("FOREIGN", ((SmclNodeType)idDoc.Cases[2L]).Name);
			Assert.Equal("OTHER", ((SmclNodeType)idDoc.Cases[3L]).Name);
			// Case objects are keyed by switch value, so DEFAULT is one object stored under both
			// key 3 and key 4.
			Assert.Same(idDoc.Cases[3L], idDoc.Cases[4L]);

			// leaders: a simple node, and a choice that takes the switch of another choice
			Assert.Same(lastName, ((SmclSimpleNodeType)Node(form, "ANKETA.SIGNER")).Leader);
			SmclChoiceNodeType attached = (SmclChoiceNodeType)Node(form, "ANKETA.ATTACHED");
			// ATTACHED's switch carries a LEADER attribute naming KIND by an absolute path with a
			// leading dot, and through it shares KIND's lookup object.
			Assert.Equal(".ANKETA.IDDOC.KIND", attached.Switch["LEADER"]);
			Assert.Same(kind.Lookup, attached.Switch.Lookup);
			// Keys 1 and 2 map to one shared case object, while key 4 has its own DOCCOPY case.
			Assert.Same(attached.Cases[1L], attached.Cases[2L]);
			Assert.Equal("DOCCOPY", ((SmclNodeType)attached.Cases[4L]).Name);

			// summaries: columns of the ARRAY, a plain navigation node for the STRUCTURE tear-off
			SmclDerivedInfoset children = ((SmclSequenceNodeType)Node(form, "ANKETA.CHILD")).Summary;
			// Column titles come back in the order of Elements.Keys; the first column is built
			// from two entries, as Cases[0] shows.
			Assert.Equal(new[] { "Фамилия, имя", "Дата рождения" }, new ArrayList(children.Elements.Keys).ToArray(typeof(string)));
			Assert.Equal("70", children["Фамилия, имя"].Properties["Width"]);
			Assert.Equal(2, ((ICollection)children["Фамилия, имя"].Cases[0]).Count);
			// ADDRESS has a summary with no columns, while a structure that is itself a choice
			// case has no summary at all.
			Assert.Empty(((SmclSequenceNodeType)Node(form, "ANKETA.ADDRESS")).Summary.Elements);
			Assert.Null(((SmclSequenceNodeType)Node(form, "ANKETA.IDDOC.PASSPORT")).Summary);

			// occurrences in the document schema: repeating TABLE row (D12) and ARRAY
			Assert.Equal(10m, Node(form, "ANKETA.WORK").XsdDef.MaxOccurs);
			Assert.Equal("unbounded", Node(form, "ANKETA.CHILD").XsdDef.MaxOccursString);
			Assert.Equal(0m, Node(form, "ANKETA.CHILD").XsdDef.MinOccurs);
		}
		[Fact]
		public void TemplateComesBackFromTheFormCacheAndIsRebuiltAfterClear()
		{
			SmclEnv env = Env("Samples", null);
			SmclForm.ObjectCache.Clear();   // other tests may have loaded the form already
			SmclForm.Load(env, Uri);
			UriCache cache = env.XmlResolver.UriCache;
			Uri norm = new Uri(Uri + "#norm"), xsd = new Uri(Uri + "#xsd");
			// File names are noted so later loads can show whether the cached copies were reused
			// or written again.
			string normFile = cache[norm].FileName, xsdFile = cache[xsd].FileName;
			Assert.True(cache[norm].IsValid && cache[xsd].IsValid);

			// Clearing only the form cache makes the next load rebuild the form from the UriCache
			// copies, so the file names stay the same.
			SmclForm.ObjectCache.Clear();
			SmclForm cached = SmclForm.Load(env, Uri);
			Assert.Equal(normFile, cache[norm].FileName);
			Assert.Equal(xsdFile, cache[xsd].FileName);
			Assert.Equal(4, ((SmclChoiceNodeType)Node(cached, "ANKETA.IDDOC")).Cases.Count);

			// Clearing the UriCache removes the files and their validity; the next load writes new
			// copies under new names.
			cache.Clear();
			Assert.False(cache[norm].IsValid || File.Exists(normFile));
			SmclForm.ObjectCache.Clear();
			SmclForm rebuilt = SmclForm.Load(env, Uri);
			Assert.True(cache[norm].IsValid && cache[xsd].IsValid);
			Assert.NotEqual(normFile, cache[norm].FileName);
			Assert.Equal("ANKETA.CHILD.BIRTHDATE", Node(rebuilt, "ANKETA.CHILD.BIRTHDATE").FullName);

			// a dependency stamp that does not read as a date leaves the copy invalid
			using (RegistryKey index = SmclOptions.RegistryBase.OpenSubKey(UriCache.CacheIndexRegistryPath))
			using (RegistryKey dependencies = index.OpenSubKey(System.Uri.EscapeDataString(norm.ToString())).OpenSubKey("Dependencies", true))
				dependencies.SetValue(Uri, "broken");
			Assert.False(cache[norm].IsValid);
		}

		/// <summary>
		/// Collects every logged message, one per line, and ignores source, severity and location.
		/// </summary>
		class Log : ISmclLog
		{
			public string Text = "";
			public void Write(SmclLogSourceType sourceType, string uri, SmclLogSeverityType severity, string location, string message)
			{
				Text += message + "\n";
			}
		}

		// Each broken form gets its own name, so no cached copy of another form can stand in for it.
		[Theory]
		[InlineData("BADEDIT_1", "EDIT=\"false\" FILLABILITY=\"PROHIBITED\" NOSHOW=\"paper\"", "EDIT=\"true\" FILLABILITY=\"PROHIBITED\" NOSHOW=\"paper\"", "unsupported fillability edit", null)]
		[InlineData("BADKEY_1", "MEANVOC=\"2\"", "MEANVOC=\"5\"", "unexisting vocabulary key", null)]
		[InlineData("BADVOC_1", "VOC=\"YESNO\"", "VOC=\"NOVOC\"", "form validation failure", "Unknown vocabulary \"NOVOC\"")]
		[InlineData("BADNAME_1", "NAME=\"FIRSTNAME\" TITLE=\"Имя\" LENGTH=\"40\" ALPHABET", "NAME=\"LASTNAME\" TITLE=\"Имя\" LENGTH=\"40\" ALPHABET", "form validation failure", "LASTNAME")]
		[InlineData("BADCHOICE_1", "личность\">", "личность\"><STRUCTURE NAME=\"X\"/>", "form validation failure", "STRUCTURE")]
		public void BrokenFormFailsWithTheCodesMessage(string name, string find, string replace, string resName, string logged)
		{
			// Each run gets a fresh GUID-named directory, so runs never read each other's broken
			// files.
			string dir = Path.Combine(Path.GetTempPath(), "smcl-forms-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples/ANKETA_1.xml"));
			// Guards against sample edits: if the text to replace were gone, Replace would change
			// nothing and an unbroken form would load.
			Assert.Contains(find, text);
			// Written as UTF-8 with a byte order mark, because the form text holds Cyrillic
			// titles.
			File.WriteAllText(Path.Combine(dir, name + ".xml"), text.Replace(find, replace), new System.Text.UTF8Encoding(true));
			Log log = new Log();
			SmclException e = Assert.Throws<SmclException>(() => SmclForm.Load(Env(dir, log), "res://form/" + name));
			Assert.Equal(resName, e.ResName);
			// Only validation failures check the log text; for the other cases the ResName alone
			// identifies the error.
			if (logged != null) Assert.Contains(logged, log.Text);
			// Reached only when every assertion passed; a failed assertion leaves the directory
			// behind.
			Directory.Delete(dir, true);
		}

		[Fact]
		public void PathToAnUnknownNodeFails()
		{
			SmclForm form = SmclForm.Load(Env("Samples", null), Uri);
			SmclException e = Assert.Throws<SmclException>(() => Node(form, "ANKETA.IDDOC.NOSUCH"));
			Assert.Equal("unexisting node in path", e.ResName);
			// The message names the segment that failed to resolve.
			Assert.Contains("NOSUCH", e.Message);
		}
	}
}

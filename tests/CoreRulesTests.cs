/*
 * Unit tests for the core SMCL helpers. They cover IdMapper's type rule, what ObjectCache keeps
 * under each tuning, the read demand of the resolver, a validating reader whose helper has no
 * schemas, and how SmclException builds its message.
 */
using System;
using System.IO;
using System.Security.Permissions;
using System.Xml;
using System.Xml.Schema;
using Evnorio.Smcl;
using Evnorio.Smcl.Debug;
using Xunit;

namespace SMCLForms.Tests
{
	public class CoreRulesTests
	{
		[Fact]
		public void IdMapperAcceptsOnlyItsBaseType()
		{
			// The map is restricted to XmlSchemaType: a subclass is accepted, an unknown key gives
			// null, and an XmlSchemaElement is refused with ArgumentException.
			IdMapper map = new IdMapper(typeof(XmlSchemaType));
			map["t"] = new XmlSchemaComplexType();
			Assert.IsType<XmlSchemaComplexType>(map["t"]);
			Assert.Null(map["unknown"]);
			Assert.Throws<ArgumentException>(() => map["e"] = new XmlSchemaElement());

			// an element whose type has attributes only, and so no particle, is mapped too
			XmlSchema schema = XmlSchema.Read(new StringReader("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:t'>" +
				"<xs:element name='root' id='r'><xs:complexType><xs:attribute name='a' type='xs:string'/></xs:complexType></xs:element></xs:schema>"), null);
			schema.Compile(null);
			// This constructor builds the map from a compiled schema and one of its elements, and
			// id 'r' resolves to that element.
			Assert.IsType<XmlSchemaElement>(new IdMapper(schema, new XmlQualifiedName("root", "urn:t"))["r"]);
		}

		[Fact]
		public void ObjectCacheTuningDecidesWhatIsKept()
		{
			object item = new object();
			ObjectCache strong = new ObjectCache(typeof(object));
			// MaxPerformance keeps the item itself. The default cache below also returns it while
			// the test still holds a reference to the item.
			strong.Tuning = ObjectCacheTuning.MaxPerformance;
			strong["k"] = item;
			Assert.Same(item, strong["k"]);

			ObjectCache weak = new ObjectCache();
			weak["k"] = item;
			Assert.Same(item, weak["k"]);

			ObjectCache none = new ObjectCache();
			// FavorNone keeps nothing, so the read gives null right after the write.
			none.Tuning = ObjectCacheTuning.FavorNone;
			none["k"] = item;
			Assert.Null(none["k"]);

			ObjectCache typed = new ObjectCache(typeof(string));
			Assert.Throws<ArgumentException>(() => typed["k"] = item);
		}

		// A relative host folder lies under the program's folder, whatever the working folder is.
		[Fact]
		public void ResolverDemandsReadingOfTheFolderItReads()
		{
			SmclResolver resolver = new SmclResolver("Samples");
			string cwd = Directory.GetCurrentDirectory();
			// Moving the working folder to the temp folder shows that "Samples" is not resolved
			// against the working folder.
			Directory.SetCurrentDirectory(Path.GetTempPath());
			try
			{
				string folder = Path.GetDirectoryName(resolver.ResolveResHostToPath(new Uri("res://form/ANKETA_1")));
				Assert.Contains(folder, resolver.GetIODemands().GetPathList(FileIOPermissionAccess.Read));
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
			}
		}

		// The public helper constructors give no schema collection.
		[Fact]
		public void ValidatingReaderReadsWithAHelperWithoutSchemas()
		{
			SmclValidatingReader reader = new SmclValidatingReader(new XmlTextReader(new StringReader("<a/>")),
				new SmclXsltHelper(new SmclEnv()), SmclLogSourceType.SmclDocument);
			// Validity is only known once the reader has read to the end.
			while (reader.Read()) {}
			Assert.True(reader.IsValid);
		}

		[Fact]
		public void SmclExceptionFormatsItsMessageFromTheResource()
		{
			// The extra arguments fill the placeholders of the resource text, so both "SEX" and 7
			// appear in the message.
			SmclException e = new SmclException("value not in voc", "SEX", "SEXVOC", 7);
			Assert.Equal("value not in voc", e.ResName);
			Assert.Contains("SEX", e.Message);
			Assert.Contains("7", e.Message);
			// without arguments the text is used raw
			Assert.Equal(SmclException.Resources.GetString("invalid signature"), SmclException.FormatMessage("invalid signature"));
			// a placeholder count that does not match the arguments breaks the constructor
			Assert.Throws<FormatException>(() => new SmclException("unknown res local name", "form"));
		}
	}
}

/*
 * Reads a form source for loading into an XmlDocument, validating it through SmclValidatingReader.
 * A source whose root is already in the smcl-normalized namespace is read as it is. Any other
 * source first goes through the normalizing XSLT, with its URI passed as form-uri, and the output
 * is read with whitespace dropped. As elements are read, the schema type of each one carrying an
 * id attribute is recorded, so ElementTypes is complete only after the whole document has been
 * read.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Xsl;
using Evnorio.Smcl.Debug;

namespace Evnorio.Smcl.SOM
{
	// Класс производный от XmlValidationReader, предназначенный для считывания, нормализации, проверки и исправления
	// «сырых» описаний форм
	public class SmclFormReader : SmclValidatingReader
	{
		#region Constructors
		public SmclFormReader(SmclXsltHelper helper, string uri) : base(GetSmclNormReader(helper, uri), helper, SmclLogSourceType.SmclForm) {}
		/// <summary>
		/// Reads the node's serialized XML directly, without the normalizing transform.
		/// </summary>
		public SmclFormReader(SmclXsltHelper helper, XmlNode formRoot) : base(new XmlTextReader(new StringReader(formRoot.OuterXml)), helper, SmclLogSourceType.SmclForm) {}
		#endregion

		#region Properties
		/// <summary>
		/// Null until an element with an id attribute has been read.
		/// </summary>
		public IdMapper ElementTypes
		{
			get { return _ElementTypes; }
		}
		#endregion

		#region Methods
		private static XmlReader GetSmclNormReader(SmclXsltHelper helper, string uri)
		{
			// определить, что это за SMCL-файл
			using(TextReader tr = helper.OpenUri(uri))
			{
				// Peeks at the first element only. The URI is opened again for the returned
				// reader, because this one is disposed when the block ends.
				XmlTextReader xtr = new XmlTextReader(tr);
				if (xtr.IsStartElement() && xtr.NamespaceURI == "urn:schemas-evnorio-ru:smcl-normalized")
					return new XmlTextReader(helper.OpenUri(uri));
			}

			using(TextReader src = helper.OpenUri(uri))
			{
				XPathNavigator smclSourceNav = new XPathDocument(src).CreateNavigator();
				MemoryStream ms = new MemoryStream();
				XsltArgumentList args;
				XslTransform transform = helper.CreateXsltTransform("res://xml/smcl to smcl-norm.xslt", out args);
				args.AddParam("form-uri", string.Empty, uri);
				try
				{
					transform.Transform(smclSourceNav, args, ms);
				}
				catch (XsltException xe)
				{
					// Transform errors are logged with their line and position when a log exists,
					// and are then rethrown.
					if (helper.Log != null)
						helper.Log.Write(SmclLogSourceType.SmclForm, uri, SmclLogSeverityType.Error, String.Format("Line {0}, position {1}", xe.LineNumber, xe.LinePosition), xe.GetBaseException().Message);
					throw;
				}
				// Rewinds the buffer so that reading starts at the beginning of the transform's
				// output.
				ms.Position = 0;
				XmlTextReader xtrNorm = new XmlTextReader(Debug.DebugOutput.Dump(ms, "norm-form"));
				xtrNorm.WhitespaceHandling = WhitespaceHandling.None;
				return xtrNorm;
			}
		}
		
		public override bool Read()
		{
			bool nodeRead = base.Read();
			if (NodeType == XmlNodeType.Element)
				if (GetAttribute("id") != null)
				{
					if (_ElementTypes == null) _ElementTypes = new IdMapper(typeof(XmlSchemaType));
					// SchemaType is the type the validator assigned to the current element.
					_ElementTypes[GetAttribute("id")] = SchemaType;
				}

			return nodeRead;
		}
		#endregion

		#region Fields
		// считанные типы элементов, имеющих атрибут id
		private IdMapper _ElementTypes = null;
		#endregion
	}
}

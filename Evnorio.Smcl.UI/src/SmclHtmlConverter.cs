using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Evnorio.Smcl.UI
{
	public class SmclHtmlConverter : ISmclLayoutConverter
	{
		public virtual void Convert(SmclLayout layout, Stream w, SmclLayoutConverterParameters _param)
		{
			SmclHtmlConverterParameters param = (SmclHtmlConverterParameters)_param;
			//
			// Create a memory stream using the creator's StreamWriter
			// with the medium-provided text encoder
			using (MemoryStream ms = new MemoryStream())
			{
				// The layout XML is buffered in memory so that the transform can read it back as
				// an XPathDocument.
				XmlTextWriter writer = new XmlTextWriter(ms, Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.Indentation = 4;

				// layout -> ms
				layout.RootSubForm.Serialize(writer);
				writer.Flush();
				// The buffer is rewound so the XPathDocument reads from the start.
				ms.Position = 0;

				// ms -> w
				SmclXsltHelper helper = layout.DataSource.Root.Form.GetHelper();
				XsltArgumentList args;
				XslTransform xslt = helper.CreateXsltTransform("res://xml/smcl-ui to html.xslt", out args);
				// With null parameters, the transform runs with only the arguments the helper
				// supplied, and the hyphenation mode stays unchanged.
				if (param != null)
				{
					param.FillXsltArgumentList(args);
					helper.HyphenationMode = param.HyphenationMode;
				}
				xslt.Transform(new XPathDocument(ms), args, new XmlTextWriter(w, Encoding.UTF8));
					// XslTransform doesn't close the stream, we cannot pass
					// the current stream by default constructor.
			}
		}
	}
}

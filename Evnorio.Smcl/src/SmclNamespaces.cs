namespace Evnorio.Smcl
{
	using System.IO.Compression;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// Well-known SMCL namespaces and their prefixes.
	/// </summary>
	public sealed class SmclNamespaces
	{
		/// <summary>
		/// Normative SMCL namespace
		/// </summary>
		public const string Norm          = "urn:schemas-evnorio-ru:smcl-normalized";
		public const string Document        = "urn:schemas-evnorio-ru:smcl-document";
		public const string Envelope        = "urn:schemas-evnorio-ru:smcl-envelope";
		public const string UILayout        = "urn:schemas-evnorio-ru:smcl-ui-layout";
		public const string XmlDSig = "http://www.w3.org/2000/09/xmldsig#";

		/// <summary>
		/// The envelope and XML signature namespaces are not registered. Expressions that need them
		/// must add the prefixes.
		/// </summary>
		public static XmlNamespaceManager CreateManager(XmlNameTable nameTable) 
		{
			XmlNamespaceManager r = new XmlNamespaceManager(nameTable);
			r.AddNamespace("smcl", Norm);
			// "smcl" and "form" map to the same normative namespace, so XPath can use either
			// prefix.
			r.AddNamespace("form", Norm);
			r.AddNamespace("doc", Document);
			r.AddNamespace("ui", UILayout);
			return r;
		}

		/// <summary>
		/// Shorthand. Basicaly paired to <see cref="CreateManager"/> except that it returns
		/// <see cref="XPathExpression"/> already associated with the specified navigator.
		/// </summary>
		public static XPathExpression CompileXPath(XPathNavigator nav, string expr) 
		{
			XPathExpression xe = nav.Compile(expr);
			// Without this context, prefixed names in the expression cannot be resolved when the
			// expression is evaluated.
			xe.SetContext(CreateManager(nav.NameTable));
			return xe;
		}
	}


}

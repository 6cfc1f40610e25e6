/*
 * Declares two delegates: one returns a collection for a node type and nodes; the other takes a
 * reader and a document.
 */
using System.Collections;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml;

using Evnorio.Smcl.SOM;

namespace Evnorio.Smcl.DOM {
public delegate ICollection NodeAggregator(SmclNodeType type, ICollection nodes);
	internal delegate void BundleDocumentRead(XmlTextReader reader, SmclDocument doc);
}

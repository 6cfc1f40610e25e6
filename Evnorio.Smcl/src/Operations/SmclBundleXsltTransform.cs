/*
 * Applies an XSLT stylesheet, named by URI, to a bundle. Parameters set through the indexer are
 * kept by name and passed to the stylesheet with an empty namespace, and value types are first
 * converted to their XSD form. The source bundle is serialized to memory, reparsed into an
 * XPathDocument, transformed into a new MemoryStream and returned as a Result.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using Evnorio.Smcl.DOM;

namespace Evnorio.Smcl.Operations {
	[Serializable]
	public class SmclBundleXsltTransform : SmclBundleTransform {
		Uri _Stylesheet;
		Hashtable _Args = new Hashtable();

		SmclBundleXsltTransform () {}

		public SmclBundleXsltTransform (Uri stylesheet) {
			// The agent is local, so the Env setter on the next line passes the default
			// environment straight to it.
			base.ClientAgent = new XsltClientAgent();
			Env = SmclEnv.Default;
			Stylesheet = stylesheet;
		}

		private new XsltClientAgent ClientAgent {
			get {
				return (XsltClientAgent)base.ClientAgent;
			}
		}

		public object this [string localName] {
			get { return _Args[localName];}
			set {
				// Parameters must be of a type marked Serializable; a rejected one is not stored.
				if (value == null || !Attribute.IsDefined(value.GetType(), typeof(SerializableAttribute), false))
					throw new ArgumentException("Only serializable parameters are currently supported", "value");
				_Args[localName] = value;
			}
		}

		public Uri Stylesheet {
			get { return _Stylesheet;}
			set { _Stylesheet = value;}
		}

		protected internal override Result Transform (SmclBundle source) {
			XsltArgumentList argl;
			SmclXsltHelper helper = new SmclXsltHelper(Env);
			XslTransform xslt = helper.CreateXsltTransform(Stylesheet.ToString(), out argl);

			foreach (DictionaryEntry e in _Args) {
				argl.AddParam(e.Key.ToString(), string.Empty, (e.Value is ValueType) ? SmclNormFormats.ClsToXsdType(e.Value) : e.Value);
			}
			
			using (MemoryStream sn = new MemoryStream()) {
				source.Save(sn, false);
				sn.Position = 0;
				MemoryStream ms = new MemoryStream();
				// The reader honours a byte-order mark and otherwise falls back on the source
				// bundle's encoding.
				xslt.Transform(new XPathDocument(new XmlTextReader(new StreamReader(sn, source.Env.Encoding, true))), argl, ms);
				ms.Position = 0;
				// The Result takes this stream's buffer, which is why ms is not disposed here.
				return new Result(source.Env, ms);
			}
		}

		internal class XsltClientAgent : ClientAgentBase {
		} // XsltClientAgent
	} // SmclBundleXsltTransform
}

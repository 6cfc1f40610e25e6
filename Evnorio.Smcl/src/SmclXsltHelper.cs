using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Evnorio.Smcl {
	public enum HyphenationMode {
		/// <summary>Do not break long words.</summary>
		None,
		/// <summary>Insert hyphenation mark after each character.</summary>
		BreakAfterEachCharacter
	}
	/// <summary>
	/// Extension object exposed to stylesheets under the smcl-normalized namespace; one instance is
	/// meant to be shared by every transformation of a document so IDs and caches stay consistent.
	/// </summary>
	public class SmclXsltHelper {
		#region trivial fields & props
		public readonly SmclEnv Env;
		private HyphenationMode _HyphenationMode = HyphenationMode.BreakAfterEachCharacter;
		private readonly IdMapper _ElementTypes;
		private readonly XmlSchemaCollection _Schemas;
		public IdMapper ElementTypes {
			get { return _ElementTypes; }
		}
		/// <summary>Reference to the logging facility</summary>
		public Debug.ISmclLog Log {
			get { return Env.Log; }
		}
		public HyphenationMode HyphenationMode {
			get { return _HyphenationMode; }
			set { _HyphenationMode = value; }
		}
		/// <summary>References to site-specific URIs that have been read while performing the transformation.</summary>
		public readonly ArrayList ResolvedReferences = new ArrayList();
		/// <summary>Documents already loaded while resolving model references.</summary>
		private readonly Hashtable _DocumentCache = new Hashtable();
		/// <summary>Helper variable for ProgressMax and ProgressStep</summary>
		private int _Progress = 0;
		/// <summary>Helper variable for ProgressMax and ProgressStep</summary>
		private int _ProgressMax = 0;
		/// <summary>Helper for sorting cases with GenerateSequentialID</summary>
		private int _SequentialId = 0;
		public XmlSchemaCollection Schemas {
			get { return _Schemas; }
		}
		public SmclResolver XmlResolver {
			get {
				if(Env.XmlResolver == null)
					throw new NullReferenceException("SmclEnv.XmlResolver is null, which is inacceptable for SmclXsltHelper");
				
				return Env.XmlResolver;
			}
		}
		#endregion
		/// <summary>Initializes a new <see cref="SmclXsltHelper"/> object.</summary>
		protected internal SmclXsltHelper(SmclEnv env, XmlSchemaCollection schemas, IdMapper elementTypes) {
			Env = env;
			_ElementTypes = elementTypes;
			_Schemas = schemas;
		}
		public SmclXsltHelper(SmclEnv env):this(env, null, null) {
		}
		public SmclXsltHelper():this(SmclEnv.Default) {
		}
		public XslTransform CreateXsltTransform(string xsltUri) {
			XsltArgumentList vars;
			return CreateXsltTransform(xsltUri, out vars);
		}
		/// <summary>Creates an XSLT transformation. The returned instance
		/// is parameterized with this <c>SmclXsltHelper</c> object. When creating the
		/// final DOM, there usually exists only one instance of <code>SmclXsltHelper</code>,
		/// which is shared by all transformations for a particular instance of 
		/// <see cref="SmclDocument"/>, so that all documents share the same source
		/// of XSchema information, IDs, etc.</summary>
		public XslTransform CreateXsltTransform(string xsltUri, out XsltArgumentList args) {
			return CreateXsltTransform(Env, xsltUri, out args);
		}
		public XslTransform CreateXsltTransform(SmclEnv importEnv, string xsltUri, out XsltArgumentList args) {
			XslTransform xslt = new XslTransform();
			using(TextReader r = importEnv.OpenUri(xsltUri)) {
				xslt.Load(new XmlTextReader(xsltUri, r), importEnv.XmlResolver);
			}
			xslt.XmlResolver = XmlResolver;
			args = new XsltArgumentList();
			args.AddExtensionObject("urn:schemas-evnorio-ru:smcl-normalized", this);
			return xslt;
		}
		public static string GenerateIDFromTraits(string prefix, XPathNodeIterator traits) {
			string id = prefix;
			while(traits.MoveNext()) {
				id += "_" + XmlConvert.EncodeLocalName(traits.Current.Value);
			}
			return id;
		}
		const string _SequentialIdChars = "0123456789abcdefghijklmnopqrstuvwxyz";
		/// <summary>Generates a sequential number that can be used as a temporary ID.</summary>
		public string GenerateSequentialID() {
			string result = "_";
			// Digits are emitted least significant first in base 36, and counter value 0 yields
			// just "_"; e.g. 37 gives "_11", 36 gives "_01". IDs stay unique per instance but do
			// not sort numerically.
			for(int i = _SequentialId++; i > 0; i /= _SequentialIdChars.Length) {
				result += _SequentialIdChars[i % _SequentialIdChars.Length];
			}
			return result;
		}
		public XPathNodeIterator GetDocument(XPathNavigator uri) {
			XPathDocument doc = new XPathDocument(OpenUri(uri.Value));
			return doc.CreateNavigator().Select("/");
		}
		public XmlTextReader GetXmlReader(Stream stm) {
			return new XmlTextReader(new StreamReader(stm, Env.Encoding));
		}
		public string Hyphenate(string text) {
			switch(HyphenationMode) {
			case HyphenationMode.BreakAfterEachCharacter:
				// Each character is followed by a soft hyphen (U+00AD), so the output is always
				// exactly twice the input length; the capacity of seven per character only
				// over-allocates.
				StringBuilder tr = new StringBuilder(text.Length * 7);
				for(int i = 0; i < text.Length; i++)
					tr.Append(text[i]).Append('\x00AD');
				return tr.ToString();
			}
			return text;
		}
		/// <summary>Helper function to open a resource using the cache framework</summary>
		public TextReader OpenUri(string uri) {
			return Env.OpenUri(uri);
		}
		/// <summary>
		/// Filters unique nodes from a set according to a given context-free XPath expression
		/// </summary>
		public static XPathNodeIterator UniqueNodes(XPathNodeIterator current, string setXPath, string keyXPath) {
			if(current.Count == 0)
				return null;

			current.MoveNext();
			Hashtable idToPosition = new Hashtable();
			// Both expressions are compiled against the first node so its namespace bindings
			// apply; setXPath is evaluated from that node only, not per node of the set.
			XPathExpression set = SmclNamespaces.CompileXPath(current.Current, setXPath);
			XPathExpression key = SmclNamespaces.CompileXPath(current.Current, keyXPath);
			string equalityPredicate = string.Empty;
			XPathNodeIterator replacements = current.Current.Select(set);
			while(replacements.MoveNext()) {
				string id = StringFromXPathObject(replacements.Current.Evaluate(key));
				if(!idToPosition.Contains(id)) {
					// The first node seen for each key wins; later nodes with an equal key string
					// are dropped.
					idToPosition.Add(id, replacements.CurrentPosition);
					if(equalityPredicate != string.Empty) equalityPredicate += " or ";
					equalityPredicate += "position()=" + replacements.CurrentPosition;
				}
			}
			if(equalityPredicate != string.Empty) {
				// Survivors are reselected by position, so the result keeps document order. An
				// empty set, or an empty input, returns null rather than an empty iterator.
				return current.Current.Select(SmclNamespaces.CompileXPath(current.Current, string.Format("({0}) [{1}]", setXPath, equalityPredicate)));
			}
			return null;
		}
		/// <summary>
		/// Constructs an XPathNavigator from XPath object
		/// </summary>
		private static XPathNavigator NavigatorFromXPathObject(object o) {
			if(o is XPathNodeIterator) {
				XPathNodeIterator it = (XPathNodeIterator)o;
				// Only a fresh, non-empty iterator is accepted; one already advanced or empty
				// falls through to the exception.
				if(it.CurrentPosition == 0 && it.MoveNext())
					return it.Current;
			}
			throw new ArgumentException("Unknown XPath object type", "o");
		}
		/// <summary> Constructs a string from XPath object (either XPathNodeIterator, XPathNavigator or another string.)
		/// If XPathNodeIterator constructs String from matched node.
		/// If XPathNavigator constructs String from current node. </summary>
		private static string StringFromXPathObject(object o) {
			if(o is string) {
				return (string)o;
			} else if(o is XPathNodeIterator) {
				XPathNodeIterator it = (XPathNodeIterator)o;
				if(it.CurrentPosition == 0 && it.MoveNext())
					return it.Current.Value;
				else
					return string.Empty;
			} else if(o is XPathNavigator) {
				return ((XPathNavigator)o).Value;
			}
			throw new ArgumentException("Unknown XPath object type", "o");
		}
		public static Uri GetFormUri(string name, string version) {
			return GetFormUri(string.Format("{0}_{1}", name, version));
		}
		public static Uri GetFormUri(string model) {
			return new Uri(new Uri("res://form/dummy"), model);
		}
                                             
		/// <summary>Determines if the node-context is derived from a certain class type</summary>
		/// <param name="nodes">An <see cref="XPathNodeIterator"/> object holding a nodeset.
		/// <c>Current</c> node determines the context for the derivedness testing.</param>
		/// <param name="className">A string holding the name of the base type to be tested</param>
		/// <returns>
		/// A value indicating if the <c>Current</c> node of the <c>nodes</c> object
		/// is derived from a given type name.
		/// </returns>
		public bool IsSubclassOf(XPathNodeIterator nodes, string className) {
			if(_ElementTypes == null || nodes.Count == 0)
				return false;

			nodes.MoveNext();
			// Looks up the schema type by the node's id attribute and walks BaseSchemaType upward;
			// an unmapped id yields a null type and false.
			XmlSchemaType classType = (XmlSchemaType)_ElementTypes[(string)nodes.Current.Evaluate("string( @id )")];
			for( ;  classType != null; classType = (XmlSchemaType)classType.BaseSchemaType)
				if(classType.Name == className)
					return true;
			return false;
		}
		/// <summary>Resolves a model reference.</summary>
		/// <param name="_context">Either a node set iterator or a navigator that define 
        /// the context for referencing (may be important when we introduce references 
        /// without a fully qualified ID).
		/// <see cref="NavigatorFromXPathObject"/></param>
		public XPathNodeIterator ResolveReference(XPathNodeIterator _context, string model, string fullPath) {
			XPathNavigator current = NavigatorFromXPathObject(_context);
			string predicate = string.Empty;

			if(model != string.Empty) {
				Uri formUri = GetFormUri(model);
				// The version is the text after the last underscore in the model name; a model
				// without an underscore uses the whole name as the version.
				predicate = string.Format("[/*/@VERSION='{0}']", model.Substring(model.LastIndexOf('_') + 1));

				// Each referenced form is loaded once per helper, and its URI is recorded in
				// ResolvedReferences only on that first load.
				if(!_DocumentCache.Contains(model)) {
					_DocumentCache[model] = new XPathDocument(OpenUri(formUri.ToString())).CreateNavigator();
					ResolvedReferences.Add(formUri);
				}
				current = (XPathNavigator)_DocumentCache[model];
			}
			// Dots in fullPath become steps of an absolute path, so "A.B" selects /A/B; with a
			// model the version predicate filters it. Exactly one match is required.
			XPathNodeIterator reference = current.Select(string.Format("/{0} {1}", fullPath.Replace('.', '/'), predicate));
			switch(reference.Count) {
			case 0:
				throw new SmclException("broken reference", model, fullPath);
			case 1:
				return reference;
			default:
				throw new SmclException("ambiguous reference", model, fullPath);
			}
		}
		public XPathNodeIterator Error(string resName) {
			Error(resName, new object[] {});
			return null;
		}
		/// <summary>Produces an error message.</summary>
		/// <returns>Always returns no nodes, the value can be used for placement only.</returns>
		public XPathNodeIterator Error(string resName, XPathNodeIterator args) {
			ArrayList args_ary = new ArrayList();
			// With no arguments the resource name itself is thrown, bypassing severity prefixes.
			if(args.Count == 0)
				throw new SmclException(resName);
			while(args.MoveNext()) {
				// An empty node value falls back to the node name, so empty elements still show
				// something in the message.
				args_ary.Add(args.Current.Value != string.Empty ? args.Current.Value : args.Current.Name);
			}
			Error(resName, (object[]) args_ary.ToArray(typeof(object)));
			return null;
		}
		/// <summary>Helper function to indicate route incremented.</summary>
		/// <param name="max">Route maximum length.</param>
		public void ProgressMax(int max) {
			_ProgressMax = max;
		}
		/// <summary>Helper function to indicate route incremented.</summary>
		/// <param name="delta">Step value.</param>
		public void ProgressStep(int delta) {
			_Progress += delta;
		}
		/// <summary>Helper function to indicate route incremented.</summary>
		public void ProgressStep() {
			ProgressStep(1);
		}
		private void Error(string resName, object[] args) {
			string fmt = SmclException.Resources.GetString(resName);
			if(fmt == null) fmt = resName;
			Debug.SmclLogSeverityType sev = Debug.SmclLogSeverityType.Error;
			string [] parts = fmt.Split('|');
			char prefix = 'x';
			// A message of the form "w|text" selects its severity by the one-letter prefix;
			// without a prefix the default 'x' throws. The text after the first bar is kept,
			// including any further bars.
			if(parts.Length > 1 && parts[0].Length == 1) {
				prefix = parts[0][0];
				fmt = string.Join("|", parts, 1, parts.Length - 1);
			}
			// Formatting happens before severity dispatch, so a format string that does not match
			// the arguments throws FormatException for any prefix.
			fmt = string.Format(fmt, args);
			switch(prefix) {
			case 'i':
				sev = Debug.SmclLogSeverityType.Info; break;
			case 'w':
				sev = Debug.SmclLogSeverityType.Warning; break;
			case 'e':
				break;
			case 'x':
				throw new SmclException(fmt);
			default:
				// An unknown one-letter prefix silently discards the message.
				return;
			}
			if(Env.Log != null) {
				Env.Log.Write(Debug.SmclLogSourceType.SmclDocument, null, sev, null, fmt);
				return;
			}
			// Info, warning and error messages become exceptions when no log is attached.
			throw new SmclException(fmt);
		}
	}
}

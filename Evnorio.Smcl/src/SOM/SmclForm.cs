/*
 * Builds the in-memory model of a form definition and the derived summaries shown for its sequence
 * nodes. SmclForm.Load turns a source file into a normalized XML document and a compiled XSD. It
 * caches both in the helper's URI cache and keeps the finished form in a static object cache;
 * constructing the form loads its vocabularies and indexes its node types by id.
 * SmclSequenceNodeType lazily builds an SmclDerivedInfoset from its NAMECOL, NAMEFIELD and PORTION
 * attributes and checks it against itself. The infoset holds named elements, each a list of
 * alternative cases made of data sources. Evaluation picks the first case whose joiner succeeds
 * and wraps its result in a Binder, which can attach change handlers to the nodes that case reads.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using Evnorio.Diagnostics;

namespace Evnorio.Smcl.SOM
{
	#region SmclDerivedInfoset
	/// <summary>
	/// Elements are kept in a ListDictionary keyed by name, so enumeration and Evaluate follow the
	/// order in which elements were added.
	/// </summary>
	public class SmclDerivedInfoset : IEnumerable
	{
		#region Binder
		/// <summary>
		/// Result of evaluating one element against a context node: the case that succeeded, the
		/// value it produced and the context. They are kept so that handlers can later be attached
		/// to the nodes this case depends on.
		/// </summary>
		public class Binder
		{
			#region Constructors
			internal Binder(ElementCase elementCase, SmclPathTreeNodeBase context, Object value)
			{
				_Context = context;
				_ElementCase = elementCase;
				_Value = value;
			}
			#endregion

			#region Properties
			public ElementCase ElementCase
			{
				get { return _ElementCase; }
			}
			public Object Value
			{
				get { return _Value; }
			}
			#endregion

			#region Methods
			/// <summary>
			/// Evaluates each data source of the stored case again against the context. For a
			/// source that resolves to a node, onValueChange is attached to that node, and
			/// onChildrenChange to it and to each ancestor with a non-null ImmediateState, stopping
			/// before the context or at the root. Text sources and non-node results attach nothing.
			/// </summary>
			public void BindOnXXChange(EventHandler onChildrenChange, EventHandler onValueChange)
			{
				foreach(DataSource ds in _ElementCase)
				{
					Object o = ds.Evaluate(_Context);
					if (o is SmclPathTreeNodeBase)
					{
						SmclPathTreeNodeBase c = (SmclPathTreeNodeBase)o;

						// Removing before adding leaves the handler attached once, even when
						// BindOnXXChange is called repeatedly for the same node.
						c.ValueChange -= onValueChange;
						c.ValueChange += onValueChange;

						// The do-while tests the starting node itself before moving to its parent,
						// so the context is subscribed only when a source resolves to the context
						// itself.
						do
						{
							if (c.ImmediateState != null)
							{
								c.ChildrenChange -= onChildrenChange;
								c.ChildrenChange += onChildrenChange;
							}

							c = c.Parent;
						}
						while (c != null && c != _Context);
					}
				}
			}
			public override string ToString()
			{
				return Value.ToString();
			}
			#endregion

			#region Fields
			private SmclPathTreeNodeBase _Context;
			private ElementCase _ElementCase;
			private Object _Value;
			#endregion
		}
		#endregion

		#region DataSource
		/// <summary>
		/// Either a path evaluated relative to a context node or a fixed text; each constructor
		/// sets only one of the two fields.
		/// </summary>
		public class DataSource
		{
			#region Constructors
			internal DataSource(SmclPath path)
			{
				_Path = path;
			}
			internal DataSource(String text)
			{
				_Text = text;
			}
			#endregion

			#region Methods
			/// <summary>
			/// The path wins when both are set, and with neither the result is null. A path may
			/// yield a node or some other value, so callers test for SmclPathTreeNodeBase.
			/// </summary>
			public Object Evaluate(SmclPathTreeNodeBase context)
			{
				if (_Path != null)
					return _Path.Evaluate(context);
				else if (_Text != null)
					return _Text;
				else
					return null;
			}
			#endregion

			#region Fields
			private SmclPath _Path;
			private String _Text;
			#endregion
		}
		#endregion

		#region SmclDerivedInfosetElement
		/// <summary>
		/// A named derived value with alternative cases, tried in the order they were added; every
		/// case shares the joiner type given here. Properties holds extra values such as the Width
		/// set by the infoset constructor.
		/// </summary>
		public class Element : ReadOnlyCollectionBase
		{
			#region Constructors
			public Element(String name, Type joinerType)
			{
				_JoinerType = joinerType;
				_Name = name;
			}
			#endregion

			#region Properties
			/// <summary>
			/// Exposes the underlying list directly, so items added through it bypass AddCase and
			/// its joiner type.
			/// </summary>
			public ArrayList Cases
			{
				get { return InnerList; }
			}
			public String Name
			{
				get { return _Name; }
			}
			public Hashtable Properties
			{
				get { return _Properties; }
			}
			#endregion

			#region Methods
			/// <summary>
			/// The new case is appended, so it is tried after all earlier cases.
			/// </summary>
			public ElementCase AddCase()
			{
				ElementCase c = new ElementCase(_JoinerType);
				InnerList.Add(c);
				return c;
			}
			/*
				ПРОВЕРЯЕМ:
				1. Существование хоть одного варианта вместе состояний, требуемых для его вычисления
				2. Единообразие (непротиворечивость) получаемого состояния
				3. Полноту состояния
			 */
			public void CheckConsistency(SmclPathTreeNodeBase context)
			{
				// Accumulates with |= the states of every case; afterwards it is used to check
				// that each state of each target is covered by some case.
				SmclPathTreeNodeBase.States total = new SmclPathTreeNodeBase.States();

				foreach (ElementCase ec in this)
				{
					// для каждого варианта элемента собираем локальное состояние
					// (1. состояние узла — это совокупность состояний всех его предков, включая предка первого уровня
					// 2. состояние пути — совокупность состояний всех компонентов пути
					// 3. состояния варианта — состояния всех его путей)
					SmclPathTreeNodeBase.States localStates = new SmclPathTreeNodeBase.States();
					foreach (DataSource src in ec)
					{
						// Only sources that resolve to a node add constraints; text and non-node
						// values leave localStates unchanged.
						SmclPathTreeNodeBase o = (src.Evaluate(context) as SmclPathTreeNodeBase);
						if (o != null)
							for (SmclPathTreeNodeBase node = o; node != null && node.Parent != null && node != context; node = node.Parent)
								localStates &= node.Parent.GetCompatibleStates(node);

						// Once the case can no longer hold, the remaining sources are not
						// evaluated; the throw below then names this element.
						if (! localStates.IsPossible) break;
					}

					// A single impossible case makes the whole element fail, even when its other
					// cases hold.
					if (! localStates.IsPossible)
						throw new SmclException("inconsistent element case", context, Name);

					total |= localStates;
				}

				// полнота может быть обеспечена разными объединениями состояний различных вариантов
				// поэтому проверку нужно производить посредством перечисления состояний целевых объектов,
				// а не состояний объекта-контекста
				foreach (SmclPathTreeNodeBase target in total.Targets)
				{
					SmclPathTreeNodeBase.States m = target.GetAllStates();
					// A target whose state set is All needs no enumeration; otherwise each of its
					// states must appear in total. Example: for a target with states A and B, if
					// the only case requires A, then B is missing and this throws.
					if (m[target] != SmclPathTreeNodeBase.States.All)
						foreach (Object state in m[target])
							if (! total.Contains(target, state))
								throw new SmclException("incomplete element definition", context, Name, target);
				}
			}
			/// <summary>
			/// Tries each case in order and returns a Binder for the first whose joiner finishes
			/// without an SmclException; any other exception type passes straight out. When no case
			/// succeeds, throws SmclException naming the element.
			/// </summary>
			public Object Evaluate(SmclPathTreeNodeBase context)
			{
				foreach (ElementCase ec in this)
					try {
						return new Binder(ec, context, ec.Evaluate(context));
					} catch(SmclException) {}

				throw new SmclException("derived infoset evaluation failure", context, Name);
			}
			#endregion

			#region Fields
			private String _Name;
			private Type _JoinerType;
			private Hashtable _Properties = new Hashtable();
			#endregion
		}
		#endregion

		#region ElementCase
		/// <summary>
		/// One alternative of an element: an ordered list of data sources plus the type of joiner
		/// that combines them.
		/// </summary>
		public class ElementCase : ReadOnlyCollectionBase
		{
			#region Constructors
			internal ElementCase(Type joinerType)
			{
				_JoinerType = joinerType;
			}
			#endregion

			#region Methods
			public int Add(DataSource v)
			{
				return InnerList.Add(v);
			}

			/// <summary>
			/// Creates a fresh joiner on every call and passes this case as its collection of data
			/// sources. NonPublic is needed because the joiner constructors are internal, and the
			/// type must have such a constructor taking one ICollection. An exception thrown inside
			/// that constructor arrives wrapped in TargetInvocationException.
			/// </summary>
			public Object Evaluate(SmclPathTreeNodeBase context)
			{
				return
					((Joiner)Activator.CreateInstance(
						_JoinerType,
						BindingFlags.Instance | BindingFlags.NonPublic,
						null,
						new Object[] { this },
						null, null
						)
					).Evaluate(context);
			}
			#endregion

			#region Fields
			private Type _JoinerType;
			#endregion
		}
		#endregion

		#region Joiner
		/// <summary>
		/// Base for strategies that combine the data sources of a case into one value; enumerating
		/// a joiner enumerates those sources.
		/// </summary>
		public abstract class Joiner : IEnumerable
		{
			#region Constructors
			internal Joiner(ICollection dataSources)
			{
				_DataSources = dataSources;
			}
			#endregion

			#region Methods
			public abstract Object Evaluate(SmclPathTreeNodeBase context);

			public IEnumerator GetEnumerator()
			{
				return _DataSources.GetEnumerator();
			}
			#endregion

			#region Fields
			protected readonly ICollection _DataSources;
			#endregion
		}
		#endregion

		#region IdenticalJoiner
		public class IdenticalJoiner : Joiner
		{
			internal IdenticalJoiner(ICollection dataSources) : base(dataSources)
			{
				// Accepts exactly one data source; any other count makes the constructor throw
				// ArgumentException.
				if (_DataSources.Count != 1)
					throw new ArgumentException("Co != 1", "dataSources");
			}
			public override Object Evaluate(SmclPathTreeNodeBase context)
			{
				foreach(Object o in _DataSources)
					return o;
				return null;
			}
		}
		#endregion

		#region TextJoiner
		/// <summary>
		/// The one-argument constructor, the one ElementCase.Evaluate reaches through Activator,
		/// uses a single space as the delimiter.
		/// </summary>
		public class TextJoiner : Joiner
		{
			internal TextJoiner(ICollection dataSources) : this(dataSources, " ") {}
			internal TextJoiner(ICollection dataSources, String delimiter) : base(dataSources)
			{
				_Delimiter = delimiter;
			}
			/// <summary>
			/// Joins evaluated sources in order with the delimiter. A source whose path names no node
			/// throws an SmclException here, which lets Element.Evaluate fall through to the next case. Empty values
			/// are not separated: "a", "", "b" gives "a b".
			/// </summary>
			public override Object Evaluate(SmclPathTreeNodeBase context)
			{
				String result = String.Empty;

				foreach(DataSource ds in _DataSources)
				{
					// The delimiter is added only after something non-empty has been written, so
					// leading empty values leave no delimiter: sources "" then "x" give "x".
					if (result != String.Empty) result += _Delimiter;
					result +=  ds.Evaluate(context).ToString();
				}

				return result;
			}

			private String _Delimiter;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Takes three colon-separated lists of equal length: column names, field specs and widths.
		/// Each field spec is split on | into cases and each case on commas into paths; a column
		/// with an empty field spec gets no element. Example: "A:B", "x,y|z:" and "10:20" give one
		/// element A with Width 10 and two cases, paths x,y then z, while B is skipped.
		/// </summary>
		internal SmclDerivedInfoset(String nameCol, String nameField, String portion)
		{
			String[] cols = nameCol.Split(new char[] { ':' }), fields = nameField.Split(new char[] { ':' }), widths = portion.Split(new char[] { ':' });

			// Lists of unequal length throw SmclException carrying all three raw strings.
			if (cols.Length != fields.Length || cols.Length != widths.Length)
				throw new SmclException("namecol-namefield-portion inconsistency", nameCol, nameField, portion);

			for (Int32 i = 0; i < fields.Length; i ++)
				if (fields[i] != String.Empty)
				{
					Element el = new Element(cols[i], typeof(TextJoiner));
					el.Properties["Width"] = widths[i];

					foreach(String ec in fields[i].Split('|'))
					{
						ElementCase c = el.AddCase();
						foreach(String f in ec.Split(','))
							c.Add(new DataSource(new SmclPath(f)));
					}

					Add(el);
				}
		}
		#endregion

		#region Properties
		public Element this[String elementName]
		{
			get { return (Element)_Elements[elementName]; }
		}
		public ListDictionary Elements
		{
			get { return _Elements; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adding an element whose name already exists replaces the earlier one in its place.
		/// </summary>
		public void Add(Element el)
		{
			_Elements[el.Name] = el;
		}
		/// <summary>
		/// Throws on the first element found inconsistent or incomplete; the elements after it are
		/// not checked.
		/// </summary>
		public void CheckConsistency(SmclPathTreeNodeBase context)
		{
			foreach (Element el in _Elements.Values)
				el.CheckConsistency(context);
		}
		/// <summary>
		/// Returns one Binder per element, in insertion order. A single element with no successful
		/// case makes the whole call throw.
		/// </summary>
		public Binder[] Evaluate(SmclPathTreeNodeBase context)
		{
			ArrayList list = new ArrayList();

			foreach (DictionaryEntry entry in _Elements)
				list.Add(((Element)entry.Value).Evaluate(context));

			return ((Binder[])list.ToArray(typeof(Binder)));
		}
		/// <summary>
		/// Enumerates the Element objects themselves, not dictionary entries.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return  _Elements.Values.GetEnumerator();
		}
		#endregion

		#region Fields
		private readonly ListDictionary _Elements = new ListDictionary();
		#endregion
	}
	#endregion

	#region SmclSequenceNodeType
	/// <summary>
	/// Node type whose children are built from the child elements of its definition, in document
	/// order.
	/// </summary>
	[ChildrenType(typeof(SmclNodeType))]
	public class SmclSequenceNodeType : SmclNodeType
	{
		protected internal SmclSequenceNodeType(SmclNodeType parent, XmlElement smclDef, IdMapper xsdDefMap)
			: base(parent, smclDef, xsdDefMap)
		{
		}
		public new SmclNodeType[] Children
		{
			get { return (SmclNodeType[])base.Children; }
		}
		protected override void CreateChildren()
		{
			ArrayList nodes = new ArrayList();
			// The * step selects element children only, so text and comments in the definition
			// produce no nodes.
			foreach (XmlElement e in SmclDef.SelectNodes("*"))
				nodes.Add(CreateNodeTypeObject(e));
			SetChildren(nodes);
		}
		public SmclDerivedInfoset Summary
		{
			get
			{
				// Built once, on first access. When NAMEFIELD is empty and NODE is not true, null
				// is returned and this test runs again on every access. With NODE true and
				// NAMEFIELD empty, the single empty field gives an infoset with no elements.
				if (_Summary == null)
				{
					// NAMEFIELD — единственный атрибут, наличие которого однозначно определяет необходимость
					// вычисления производного информационного блока. Если он пуст, то NAMECOL и PORTION не учитываются
					if (this["NAMEFIELD"] != String.Empty || SmclNormFormats.ToBoolean(this["NODE"], false))
					{
						_Summary = new SmclDerivedInfoset(this["NAMECOL"], this["NAMEFIELD"], this["PORTION"]);
						// Checking against this node means that states are gathered along each
						// path only up to this node.
						_Summary.CheckConsistency(this);
					}
				}

				return _Summary;
			}
		}
		private SmclDerivedInfoset _Summary; 
	}
	#endregion

	#region #class SmclForm
	/// <summary>
	/// Root node type of a form. Instances come only from Load, since the constructor is private.
	/// </summary>
	public class SmclForm : SmclSequenceNodeType
	{
		#region Constructors & Destructor
		/// <summary>
		/// The static helpers run first: the base receives the DOCUMENT element and a mapping built
		/// from the compiled XSD before any field here is set. _NSMgr must be assigned before
		/// LoadVocabularies, because the XPath query there uses NSMgr.
		/// </summary>
		private SmclForm(SmclEnv env, XmlDocument smclDef, IdMapper elementTypes, XmlSchema xsd) : base(null, GetDocElement(smclDef), GetDocMapping(smclDef, xsd))
		{
			Env = env;
			_ElementTypes = elementTypes;
			_NSMgr = SmclNamespaces.CreateManager(smclDef.NameTable);
			_SchemaCache = env.NewSchemaCollection();
			// The XSD joins the schema collection of the form only when document validation is
			// switched on; GetHelper passes this collection to every helper it creates.
			if (SmclOptions.ValidateDocumentsAgainstXsd) _SchemaCache.Add(xsd);

			LoadVocabularies(_XsdDefMap);
			CreateChildrenMap();
		}
		#endregion
 
		#region Properties
		/// <summary>
		/// Looks up node types by XSD id; the form itself is included, since CreateChildrenMap
		/// starts from this.
		/// </summary>
		public SmclNodeType this[string id]
		{
			get { return (SmclNodeType)_ChildrenMap[id]; }
		}
		public DateTime DateCreated
		{
			get { return (DateTime)SmclNormFormats.XsdToClsType(base["DATACREATE"], typeof(DateTime)); }
		}
		[ProvidesSnapshotData]
		public string Name
		{
			get { return base["NAME"]; }
		}
		public XmlNamespaceManager NSMgr
		{
			get { return _NSMgr; }
		}
		public string Version
		{
			// получить версию формы
			get { return base["VERSION"]; }
		}
		public Hashtable Vocabularies
		{
			get { return _Vocabularies; }
		}
		[Obsolete]
		public XmlSchema Xsd
		{
			get { return null; }
		}
		#endregion

		#region Methods
		// созд. инст. обработчика, сконф-го с формой
		public SmclXsltHelper GetHelper()
		{
			// Each call builds a new helper that shares this form's schema collection and map of
			// element types.
			return new SmclXsltHelper(Env, _SchemaCache, _ElementTypes);
		}
		// проверить, что заданный элемент формы имеет среди своих предков элемент, соотв. указанному типу
		public bool IsSmclSubclassOf(XmlElement smclDef, string className)
		{
			// The element must come from this form's own document. Its id attribute picks a schema
			// type, and that type's chain of base types is walked until one is named className.
			// Returns false when the id is unmapped or no type in the chain has that name.
			if (smclDef.OwnerDocument != SmclDef.OwnerDocument) throw new ArgumentException("Doesn't belong to this form", "smclDef");
			XmlSchemaType t = (XmlSchemaType)_ElementTypes[smclDef.GetAttribute("id")];
			while (t != null && t.Name != className)
				t = (XmlSchemaType)t.BaseSchemaType;
			return t != null;
		}

		// считать файл с описанием формы из файла или из кеша (с диагн. сообщениями)
		public static SmclForm Load(string filename)
		{
			// Uses SmclEnv.Default.
			return Load(SmclEnv.Default, filename);
		}
		/// <summary>
		/// Returns the cached form when one exists for this exact filename string. Otherwise it
		/// reuses the normalized XML and XSD from the URI cache when both are there, or rebuilds
		/// them. The source is normalized, validated and stored under the #norm fragment, with the
		/// source and every resolved reference as dependencies. It is then transformed to an XSD
		/// stored under #xsd, with #norm as its dependency, and both paths end by compiling the
		/// XSD.
		/// </summary>
		public static SmclForm Load(SmclEnv env, string filename)
		{
			// сверяемся с кэшем объектов
			if (ObjectCache[filename] != null)
				return (SmclForm)ObjectCache[filename];

			// формируем абс. имя
			Uri uri = new Uri(filename);

			// готовим Xslt-обработчик (в т. ч. пустую пачку схем)
			XmlDocument smclDef = new XmlDocument();
			SmclXsltHelper helper;
			IdMapper elementTypes = null;
			XmlSchema xsd;
			XmlSchemaCollection schemas = env.NewSchemaCollection();
			// This first helper has no element types yet; it is replaced below once the reader has
			// collected them.
			helper = new SmclXsltHelper(env, schemas, null);

			// пробуем взять форму из кэша
			if ((xsd = LoadFromCache(helper, uri, smclDef, ref elementTypes)) == null)
			{
				// несоответствие — перерабатываем исходный файл, получаем XML (1)
				SmclFormReader smclFormReader = new SmclFormReader(helper, filename);
				// Loading drives the reader to the end, so IsValid and ElementTypes are complete
				// only after this call.
				smclDef.Load(smclFormReader);
				// Invalid input stops here with SmclException, before anything is cached.
				if (! smclFormReader.IsValid) ValidationFailure("XSD");

				// помещаем XML (1) в кэш
				UriCacheEntry cache = helper.XmlResolver.UriCache[new Uri(uri, "#norm")];
				cache.Put(smclDef.OuterXml);
				cache.AddDependency(uri);
				foreach (Uri refdUri in helper.ResolvedReferences) cache.AddDependency(refdUri);

				if (Debug.DebugOutput.Enabled)
					Debug.DebugOutput.Dump(smclDef.OuterXml, "form");

				// проверка XSD и пр. формируют рабочие XSD (2) и ElementTypes (3) на основе XML (1)
				helper = new SmclXsltHelper(env, schemas, elementTypes = smclFormReader.ElementTypes);
				
				// формируем XSD (2)
				XPathNavigator smclDefNav = smclDef.CreateNavigator();
				XsltArgumentList args;
				// The same transform and arguments produce both the debug dump and the cached XSD.
				XslTransform transform = helper.CreateXsltTransform("res://xml/smcl-norm to xsd.xslt", out args);
				{
					// выводим XSD (2) в поток отладочного вывода
					if (Debug.DebugOutput.Enabled)
						using(Stream wr = Debug.DebugOutput.GetDumpFile("doc-xsd.xsd"))
							transform.Transform(smclDefNav, args, wr);

					// выводим XSD (2) в файл кэша
					cache = helper.XmlResolver.UriCache[new Uri(uri, "#xsd")];
					using(StreamWriter wr = cache.Put())
						transform.Transform(smclDefNav, args, wr);
					cache.AddDependency(new Uri(uri, "#norm"));

					// загружаем XSD (2) из файла
					xsd = LoadFromCache(helper, uri, smclDef, ref elementTypes);
					// A null here means the entries just written could not be read back.
					if (xsd == null) throw new InvalidOperationException("Uri cache was unable to deliver a set of documents just built");
				}
			}

			// помещаем новый объект в кэш объектов
			SmclForm form = new SmclForm(env, smclDef, elementTypes, xsd);
			// The cache key is the filename alone, so a later Load with a different env returns
			// this same form.
			ObjectCache[filename] = form;

			return form;
		}

		// создать карту дочерних элементов
		private void AppendToChildrenMap(SmclNodeType node)
		{
			// Keyed by the node's XSD id; the recursion visits children depth-first.
			_ChildrenMap[node.XsdDef.Id] = node;
			if (node.Children != null)
				foreach (SmclNodeType sn in node.Children)
					AppendToChildrenMap(sn);
		}
		private void CreateChildrenMap()
		{
			// Cleared first, so rebuilding the map keeps no entries from an earlier node tree.
			_ChildrenMap.Clear();
			AppendToChildrenMap(this);
		}
		// получить XML-элемент определения формы
		private static XmlElement GetDocElement(XmlDocument smclDef)
		{
			// Returns null when the document has no ROOT/DOCUMENT element in the smcl namespace.
			return (XmlElement)smclDef.SelectSingleNode("/smcl:ROOT/smcl:DOCUMENT", SmclNamespaces.CreateManager(smclDef.NameTable));
		}

		// сформировать сопоставление элементов XSD-описания формы и XML-описания формы
		private static IdMapper GetDocMapping(XmlDocument smclDef, XmlSchema xsd)
		{
			// Maps two schema elements in the smcl-document namespace: the one named by the NAME
			// attribute of DOCUMENT, and vocabularies. The base constructor uses this mapping to
			// find XSD definitions.
			IdMapper docMapping = new IdMapper(typeof(XmlSchemaElement));
			docMapping.Add((XmlSchemaElement)xsd.Elements[new XmlQualifiedName(GetDocElement(smclDef).GetAttribute("NAME"), "urn:schemas-evnorio-ru:smcl-document")]);
			docMapping.Add((XmlSchemaElement)xsd.Elements[new XmlQualifiedName("vocabularies", "urn:schemas-evnorio-ru:smcl-document")]);
			return docMapping;
		}

		// получить уже затабуличенную копию формы с заранее подготовленными объектами
		private static XmlSchema LoadFromCache(SmclXsltHelper helper, Uri uri, XmlDocument smclDef, ref IdMapper elementTypes)
		{
			// Both the #norm and the #xsd entries must exist; if either is missing the result is
			// null, and the caller rebuilds them.
			using(TextReader norm = helper.XmlResolver.UriCache[new Uri(uri, "#norm")].GetTextReader())
				using(TextReader xsd = helper.XmlResolver.UriCache[new Uri(uri, "#xsd")].GetTextReader())
				{
					if (norm == null || xsd == null) return null;

					// Element types are unknown only on a pure cache hit; then the normalized XML
					// is read into smclDef through SmclFormReader, which collects them.
					if (elementTypes == null)
					{
						SmclFormReader normReader = new SmclFormReader(helper, new Uri(uri, "#norm").ToString());
						smclDef.Load(normReader);
						elementTypes = normReader.ElementTypes;
					}

					// With no validation handler, Read and Compile throw on schema errors instead
					// of reporting them.
					XmlSchema res = XmlSchema.Read(new XmlTextReader(xsd), null);
					res.Compile(null);
					return res;
				}
		}

		// создать/пополнить набор словарей формы
		private void LoadVocabularies(IdMapper xsdDefMap)
		{
			// Cleared first. Vocabularies are keyed by their id attribute, and a duplicate id
			// makes Hashtable.Add throw ArgumentException.
			_Vocabularies.Clear();

			foreach (XmlElement xel in SmclDef.SelectNodes("/smcl:ROOT/smcl:VOCABULARY", NSMgr))
				_Vocabularies.Add(xel.GetAttribute("id"), new SmclVocabulary(xel, xsdDefMap));
		}
		// породить исключительную ситуацию завершения валидации
		private static void ValidationFailure(string validationType)
		{
			// Always throws; validationType names the check that failed.
			throw new SmclException("form validation failure", validationType);
		}
		#endregion

		#region Fields

		public readonly SmclEnv Env;

		/// <summary>
		/// Maps element ids to the schema types recorded by SmclFormReader.
		/// </summary>
		private readonly IdMapper _ElementTypes;
		private readonly IdMapper _ChildrenMap = new IdMapper(typeof(SmclNodeType));
		/// <summary>
		/// Static and shared by every form, with entries keyed by filename.
		/// </summary>
		public static readonly ObjectCache ObjectCache = new ObjectCache(typeof(SmclForm));
		private readonly XmlNamespaceManager _NSMgr;
		private readonly XmlSchemaCollection _SchemaCache;
		private readonly Hashtable _Vocabularies = new Hashtable();

		#endregion
	}
	#endregion
}

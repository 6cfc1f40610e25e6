/*
 * Describes a leaf node type of a form, one with no children, built from its definition attributes
 * and its XSD simple type. The constructor resolves an optional vocabulary lookup, reads the
 * restriction facets and converts the XSD default into the node's CLR value type. It also derives
 * Use from FILLABILITY and EDIT and rejects any combination it does not support. Leader is
 * resolved from a path on first use, and Lookup falls back to the leader when the node has no
 * lookup of its own.
 */
using System;
using System.Xml;
using System.Xml.Schema;

namespace Evnorio.Smcl.SOM
{
	[ChildrenType(null)]
	public class SmclSimpleNodeType : SmclNodeType
	{
		protected internal SmclSimpleNodeType(SmclNodeType parent, XmlElement smclDef, IdMapper xsdDefMap) : base(parent, smclDef, xsdDefMap)
		{
			if (this["voc-ref"] != String.Empty)
			{
				// voc-ref must name a vocabulary loaded by the root form.
				_Lookup = new SmclVocabularyAccessor((SmclVocabulary)Root.Vocabularies[this["voc-ref"]], this["COLUMND"], this["COLUMNS"]);
				_Lookup.Index = SmclVocabularyAccessor.FilterHashtableKeys(_Lookup.Index, ValueType);
			}

			// The XSD type must be a simple type defined by restriction; any other shape fails
			// these casts.
			_Facets = new SmclNodeTypeFacets(((XmlSchemaSimpleTypeRestriction)((XmlSchemaSimpleType)XsdDef.SchemaType).Content).Facets);

			// Only the exact value false makes the node non-editable; an empty EDIT counts as
			// editable.
			bool editable = this["EDIT"] != "false";

			if (XsdDef.DefaultValue != null)
			{
				_DefaultValue = (IComparable)SmclNormFormats.XsdToClsType(XsdDef.DefaultValue, ValueType);
			}

			// Allowed pairs: OPTIONAL with any EDIT gives Optional; empty or REQUIRED needs an
			// editable node; PROHIBITED needs a non-editable one and drops the default. Example:
			// REQUIRED with EDIT false jumps to default and throws.
			switch (this["FILLABILITY"])
			{
				case "OPTIONAL":
					_Use = editable ? SimpleNodeUse.Optional : SimpleNodeUse.Optional;
					break;
				case "":
				case "REQUIRED":
					if (editable)
						_Use = SimpleNodeUse.Required;
					else
						goto default;
					break;
				case "PROHIBITED":
					if (! editable)
					{
						_Use = SimpleNodeUse.Prohibited;
						_DefaultValue = null;
						break;
					}
					else
						goto default;
				default:
					throw new SmclException("unsupported fillability edit", TypeName, Name, this["FILLABILITY"], this["EDIT"]);
			}
		}

		#region Properties
		public IComparable DefaultValue
		{
			get { return _DefaultValue; }
		}
		public SmclNodeTypeFacets Facets
		{
			get { return _Facets; }
		}
		public bool IsReadOnly
		{
			get	{ return Use == SimpleNodeUse.Prohibited; }
		}

		public SmclSimpleNodeType Leader
		{
			get
			{
				// The flag also caches a null leader, so an empty LEADER is checked only once.
				if (! _LeaderAssigned)
				{
					if (this["LEADER"] != String.Empty)
						_Leader = (SmclSimpleNodeType)new SmclPath(this["LEADER"]).EvaluateRoot(this);
					_LeaderAssigned = true;
				}

				return _Leader;
			}
		}
		public SmclVocabularyAccessor Lookup
		{
			// Uses its own lookup first, then the leader's, which may in turn come from that
			// leader's own leader.
			get { return _Lookup != null ? _Lookup : Leader != null ? Leader.Lookup : null; }
		}
		public ushort PosField
		{
			// Parsed on every access: an empty or non-numeric POSFIELD throws FormatException, and
			// a value over 65535 throws OverflowException.
			get { return ushort.Parse(this["POSFIELD"]); }
		}
		public SimpleNodeUse Use
		{
			get { return _Use; }
		}
		public Type ValueType
		{
			get	{ return ((XmlSchemaSimpleType)XsdDef.SchemaType).Datatype.ValueType; }
		}
		#endregion

		#region Fields
		private readonly IComparable _DefaultValue;
		private readonly SmclNodeTypeFacets _Facets;
		private readonly SmclVocabularyAccessor _Lookup;
		private SmclSimpleNodeType _Leader;
		private bool _LeaderAssigned;
		private readonly SimpleNodeUse _Use;
		#endregion
	}
}

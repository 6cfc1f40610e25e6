using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Specialized;

namespace Evnorio.Smcl
{
	/// <summary>
	/// Maps schema object ids to the schema objects of a given base type.
	/// </summary>
	public class IdMapper: NameObjectCollectionBase
	{
		private readonly Type _BaseType;

		/// <summary>
		/// Initializes the new instance of the class ensuring the specific
		/// <see cref="System.Type"/> adherence of the elements
		/// </summary>
		public IdMapper(Type baseType)
		{
			_BaseType = baseType;
		}

		/// <summary>
		/// Initializes the new instance of the class, which obtains 
		/// a root element look-up from the schema going one step onwards.
		/// </summary>
		/// <param name="schema"></param>
		public IdMapper(XmlSchema schema, XmlQualifiedName rootElement)
		{
			// Any schema object is accepted. Only the elements reached from the root are
			// registered.
			_BaseType = typeof(XmlSchemaObject);
			Add((XmlSchemaElement)schema.Elements[rootElement]);
		}

		private object CheckType(object v) 
		{
			// A null value always passes the check, so an unknown id reads as null instead of
			// throwing.
			if (v == null || v.GetType()==_BaseType || v.GetType().IsSubclassOf(_BaseType)) 
				return v;
							
			throw new ArgumentException(
					string.Format(
						"IdMapper BaseType violation: {0} doesn't relate to {1}",
						v.GetType().Name,
						_BaseType.Name
					), "value");
		}

		public object this[string id] 
		{
			get { return CheckType(base.BaseGet(id)); }
			set { base.BaseSet(id, CheckType(value)); }
		}

		public void Clear() { base.BaseClear(); }

		public void Add(XmlSchemaAnnotated v) 
		{
			// Objects without an id are skipped but still traversed, so ids nested under them are
			// found.
			if (v.Id!=null && v.Id!=String.Empty) 
				this[v.Id] = v;
		}

		public void Add(XmlSchemaElement xsdDef) 
		{
			Add((XmlSchemaAnnotated)xsdDef);
			// Only complex types whose particle is a sequence, choice or all are walked; one with no
			// particle (attributes or simple content only) has nothing to walk. Any other particle
			// fails the cast.
			if (xsdDef.SchemaType is XmlSchemaComplexType && ((XmlSchemaComplexType)xsdDef.SchemaType).Particle != null) 
				Add((XmlSchemaGroupBase)((XmlSchemaComplexType)xsdDef.SchemaType).Particle);
		}

		public void Add(XmlSchemaGroupBase particle) 
		{
			// Nested groups are descended into, so ids at any depth under the root become
			// reachable.
			foreach(XmlSchemaObject toplevel in particle.Items)
			{
				if (toplevel is XmlSchemaElement) Add((XmlSchemaElement)toplevel);
				if (toplevel is XmlSchemaGroupBase) Add((XmlSchemaGroupBase)toplevel);
			}
		}

	}

}

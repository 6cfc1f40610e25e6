/*
 * Base for layout tree objects. Each object finds its owning layout and its nearest subform
 * through its parents, derives a title from its DOM node, and writes itself as XML by reflection.
 * Serialize reads the XmlSerializable marks through a SerTypeInfo cached per type; it sorts marked
 * fields and properties into attributes, child elements, or members decided by each value.
 * Attributes are written first, then the OnSerialize hook runs, then child elements are written
 * recursively, and the root flushes the writer.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Reflection;

namespace Evnorio.Smcl.UI
{
	/// <stereotype>
	///   Structure
	/// </stereotype>
	/// <stereotype>
	///   LinkSource
	/// </stereotype>
	public abstract class SmclLayoutObjectBase: SmclTreeNodeBase
	{
		//
		// Fields
		//
		/// <directed>
		/// 0..1 Evnorio.SMCL.DOM.SmclNode
		/// </directed>
		/// <supplierCardinality>0..1</supplierCardinality>
		protected Evnorio.Smcl.DOM.SmclNode _DataSource = null;
		/// <summary>
		/// Filled on first use from the parent chain and then kept, so a node that is later moved
		/// keeps its first layout.
		/// </summary>
		private SmclLayout _OwnerLayout = null;
		private string _Title = null;

		//
		//::constructors
		//
		/// <attribute name="tree">
		///  true
		/// </attribute>
		protected SmclLayoutObjectBase(SmclLayoutObjectBase parent): base(parent)
		{}

		//
		// Properties
		//
		public virtual SmclLayout OwnerLayout 
		{
			get
			{
				if (_OwnerLayout != null || Parent==null)
					return _OwnerLayout;
				return _OwnerLayout = Parent.OwnerLayout;
			}
		}

		/// <directed>
		/// true
		/// </directed>
		public SmclLayoutObjectBase Parent
		{
			get { return (SmclLayoutObjectBase)base.Parent; }
		}

		public SmclSubform ParentSubform
		{
			get
			{
				// Climbs past any parents that are not subforms. A root returns null.
				if (Parent!=null && !(Parent is SmclSubform))
					return Parent.ParentSubform;
				return (SmclSubform)Parent;
			}
		}

		[XmlSerializable]
		public string Title
		{
			get
			{
				if (_Title == null)
				{
					// Without an explicit title, the result is null when there is no data source,
					// when NOTITLE is true, or when the node type title is empty. Otherwise
					// DefaultTitle is used.
					return _DataSource==null ||
						SmclNormFormats.ToBoolean(_DataSource.NodeType["NOTITLE"],
							false)==true ||
						_DataSource.NodeType.Title==string.Empty? null:
							DefaultTitle;
				}
				return _Title;
			}
			set
			{
				_Title = value;
				OnValueChange();
			}
		}

		//
		// Operations
		//
		/// <operation name="ChildrenType">
		///    SmclLayoutObjectBase
		/// </operation>
		override public void Serialize(System.Xml.XmlWriter writer)
		{
			// Types without an XmlSerializable class mark produce no output at all.
			SerTypeInfo typeInfo = GetSerTypeInfo(GetType());
			if (typeInfo == null)
				// SmclLayoutObjectBase derivatives are not XmlSerializable --
				// no XmlSerializableAttribute is specified.
				return;

			SerMemberValue[] attributes, elements;
			typeInfo.Evaluate(this, out attributes, out elements);

			//
			// Write start element
			writer.WriteStartElement(typeInfo.Name, "urn:schemas-evnorio-ru:smcl-ui-layout");

			//
			// Write attributes
			foreach (SerMemberValue val in attributes)
			{
				foreach (object attribute in val.Value)
				{
					writer.WriteAttributeString(val.Name, SmclNormFormats.ClsToXsdType(attribute));
					// Only the first item of a collection is written as an attribute value.
					break; // Only one value is supported.
				}
			}

			//
			// Descendant-specific hook.
			OnSerialize(writer);

			//
			// Write element members
			foreach (SerMemberValue val in elements)
			{
				foreach (object element in val.Value)
				{
					// Element items that are not tree nodes are skipped silently.
					if (element is SmclTreeNodeBase)
						((SmclTreeNodeBase)element).Serialize(writer);
				}
			}

			//
			// Flush the stream on the most-ascendant node
			writer.WriteEndElement();
			// Only the root flushes, so nested calls leave the writer open for their parent.
			if (Parent==null)
				writer.Flush();
		}

		//
		// Implementation
		//
		static IDictionary _SerTypeInfoCache = new Hashtable();

		/// <summary>
		/// A null result is cached as well, so unmarked types are looked up by reflection only
		/// once.
		/// </summary>
		protected static SerTypeInfo GetSerTypeInfo(Type type)
		{
			if (!_SerTypeInfoCache.Contains(type))
				_SerTypeInfoCache[type] = SerTypeInfo.Create(type);
			return (SerTypeInfo) _SerTypeInfoCache[type];
		}

		protected class SerTypeInfo
		{
			public readonly string Name;
			public readonly IDictionary
				Attributes = new ListDictionary(),
				Elements = new ListDictionary(),
				Tentative = new ListDictionary();

			SerTypeInfo(Type type, string name)
			{
				Name = name;

				foreach (MemberInfo member in
					type.FindMembers(
						MemberTypes.Field | MemberTypes.Property,
						BindingFlags.Public | BindingFlags.NonPublic |
						BindingFlags.Instance, delegate {return true;}, null))
				{
					string serName = GetSerializationName(member);
					if (serName != null)
					{
						MemberInfo get = null;
						Type valueType = null;
						switch (member.MemberType)
						{
						case MemberTypes.Field:
							get = member;
							valueType = ((FieldInfo)member).FieldType;
							break;
						case MemberTypes.Property:
							// The getter is taken even when it is non-public, which lets private
							// marked properties such as DataSourceType serialize.
							get = ((PropertyInfo)member).GetGetMethod(true);
							valueType = ((MethodInfo)get).ReturnType;
							break;
						}
						// Value types and strings always become attributes, and arrays always
						// become elements. Any other type is decided per value in Evaluate. In
						// SmclVerticalLayout, for example, Tables becomes an element and
						// DataSourceType becomes an attribute.
						if (valueType.IsValueType || typeof(string).IsAssignableFrom(valueType))
							Attributes[serName] = get;
						else if (valueType.IsSubclassOf(typeof(Array)))
							Elements[serName] = get;
						else
							Tentative[serName] = get;
					}
				}
			}

			public static SerTypeInfo Create(Type type)
			{
				string name = GetSerializationName(type);
				return name==null? null: new SerTypeInfo(type, name);
			}

			public void Evaluate(object obj,
				out SerMemberValue[] attributes, out SerMemberValue[] elements)
			{
				ArrayList
					attVals = new ArrayList(Evaluate(obj, Attributes)),
					elemVals = new ArrayList(Evaluate(obj, Elements));

				// Values in the Tentative group go to elements when they are collections or
				// serializable objects, and to attributes otherwise.
				SerMemberValue[] tentVals = Evaluate(obj, Tentative);
				foreach (SerMemberValue tentVal in tentVals)
				{
					if (tentVal.IsElement)
						elemVals.Add(tentVal);
					else
						attVals.Add(tentVal);
				}

				attributes = (SerMemberValue[])attVals.ToArray(typeof(SerMemberValue));
				elements = (SerMemberValue[])elemVals.ToArray(typeof(SerMemberValue));
			}

			public static SerMemberValue[] Evaluate(object obj, IDictionary members)
			{
				ArrayList ret = new ArrayList(members.Count);
				foreach (DictionaryEntry item in members)
				{
					SerMemberValue smv = new SerMemberValue((MemberInfo)item.Value, (string)item.Key);
					object value = GetValue(obj, smv.Member);
					// Null values are dropped, so no attribute or element is written for them.
					if (value != null)
					{
						if (value is ICollection)
						{
							smv.Value = (ICollection) value;
							smv.IsElement = true;
						}
						else
						{
							smv.Value = new object[] { value };
							// A single object counts as an element only if its own type carries
							// the class mark.
							smv.IsElement = SmclLayoutObjectBase.GetSerTypeInfo(value.GetType())!=null;
						}
						ret.Add(smv);
					}
				}
				return (SerMemberValue[]) ret.ToArray(typeof(SerMemberValue));
			}

			public static object GetValue(object obj, MemberInfo member)
			{
				if (member is FieldInfo)
				{
					return ((FieldInfo)member).GetValue(obj);
				}
				else if (member is MethodInfo)
				{
					return ((MethodInfo)member).Invoke(obj, new object[] {});
				}
				return null;
			}

			protected static string GetSerializationName(MemberInfo what)
			{
				XmlSerializableAttribute att = (XmlSerializableAttribute)
					Attribute.GetCustomAttribute(what, typeof(XmlSerializableAttribute));
				if (att != null)
				{
					if (att.Name == string.Empty)
					{
						string name = what.Name;
						// Leading underscores are removed from a member name, so _Title is
						// serialized as Title.
						while (name[0] == '_')
							name = name.Substring(1);
						return name;
					}
					return att.Name;
				}
				return null;
			}
		}

		protected class SerMemberValue
		{
			public bool IsElement;
			public readonly MemberInfo Member;
			public readonly string Name;
			public ICollection Value;

			public SerMemberValue(MemberInfo member, string name)
			{
				Member = member;
				Name = name;
			}
		}

		/// <summary>
		/// Throws when there is no data source; the Title getter checks for that before it gets
		/// here.
		/// </summary>
		virtual protected string DefaultTitle
		{
			get { return _DataSource.NodeType.Title; }
		}
	}
}

/*
 * Base for node types built from an SMCL definition element, each paired with the XSD schema
 * element found in the id map under the definition's id attribute. Named properties read
 * attributes of the definition element. CreateNodeTypeObject turns a child definition into the
 * matching concrete node type, with this node as its parent.
 */
using System;
using System.Xml;
using System.Xml.Schema;

namespace Evnorio.Smcl.SOM {
	public abstract class SmclNodeType : SmclPathTreeNodeBase {
		private readonly XmlElement _SmclDef;
		private readonly XmlSchemaElement _XsdDef;
		protected readonly IdMapper _XsdDefMap;

		protected SmclNodeType (SmclNodeType parent, XmlElement smclDef, IdMapper xsdDefMap) : base(parent) {
			_SmclDef = smclDef;
			_XsdDef = (XmlSchemaElement)xsdDefMap[smclDef.GetAttribute("id")];
			_XsdDefMap = xsdDefMap;
		}

		public string this [string attrName] {
			get {
				// XmlElement.GetAttribute returns an empty string for a missing attribute, not
				// null.
				return _SmclDef.GetAttribute(attrName);
			}
		}

		public string Id {
			get {
				return this["id"];
			}
		}

		public override string Name {
			get {
				return this["NAME"];
			}
		}

		public new SmclNodeType Parent {
			get {
				return (SmclNodeType)base.Parent;
			}
		}

		public ushort PosTitle {
			get {
				// Throws if POSTITLE is missing, not numeric or outside 0 to 65535.
				return UInt16.Parse(this["POSTITLE"]);
			}
		}

		public new SmclForm Root {
			get {
				return (SmclForm)base.Root;
			}
		}

		public XmlElement SmclDef {
			get {
				return _SmclDef;
			}
		}

		public string Title {
			get {
				return this["TITLE"];
			}
		}

		public string TypeName {
			get {
				return _SmclDef.LocalName;
			}
		}

		public XmlSchemaElement XsdDef {
			get {
				return _XsdDef;
			}
		}

		protected SmclNodeType CreateNodeTypeObject (XmlElement smclDef) {
			// The kinds are checked in order, so a definition that matches several becomes the
			// first. An element named TABLE becomes a sequence unless it is a SimpleNode subclass.
			if (Root.IsSmclSubclassOf(smclDef, "SimpleNode")) {
				return new SmclSimpleNodeType(this, smclDef, _XsdDefMap);
			}
			if (Root.IsSmclSubclassOf(smclDef, "SequenceNode") || smclDef.LocalName == "TABLE") {
				return new SmclSequenceNodeType(this, smclDef, _XsdDefMap);
			}
			if (Root.IsSmclSubclassOf(smclDef, "ChoiceNode")) {
				return new SmclChoiceNodeType(this, smclDef, _XsdDefMap);
			}
			throw new NotSupportedException(smclDef.Name +" elements are not supported");
		}

		internal void SetAttribute(string name, string value) {
			// Writes into the definition element itself, so the indexer returns the new value
			// afterwards.
			SmclDef.SetAttribute(name, value);
		}
	} // SmclNodeType
} // Evnorio.Smcl.SOM

namespace Evnorio.Smcl.DOM
{
	using System;
	using System.Xml;

	using Evnorio.Smcl.SOM;

	/// <summary>A node of an SMCL document, typed by its <see cref="SmclNodeType"/>.</summary>
	public abstract class SmclNode : SmclPathTreeNodeBase
	{
		static long _LastID = -1;
		readonly long _ID = System.Threading.Interlocked.Increment(ref _LastID);
		readonly SmclNodeType _NodeType;
		bool _WasLoaded;
		ISmclDuplicable _CardinalityEnforcer;

		protected internal SmclNode(SmclComplexNode parent, SmclNodeType nodeType) : base(parent)
		{
			_NodeType = nodeType;
		}

		public SmclNodeType NodeType
		{
			get { return _NodeType; }
		}

		/// <summary>Identifies the node for its lifetime; unique in the process.</summary>
		public long ID
		{
			get { return _ID; }
		}

		public override string Name
		{
			get { return NodeType.Name; }
		}

		public new SmclDocument Root
		{
			get { return (SmclDocument)base.Root; }
		}

		/// <summary>A flattened node is transparent for name lookup and XML: only its content shows.</summary>
		public virtual bool Flatten
		{
			get { return false; }
		}

		/// <summary>True when the node is left out of the saved document.</summary>
		public abstract bool Omit { get; }

		public bool WasLoaded
		{
			get { return _WasLoaded; }
		}

		/// <summary>Adds and removes siblings of this node's type within the bounds of its schema element.</summary>
		public ISmclDuplicable CardinalityEnforcer
		{
			get { return _CardinalityEnforcer == null ? _CardinalityEnforcer = new Enforcer(this) : _CardinalityEnforcer; }
		}

		/// <exception cref="SmclException">If this node or a child breaks its node type.</exception>
		public virtual void AssertValid()
		{
			if (Children != null)
				foreach (SmclNode node in Children)
					node.AssertValid();
		}

		public void AssertType(string typeName)
		{
			if (NodeType.TypeName != typeName)
				throw new SmclException("unexpected node type", this, NodeType.TypeName, typeName);
		}

		protected static void AssertXmlReaderNodeType(XmlReader r, params XmlNodeType[] expected)
		{
			if (Array.IndexOf(expected, r.NodeType) < 0)
				throw new XmlException(string.Format("Unexpected {0} \"{1}\" in a document", r.NodeType, r.Name));
		}

		/// <summary>Overrides read the content and end here, on the end tag.</summary>
		protected internal virtual void Load(XmlReader reader)
		{
			_WasLoaded = true;
		}

		public override void Serialize(XmlWriter writer)
		{
			if (Omit)
				return;
			if (Flatten)
				SerializeContent(writer);
			else
			{
				writer.WriteStartElement(NodeType.Name, SmclNamespaces.Document);
				SerializeContent(writer);
				writer.WriteEndElement();
			}
		}

		protected abstract void SerializeContent(XmlWriter writer);

		/// <summary>Counts the siblings of the node's type against the node type's minOccurs (at least 1) and maxOccurs.</summary>
		sealed class Enforcer : MarshalByRefObject, ISmclDuplicable
		{
			readonly SmclNode _Node;

			internal Enforcer(SmclNode node)
			{
				_Node = node;
			}

			SmclSequenceNode Parent
			{
				get { return _Node.Parent as SmclSequenceNode; }
			}

			int Count
			{
				get
				{
					int n = 0;
					foreach (SmclNode sibling in Parent.Children)
						if (sibling.NodeType == _Node.NodeType)
							n++;
					return n;
				}
			}

			decimal Max
			{
				get { return _Node.NodeType.XsdDef.MaxOccursString == "unbounded" ? decimal.MaxValue : _Node.NodeType.XsdDef.MaxOccurs; }
			}

			public bool CanDuplicate
			{
				get { return Parent != null && Count < Max; }
			}

			public bool CanDelete
			{
				get { return Parent != null && Count > Math.Max(1, _Node.NodeType.XsdDef.MinOccurs); }
			}

			/// <summary>Inserts fresh nodes right after this one, raising one ChildrenChange for all of them.</summary>
			public void Duplicate(int delta)
			{
				if (!CanDuplicate || Count + delta > Max)
					throw new SmclException("cardinality violated", _Node, delta);
				Parent.AddChildNode(_Node, _Node.NodeType, delta);
			}

			public void Delete()
			{
				if (!CanDelete)
					throw new SmclException("cardinality violated", _Node, -1);
				Parent.Children.Remove(_Node);
			}
		}
	}
}

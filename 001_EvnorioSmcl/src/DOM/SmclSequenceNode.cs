namespace Evnorio.Smcl.DOM
{
	using Evnorio.Smcl.SOM;

	/// <summary>A node holding one child per child type of its <see cref="SmclSequenceNodeType"/>.</summary>
	public class SmclSequenceNode : SmclComplexNode
	{
		protected internal SmclSequenceNode(SmclComplexNode parent, SmclNodeType nodeType) : base(parent, nodeType)
		{
		}

		public new SmclSequenceNodeType NodeType
		{
			get { return (SmclSequenceNodeType)base.NodeType; }
		}

		/// <summary>A STRUCTURE or ARRAY item: laid out apart from its parent when its type has a summary.</summary>
		public virtual bool IsTearOff
		{
			get { return NodeType.TypeName == "STRUCTURE" || NodeType.TypeName == "ARRAY"; }
		}

		protected override void CreateChildren()
		{
			CreateEmptyNodeCollection();
			foreach (SmclNodeType t in NodeType.Children)
				AddChildNode(null, t);
		}

		/// <summary>Sets an empty collection whose changes raise <see cref="SmclTreeNodeBase.ChildrenChange"/>.</summary>
		protected void CreateEmptyNodeCollection()
		{
			SmclNodeCollection c = new SmclNodeCollection();
			c.Change += delegate { OnChildrenChange(); };
			SetChildren(c);
		}

		/// <summary>Creates a node of <paramref name="nodeType"/> and inserts it after <paramref name="after"/> (null: at the end).</summary>
		protected internal SmclNode AddChildNode(SmclNode after, SmclNodeType nodeType)
		{
			SmclNode n = CreateNodeObject(nodeType);
			Children.InsertAfter(after, n);
			return n;
		}
	}
}

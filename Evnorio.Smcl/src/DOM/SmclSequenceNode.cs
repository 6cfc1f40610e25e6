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

		/// <summary>Creates <paramref name="count"/> nodes of <paramref name="nodeType"/> and inserts them after <paramref name="after"/> (null: at the end) in one change. Returns the last.</summary>
		protected internal SmclNode AddChildNode(SmclNode after, SmclNodeType nodeType, int count = 1)
		{
			SmclNode[] n = new SmclNode[count];
			for (int i = 0; i < count; i++)
				n[i] = CreateNodeObject(nodeType);
			Children.InsertAfter(after, n);
			return n[count - 1];
		}
	}
}

using System;
using System.Collections;
using System.Reflection;

namespace Evnorio.Smcl.UI
{
	/// <attribute name="nodeRepresentationCount">
	///  '1..*'
	/// </attribute>
	/// <!-- -->
	/// <stereotype>
	///   Aggregation
	/// </stereotype>
	/// <stereotype>
	///   LinkSource
	/// </stereotype>
	[ChildrenType(typeof(SmclNavTreeNode))]
	public class SmclNavTreeNode: SmclTreeNodeBase
	{
		//
		// Fields
		//
		readonly SmclAnchor _Anchor;
		/// <summary>
		/// The delegate is kept in one instance so that a later unsubscribe removes the same
		/// handler.
		/// </summary>
		EventHandler _AnchorTarget_ChildrenChange;
		/// <summary>
		/// The children and the intermediate objects of the last build, let go when a refresh
		/// discards them.
		/// </summary>
		ArrayList _Built, _Watched = new ArrayList();
		

		//
		//::constructors
		//
		public SmclNavTreeNode(ISmclAnchoringPoint boundObject)
			: this(null, boundObject)
		{}

		/// <attribute name="tree">
		///  true
		/// </attribute>
		protected SmclNavTreeNode(SmclNavTreeNode parent, ISmclAnchoringPoint boundObject)
			: this(parent, boundObject.GetAnchor())
		{}

		/// <summary>
		/// The constructor subscribes to the anchor and to its target's children changes, then
		/// builds the children at once.
		/// </summary>
		protected SmclNavTreeNode(SmclNavTreeNode parent, SmclAnchor anchor)
			: base(parent)
		{
			_AnchorTarget_ChildrenChange = new EventHandler(AnchorTarget_ChildrenChange);
			_Anchor = anchor;
			_Anchor.ValueChange+=new EventHandler(Anchor_ValueChange);
			BindChildrenChange(_Anchor.Target);
			Refresh();
		}

		//
		// Properties
		//
		public SmclAnchor Anchor
		{
			get { return _Anchor; }
		}

		public new SmclNavTreeNode [] Children
		{
			get { return (SmclNavTreeNode [])base.Children; }
		}

		protected override void CreateChildren()
		{
			ArrayList children = new ArrayList();
			CreateChildren(children, _Anchor.Target);
			SetChildren(_Built = children);
		}

		//
		// Implementation
		//
		protected void CreateChildren(ArrayList children, object node)
		{
			// A different anchoring point becomes a child node and is not descended into. Its own
			// node handles its contents.
			if (node == null)
				return;

			//
			// NOTE: special case, ignore ISmclAnchoringPoint to avoid cyclic
			// dependencies.
			if (node != _Anchor.Target &&
				node is ISmclAnchoringPoint)
			{
				SmclNavTreeNode child = new SmclNavTreeNode(this, (ISmclAnchoringPoint)node);
				children.Add(child);
			}
			else
			{
				// Intermediate objects are watched so that changes below them also rebuild this
				// node.
				if (node != _Anchor.Target)
				{
					BindChildrenChange(node);
					_Watched.Add(node);
				}
				//
				// NOTE: Yes, this is not good at all.
				foreach (PropertyInfo property in node.GetType().GetProperties())
				{
					if (property.GetCustomAttributes(typeof(SmclNavTreeParticleAttribute),
						false).Length > 0)
					{
						//
						// get childnode
						MethodInfo getm = property.GetGetMethod();
						object value = getm.Invoke(node, new object[] {});
						if (value != null)
						{
							// Array-returning particles are expanded item by item. Anchors become
							// leaf children directly.
							if (getm.ReturnType.IsSubclassOf(typeof(Array)))
							{
								//
								// process membersnode in foreach()
								foreach (object item in (Array)value)
									CreateChildren(children, item);
							}
							else if (getm.ReturnType==typeof(SmclAnchor))
							{
								children.Add(new SmclNavTreeNode(this, (SmclAnchor)value));
							}
							else
								//
								// process scalar node
								CreateChildren(children, value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clearing the children forces CreateChildren on the next access. The discarded children
		/// and the objects watched for them are let go first.
		/// </summary>
		protected override bool OnRefresh()
		{
			Unbind();
			SetChildren(null);
			return true;
		}

		void Unbind()
		{
			foreach (object node in _Watched)
				if (node is SmclTreeNodeBase)
					((SmclTreeNodeBase)node).ChildrenChange-=
						_AnchorTarget_ChildrenChange;
			_Watched.Clear();
			if (_Built != null)
				foreach (SmclNavTreeNode child in _Built)
					child.Release();
			_Built = null;
		}

		/// <summary>
		/// A discarded node no longer follows its anchor, its target or anything below them.
		/// </summary>
		void Release()
		{
			_Anchor.ValueChange-=new EventHandler(Anchor_ValueChange);
			if (_Anchor.Target is SmclTreeNodeBase)
				((SmclTreeNodeBase)_Anchor.Target).ChildrenChange-=
					_AnchorTarget_ChildrenChange;
			Unbind();
		}

		void AnchorTarget_ChildrenChange(object sender, EventArgs e)
		{
			Refresh();
		}

		void Anchor_ValueChange(object sender, EventArgs e)
		{
			OnValueChange();
		}

		void BindChildrenChange(object node)
		{
			if (node is SmclTreeNodeBase)
			{
				((SmclTreeNodeBase)node).ChildrenChange-=
					_AnchorTarget_ChildrenChange;
				((SmclTreeNodeBase)node).ChildrenChange+=
					_AnchorTarget_ChildrenChange;
			}

		}
	}
}

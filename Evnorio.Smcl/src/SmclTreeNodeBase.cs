namespace Evnorio.Smcl
{
	using System;
	using System.Collections;
	using System.Xml;

	/// <summary>
	/// Generic tree shared by the SMCL models and the layout objects. Children are built lazily by
	/// <see cref="CreateChildren"/> and kept in the shape given by <see cref="ChildrenTypeAttribute"/>.
	/// </summary>
	public abstract class SmclTreeNodeBase : MarshalByRefObject, IDisposable
	{
		SmclTreeNodeBase _Parent;
		ICollection _Children;
		bool _Created, _Quiet;
		Hashtable _Tag;

		protected SmclTreeNodeBase() : this(null)
		{
		}

		/// <summary>Stores the parent only; the parent adds its children itself.</summary>
		protected SmclTreeNodeBase(SmclTreeNodeBase parent)
		{
			_Parent = parent;
		}

		public event EventHandler ChildrenChange;
		public event EventHandler ValueChange;

		public SmclTreeNodeBase Parent
		{
			get { return _Parent; }
		}

		public SmclTreeNodeBase Root
		{
			get
			{
				SmclTreeNodeBase r = this;
				while (r._Parent != null)
					r = r._Parent;
				return r;
			}
		}

		/// <summary>The stored children: null for <c>ChildrenType(null)</c>, a typed array, or the collection given as is when not auto-managed.</summary>
		public ICollection Children
		{
			get
			{
				EnsureChildrenCreated();
				return _Children;
			}
		}

		/// <summary>Free-form data of the caller; a missing key reads as null.</summary>
		public IDictionary Tag
		{
			get { return _Tag == null ? _Tag = new Hashtable() : _Tag; }
		}

		protected void SetParent(SmclTreeNodeBase parent)
		{
			_Parent = parent;
		}

		protected virtual void CreateChildren()
		{
		}

		/// <summary>
		/// Takes a collection, one or more nodes, or null (back to "not created"). The children's
		/// parent is left as it is.
		/// </summary>
		protected void SetChildren(params object[] children)
		{
			ICollection c = children != null && children.Length == 1 && children[0] is ICollection ? (ICollection)children[0] : children;
			ChildrenTypeAttribute a = (ChildrenTypeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ChildrenTypeAttribute), true);
			if (a != null && c != null)
				if (a.ChildrenType == null)
					c = null;
				else if (a.AutoManage && c.GetType() != a.ChildrenType.MakeArrayType())
				{
					Array typed = Array.CreateInstance(a.ChildrenType, c.Count);
					c.CopyTo(typed, 0);
					c = typed;
				}
			_Children = c;
			_Created = children != null;
			OnChildrenChange();
		}

		protected void SetNoChildren()
		{
			SetChildren(null);
		}

		/// <summary>The flag is set first, since <see cref="CreateChildren"/> may come back here. No event is raised.</summary>
		protected void EnsureChildrenCreated()
		{
			if (_Created)
				return;
			_Created = true;
			bool quiet = _Quiet;
			_Quiet = true;
			try
			{
				CreateChildren();
				if (_Children == null)
					SetChildren(new object[0]);
			}
			finally
			{
				_Quiet = quiet;
			}
		}

		/// <summary>Runs <see cref="OnRefresh"/> and raises one <see cref="ChildrenChange"/> if it reports a change.</summary>
		protected void Refresh()
		{
			bool quiet = _Quiet, changed;
			_Quiet = true;
			try
			{
				changed = OnRefresh();
			}
			finally
			{
				_Quiet = quiet;
			}
			if (changed)
				OnChildrenChange();
		}

		protected virtual bool OnRefresh()
		{
			return false;
		}

		protected virtual void OnChildrenChange()
		{
			if (!_Quiet && ChildrenChange != null)
				ChildrenChange(this, EventArgs.Empty);
		}

		protected virtual void OnValueChange()
		{
			if (ValueChange != null)
				ValueChange(this, EventArgs.Empty);
		}

		public virtual void Serialize(XmlWriter writer)
		{
		}

		/// <summary>Writes what comes after the start tag and attributes of a derived serialization.</summary>
		protected virtual void OnSerialize(XmlWriter writer)
		{
		}

		/// <summary>Breaks the cycles: disposes the stored children, drops the handlers, the children and the parent.</summary>
		public void Dispose()
		{
			ICollection children = _Children;
			_Children = null;
			ChildrenChange = null;
			ValueChange = null;
			_Parent = null;
			if (children != null)
				foreach (object child in children)
					if (child is IDisposable)
						((IDisposable)child).Dispose();
		}
	}
}

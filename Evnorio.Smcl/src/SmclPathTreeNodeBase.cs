namespace Evnorio.Smcl
{
	using System;
	using System.Collections;

	/// <summary>
	/// Tree node addressed by <see cref="SmclPath"/>: a name, and the states (which children
	/// variant is present) that a node's presence depends on.
	/// </summary>
	public abstract class SmclPathTreeNodeBase : SmclTreeNodeBase
	{
		protected SmclPathTreeNodeBase()
		{
		}

		protected SmclPathTreeNodeBase(SmclPathTreeNodeBase parent) : base(parent)
		{
		}

		public virtual string Name
		{
			get { return null; }
		}

		/// <summary>Names from the root joined by the path separator.</summary>
		public string FullName
		{
			get { return Parent == null ? Name : Parent.FullName + SmclPath.PathSeparatorString + Name; }
		}

		/// <summary>True unless another (reference-distinct) sibling has the same name.</summary>
		public bool HasUnambiguousName
		{
			get
			{
				if (Parent != null)
					foreach (SmclPathTreeNodeBase sibling in Parent.Children)
						if (sibling != this && sibling.Name == Name)
							return false;
				return true;
			}
		}

		public new SmclPathTreeNodeBase Parent
		{
			get { return (SmclPathTreeNodeBase)base.Parent; }
		}

		/// <summary>The state of the present children variant; null for a stateless node.</summary>
		protected internal virtual object ImmediateState
		{
			get { return null; }
		}

		/// <summary>Every state this node can be in; empty (unconstrained) by default.</summary>
		protected internal virtual States GetAllStates()
		{
			return new States();
		}

		/// <summary>The states of this node in which <paramref name="child"/> is present; null when any.</summary>
		protected internal virtual States GetCompatibleStates(SmclPathTreeNodeBase child)
		{
			return null;
		}

		/// <summary>A key equal to any other made of the same components; collections are flattened and nulls skipped.</summary>
		protected static object MakeStateIdentifier(params object[] components)
		{
			ArrayList list = new ArrayList();
			foreach (object c in components)
				if (c is ICollection)
				{
					foreach (object o in (ICollection)c)
						if (o != null)
							list.Add(o);
				}
				else if (c != null)
					list.Add(c);
			return new StateId(list.ToArray());
		}

		public override string ToString()
		{
			return FullName;
		}

		sealed class StateId
		{
			readonly object[] _Components;

			internal StateId(object[] components)
			{
				_Components = components;
			}

			public override bool Equals(object obj)
			{
				StateId other = obj as StateId;
				if (other == null || other._Components.Length != _Components.Length)
					return false;
				for (int i = 0; i < _Components.Length; i++)
					if (!Equals(_Components[i], other._Components[i]))
						return false;
				return true;
			}

			public override int GetHashCode()
			{
				int h = 0;
				foreach (object c in _Components)
					h = h * 31 + c.GetHashCode();
				return h;
			}
		}

		/// <summary>
		/// Maps target nodes to the sets of states allowed for them; an absent target is
		/// unconstrained. A new instance (and null) is neutral for both <c>&amp;</c> and <c>|</c>.
		/// </summary>
		public class States
		{
			/// <summary>The set of an unconstrained target.</summary>
			public static readonly ICollection All = new object[0];

			readonly Hashtable _Map = new Hashtable();

			public void Add(SmclPathTreeNodeBase target, object state)
			{
				Hashtable set = (Hashtable)_Map[target];
				if (set == null)
					_Map[target] = set = new Hashtable();
				set[state] = state;
			}

			/// <summary>Per target present in both: the intersection; otherwise the one set there is.</summary>
			public static States operator &(States a, States b)
			{
				return Merge(a, b, true);
			}

			/// <summary>Per target present in both: the union; otherwise the one set there is.</summary>
			public static States operator |(States a, States b)
			{
				return Merge(a, b, false);
			}

			static States Merge(States a, States b, bool intersect)
			{
				States r = new States();
				foreach (States x in new States[] { a, b })
					if (x != null)
						foreach (DictionaryEntry e in x._Map)
						{
							Hashtable set = (Hashtable)r._Map[e.Key], other = (Hashtable)e.Value;
							if (set == null)
								r._Map[e.Key] = new Hashtable(other);
							else if (intersect)
							{
								foreach (object s in new ArrayList(set.Keys))
									if (!other.ContainsKey(s))
										set.Remove(s);
							}
							else
								foreach (object s in other.Keys)
									set[s] = s;
						}
				return r;
			}

			/// <summary>False when some target has no state left.</summary>
			public bool IsPossible
			{
				get
				{
					foreach (Hashtable set in _Map.Values)
						if (set.Count == 0)
							return false;
					return true;
				}
			}

			public ICollection Targets
			{
				get { return _Map.Keys; }
			}

			public ICollection this[SmclPathTreeNodeBase target]
			{
				get { return _Map.Contains(target) ? ((Hashtable)_Map[target]).Keys : All; }
			}

			public bool Contains(SmclPathTreeNodeBase target, object state)
			{
				return !_Map.Contains(target) || ((Hashtable)_Map[target]).Contains(state);
			}
		}
	}
}

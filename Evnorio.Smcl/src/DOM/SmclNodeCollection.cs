/*
 * Holds an ordered list of nodes that is read-only to outside code, while assembly code adds,
 * removes and inserts nodes and each change raises Change. It remembers the last node added, so
 * InsertAfter can tell an append at the end from an insertion in the middle.
 */
namespace Evnorio.Smcl.DOM
{
	using System;

	/// <summary>Contains <see cref="SmclNode">SmclNodes</see> as a <see cref="System.Collections.ReadOnlyCollectionBase"/>.</summary>
	public class SmclNodeCollection : System.Collections.ReadOnlyCollectionBase
	{
		SmclNode _Last = null; // remembers the last node added

		/// <summary>Creates a new <see cref="SmclNodeCollection"/>.</summary>
		public SmclNodeCollection()
		{
		}

		/// <summary>Creates a new <see cref="SmclNodeCollection"/> of nodes.</summary>
		public SmclNodeCollection(params object[] nodes)
		{
			// Arguments are flattened: nulls are skipped, single nodes are added, and collections
			// have each element added, every element having to be an SmclNode.
			foreach (object node in nodes)
			{
				if (node == null)
					continue;
				else if (node is SmclNode)
					Add(new SmclNode[] { (SmclNode)node } );
				if (node is System.Collections.ICollection)
					foreach (SmclNode n in (System.Collections.ICollection) node)
						Add(new SmclNode[] { n } );
			}
		}

		internal event EventHandler Change;

		/// <summary>Finds an item in the collection by its name.</summary>
		public SmclNode this[string name]
		{
			get
			{
				// Linear search that returns the first node whose type name matches, or null when
				// none does.
				foreach (SmclNode item in InnerList)
					if (item.NodeType.Name == name)
						return item;
				return null;
			}
		}

		/// <summary>Finds an item by its index.</summary>
		public SmclNode this[int index]
		{
			get
			{
				return (SmclNode) InnerList[index];
			}
		}

		/// <summary>Returns a <see cref="Array"/> of items.</summary>
		public System.Array ToArray(Type type)
		{
			return InnerList.ToArray(type);
		}

		/// <summary>Adds a <see cref="SmclNode"/> to this collection. Returns index.</summary>
		internal int Add(params SmclNode[] nodes)
		{
			int index = InnerList.Count;
			InnerList.AddRange(nodes);
			// At least one node must be passed, since the last one is recorded for InsertAfter.
			_Last = nodes[nodes.Length - 1];
			OnChange();
			return index;
		}

		/// <summary>Removes a <see cref="SmclNode"/> from this collection.</summary>
		internal void Remove(SmclNode node)
		{
			if (node == _Last)
				_Last = null;
			InnerList.Remove(node);
			OnChange();
		}

		/// <summary>Inserts a sequence of nodes after an specified node - helpoing one who copes with xs:choice (<see cref="SmclChoiceNode"/>).</summary>
		internal int InsertAfter(SmclNode after, params SmclNode[] nodes)
		{
			// If Remove cleared the remembered node, the last node is taken again from the end of
			// the list.
			if (_Last == null && InnerList.Count != 0)
				_Last = (SmclNode)InnerList[InnerList.Count - 1];
			if (after == null || after == _Last)
				return Add(nodes);
			else
			{
				// E.g. in [A, B, C], inserting X after A puts it at index 1, giving [A, X, B, C].
				// A node not in the list gives IndexOf -1, so the insertion lands at index 0.
				int before = InnerList.IndexOf(after) + 1;
				InnerList.InsertRange(before, nodes);
				OnChange();
				return before;
			}
		}

		/// <summary>Raises the change event.</summary>
		protected void OnChange()
		{
			if (Change != null)
				Change(this, new System.EventArgs());
		}
	}
}

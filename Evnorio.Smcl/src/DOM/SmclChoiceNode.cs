using System;
using System.Collections;
using System.Diagnostics;
using Evnorio.Smcl.SOM;

namespace Evnorio.Smcl.DOM {
	/// <summary>
	/// Represents the SOM node of the "choice" type which branches children depending on choice made at runtime.
	/// </summary>
	public class SmclChoiceNode: SmclComplexNode {
		#region Construction

		internal SmclChoiceNode(SmclComplexNode parent, SmclNodeType nodeType): base(parent, nodeType) { }

		#endregion Construction

		#region Properties

		/// <summary>
		/// Gets the effective SOM node type of the node.
		/// </summary>
		public new SmclChoiceNodeType NodeType => (SmclChoiceNodeType) base.NodeType;

		/// <summary>
		/// Gets the switch node that determines the only child to present.
		/// </summary>
		public virtual SmclSimpleNode Switch {
			get {
				// _Switch is created lazily by CreateChildren, so it must run first.
				EnsureChildrenCreated();
				return _Switch;
			}
		}

		#endregion Properties

		#region Internal implementation

		/// <summary>See <see cref="SmclNode.CreateChildren"/>.</summary>
		protected override void CreateChildren() {
			if (_Switch == null) {
				_Switch = (SmclSimpleNode) CreateNodeObject(NodeType.Switch);
				// Subscribing only on first creation keeps repeated CreateChildren calls from
				// attaching duplicate handlers.
				_Switch.ValueChange += Switch_ValueChange;
			}

			if (_Cases == null) {
				// This is keyed by node type, so case keys sharing a type share one node object.
				// For example, keys "a" and "b" both mapping to T get a single node.
				var  casehashes = new Hashtable();
				_Cases = new Hashtable();
				foreach (DictionaryEntry arm in NodeType.Cases)
				{
					if (!casehashes.Contains(arm.Value))	casehashes[arm.Value] = CreateNodeObject((SmclNodeType) arm.Value);
					_Cases[arm.Key] = casehashes[arm.Value];
				}

			}
			// The children are the switch plus the case for its current value. A null or unmatched
			// value leaves the second entry null.
			SetChildren(new SmclNodeCollection(Switch, Switch.Value != null? (SmclNode) _Cases[Switch.Value]: null));
		}

		/// <summary>See <see cref="SmclNode.ChildrenOptimistic"/>.</summary>
		protected override SmclNodeCollection ChildrenOptimistic => new SmclNodeCollection(Switch, _Cases.Values);

		/// <summary>See <see cref="SmclNode.ImmediateState"/>.</summary>
		protected internal override object ImmediateState => (Switch.Value == null) ? null : MakeStateIdentifier(Children);

		#endregion Internal implementation

		#region Event handlers

		private void Switch_ValueChange(object sender, EventArgs e) {
			// Dropping the children forces CreateChildren on the next access to pick the new
			// branch. Case nodes persist in _Cases across switches.
			SetNoChildren();
		}

		#endregion Event handlers

		#region Private data

		private Hashtable _Cases = null;
		private SmclSimpleNode _Switch = null;

		#endregion Private data
	}
}

/*
 * An array node whose children are sequence nodes of its own node type; since Flatten is true,
 * name lookup in GetLastChildByName passes through it into those children.
 */
using Evnorio.Smcl.SOM;

namespace Evnorio.Smcl.DOM
{
    public class SmclArray : SmclSequenceNode
    {
        internal SmclArray(SmclComplexNode parent, SmclNodeType nodeType)
            : base(parent, nodeType)
        {
        }

        public override bool Flatten
        {
            get { return true; }
        }

        public override bool IsTearOff
        {
            get { return false; }
        }

        protected override void CreateChildren()
        {
            CreateEmptyNodeCollection();
            // Starts the array with one child of the array's own type.
            AddChildNode(null, NodeType);
        }

        protected override SmclNode CreateNodeObject(SmclNodeType nodeType)
        {
            return new SmclSequenceNode(this, nodeType);
        }
    }
}

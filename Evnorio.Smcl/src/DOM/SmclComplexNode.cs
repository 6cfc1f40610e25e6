/*
 * Base for nodes that hold child nodes: it builds children by schema type, maps element names to
 * children, loads them from XML and writes them back. CreateNodeObject picks the node class from
 * the SOM type, GetLastChildByName finds the child an element name belongs to, and Load uses that
 * lookup for each element of the document namespace, duplicating repeatable children that were
 * already loaded. SerializeContent writes the children in collection order.
 */
using System;
using System.Linq;
using Evnorio.Smcl.SOM;

namespace Evnorio.Smcl.DOM
{
    [ChildrenType(typeof(SmclNode), typeof(SmclNodeCollection), AutoManage = false)]
    public abstract class SmclComplexNode : SmclNode
    {
        /// <summary>
        /// Raw inner XML, kept instead of building children when dynamic loading is on.
        /// </summary>
        string _InnerXml;

        protected SmclComplexNode(SmclComplexNode parent, SmclNodeType nodeType)
            : base(parent, nodeType)
        {
        }

        public new SmclNodeCollection Children
        {
            get { return (SmclNodeCollection)base.Children; }
        }

        public override bool Omit
        {
            get
            {
                // True only if every child omits; an empty collection also gives true.
                foreach (SmclNode node in Children)
                {
                    if (!node.Omit)
                        return false;
                }
                return true;
            }
        }

        protected virtual SmclNodeCollection ChildrenOptimistic
        {
            get { return Children; }
        }

        protected virtual SmclNode CreateNodeObject(SmclNodeType nodeType)
        {
            if (nodeType is SmclSimpleNodeType)
                return new SmclSimpleNode(this, nodeType);
            // This check must come before the sequence check, or an ARRAY type would get a plain
            // sequence node.
            if (nodeType.TypeName == "ARRAY")
                return new SmclArray(this, nodeType);
            if (nodeType is SmclSequenceNodeType)
                return new SmclSequenceNode(this, nodeType);
            if (nodeType is SmclChoiceNodeType)
                return new SmclChoiceNode(this, nodeType);
            throw new ArgumentException(
                string.Format("Unsupported SOM type \"{0}\"", nodeType.GetType().Name),
                "nodeType"
            );
        }

        protected internal virtual SmclNode GetLastChildByName(string name)
        {
            SmclNode result = null;
            // Later matches overwrite earlier ones, so the last match wins: with a child "x"
            // followed by a flattened array that also holds an "x", the array's "x" is returned.
            foreach (SmclNode child in ChildrenOptimistic)
            {
                if (child.Flatten && child is SmclComplexNode)
                {
                    SmclNode x = ((SmclComplexNode)child).GetLastChildByName(name);
                    if (x != null)
                        result = x;
                }
                else
                    if (child.NodeType.Name == name)
                        result = child;
            }
            return result;
        }

        protected internal override void Load(System.Xml.XmlReader reader)
        {
            if (SmclOptions.DynamicDomLoad)
            {
                // Consumes the whole content as text; no children are built and base.Load is not
                // reached.
                _InnerXml = reader.ReadInnerXml();
                return;
            }

            while (reader.IsStartElement())
            {
                string elementName = reader.LocalName;
                SmclNode child = GetLastChildByName(elementName);
                // Elements of any other namespace are skipped along with their subtree.
                if (reader.NamespaceURI == "urn:schemas-evnorio-ru:smcl-document")
                {
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement();
                        if (child != null)
                        {
                            // A second element for an already loaded child means a repeat: a
                            // repeatable child gets one new instance, and any other child fails.
                            if (child.WasLoaded)
                            {
                                if (child.CardinalityEnforcer.CanDuplicate)
                                    child.CardinalityEnforcer.Duplicate(1);
                                else
                                    throw new SmclException(
                                        "non-repeatable element repeated",
                                        elementName
                                        );
                            }
                            // Looked up again so that, after a duplicate, the newly added last
                            // instance is the one loaded.
                            GetLastChildByName(elementName).Load(reader);
                        }
                        else
                        {
                            throw new SmclException(
                                "unknown element in doc",
                                elementName, NodeType
                            );
                        }
                        // The child's Load must leave the reader on this element's end tag.
                        AssertXmlReaderNodeType(reader, System.Xml.XmlNodeType.EndElement);
                        reader.ReadEndElement();
                    }
                    else
                        reader.ReadElementString();
                }
                else
                    reader.Skip();
            }
            // Called only after all child elements are consumed.
            base.Load(reader);
        }

        protected override void SerializeContent(System.Xml.XmlWriter writer)
        {
            if (Children != null)
                foreach (SmclNode node in Children)
                    node.Serialize(writer);
        }
    }
}

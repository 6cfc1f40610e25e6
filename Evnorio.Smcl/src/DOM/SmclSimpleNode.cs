/*
 * Holds one typed scalar value of an element. It converts the value to the node type's value type,
 * checks it against an optional vocabulary, and raises ValueChange only when the value really
 * changes. A node whose type names a leader path shares its value with that leader, which is
 * resolved lazily on first use, and each of the two nodes listens to the other's changes. Load
 * parses element text through the XSD formats, and SerializeContent writes it back the same way.
 */
namespace Evnorio.Smcl.DOM
{
	using System;

	using Evnorio.Smcl.SOM;

	/// <summary>Represents a simple node and its content (See SMCL document schema, simple content type).</summary>
	[ChildrenType(null)]
	[System.ComponentModel.DefaultProperty("Value")]
	public class SmclSimpleNode : SmclNode
	{
		SmclSimpleNode _Leader = null;
		bool _LeaderAssigned = false;
		System.IComparable _Value = null;

		internal SmclSimpleNode(SmclComplexNode parent, SmclNodeType nodeType)
			: base(parent, nodeType)
		{
			// A schema default is applied through the Value setter, so it is converted and checked
			// like any other value.
			if (NodeType.XsdDef.DefaultValue != null)
				Value = NodeType.DefaultValue;
		}

		/// <summary>Returns another <see cref="SmclSimpleNode"/> that this instance levitates its value from - eg. not duplicated - for all intents and purposes; eg value pulling.</summary>
		public SmclSimpleNode Leader
		{
			get
			{
				// Resolved once, on first access, by evaluating the leader path made absolute
				// against this node. The follower copies the leader's value, and each node
				// subscribes to the other's change event.
				if (!_LeaderAssigned)
				{
					if (NodeType.Leader != null)
					{
						_Leader = (SmclSimpleNode)SmclPath.MakeAbsolute(NodeType.Leader).Evaluate(this);
						_Value = _Leader.Value;
						_Leader.ValueChange +=
							new System.EventHandler(Switch_ValueChange);
						ValueChange +=
							new System.EventHandler(_Leader.Switch_ValueChange);
					}
					_LeaderAssigned = true;
				}
				return _Leader;
			}
		}

		/// <summary>The <see cref="SmclSimpleNodeType"/> associated with this simple node.</summary>
		public SmclSimpleNodeType NodeType
		{
			get { return (SmclSimpleNodeType)base.NodeType; }
		}

		/// <summary><see cref="SmclNode.Omit"/></summary>
		public override bool Omit
		{
			get
			{
				switch (NodeType.Use)
				{
					case SimpleNodeUse.Optional:
						// An optional node is left out only when it has neither a value nor a
						// default.
						return Value == null && NodeType.DefaultValue == null;
					case SimpleNodeUse.Required:
						return false;
					case SimpleNodeUse.Prohibited:
						return true;
					default: // sanity checked -- future proofing
						throw new System.ArgumentException(
							NodeType.Use.ToString(), "NodeType.Use");
				}
			}
		}

		/// <summary>The value of this node in term of text.</summary>
		public string Text
		{
			get
			{
				if (Value != null)
				{
					// Dates use the current culture's short date pattern and decimals a
					// non-exponential format. With a vocabulary, the text is the lookup item's
					// text rather than the stored key.
					if (NodeType.Lookup == null)
					{
						// normalized literal value
						if (NodeType.ValueType == typeof(System.DateTime))
							return ((System.DateTime)Value).ToShortDateString();
						else
							if (NodeType.ValueType == typeof(decimal))
								return ((decimal)Value).ToString(
									SmclNormFormats.NonExponentialDecimal);
							else
								return Value.ToString();
					}
					else
						// item from vocabulary
						return NodeType.Lookup[Value].ToString();
				}
				return null;
			}
		}

		/// <summary>The actual value of the <see cref="SmclSimpleNode"/>. If there is a vocabulary involved (see <see cref="SmclVocabularyAccessor"/>), the value has to correspond to the items of the vocabulary - or an exception is thrown. If in doubt -- use the <see cref="Text"/> property.</summary>
		public System.IComparable Value
		{
			get
			{
				if (Leader != null)
					return Leader.Value;
				else
					return _Value;
			}
			set
			{
				System.IComparable newValue = value;
				if (newValue != null)
				{
					// Values are converted to the type's value type first, e.g. an int 5 becomes
					// 5m for a decimal node, so the comparison and the vocabulary check see the
					// right type.
					newValue = (System.IComparable)Convert.ChangeType(value, NodeType.ValueType);
					if (NodeType.Lookup != null && !NodeType.Lookup.Exists(newValue))
						throw new SmclException("value not in voc",
							NodeType.Name, NodeType.Lookup.Vocabulary.Name, newValue);
				}
				// a follower keeps its leader's value in _Value too, so it tells its own changes from the leader's
				SmclSimpleNode leader = Leader;
				if (newValue != null || _Value != null)
				{
					// Comparing with _Value rather than the leader's value stops the two-way echo.
					// Setting follower F to 3 stores 3 and sets leader L, and L then notifies F.
					// F's setter finds 3 equal to its _Value and stops, and F's own notice to L
					// likewise finds no change.
					if (newValue == null || newValue.CompareTo(_Value) != 0)
					{
						_Value = newValue;
						if (leader != null)
							leader.Value = newValue;
						OnValueChange();
					}
				}
			}
		}

		/// <summary>Asserts this node is valid in the context defined by the node type.</summary>
		/// <exception cref="Smcl.SmclException">If this node hasn't met the demands set by its <see cref="SmclNodeType"/>.</exception>
		public override void AssertValid()
		{
			// A node that is not omitted must have a value. This includes an optional node that
			// has a default but whose value was set to null.
			if (!Omit && Value == null)
				throw new SmclException("required simple element empty",
					NodeType.TypeName, NodeType);
			base.AssertValid();
		}
		
		/// <seealso cref="Text"/>
		public override string ToString()
		{
			if (Text == null)
				return System.String.Empty;
			return Text;
		}
	
		///////////////////////////////////////////////////////////////////////////

		protected internal override void Load(System.Xml.XmlReader reader)
		{
			// The reader must be on element text, whitespace or the end tag. An end tag means an
			// empty element and leaves the value unchanged.
			AssertXmlReaderNodeType(reader, System.Xml.XmlNodeType.Text,
				System.Xml.XmlNodeType.Whitespace, System.Xml.XmlNodeType.EndElement);
			if (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				string val = reader.ReadString();
				try
				{
					Value = (System.IComparable) SmclNormFormats.XsdToClsType(
						val, NodeType.ValueType);
				}
				catch (System.FormatException ex)
				{
					// Parse failures are rethrown as SmclException carrying the node type, the raw
					// text and the target type.
					throw new SmclException(ex, "bad simple-node data", NodeType, val,
						NodeType.ValueType);
				}
			}
			base.Load(reader);
		}

		protected override void SerializeContent(System.Xml.XmlWriter writer)
		{
			// A null value writes no text, leaving the element empty.
			if (Value != null)
				writer.WriteString(SmclNormFormats.ClsToXsdType(Value, NodeType.Facets));
		}
	
		private void Switch_ValueChange(object sender, System.EventArgs e)
		{
			Value = ((SmclSimpleNode)sender).Value;
		}
	}
}

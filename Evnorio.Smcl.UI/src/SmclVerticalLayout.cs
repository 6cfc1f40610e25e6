/*
 * Lays out a complex DOM node vertically, building SmclTable children from the node's children and
 * rebuilding whenever the node reports that its children changed. The children enumerator is
 * passed straight into each SmclTable it builds. Omitted nodes are skipped through the owner
 * layout's ShouldOmit. The default title joins evaluated summary values.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml.Serialization;

namespace Evnorio.Smcl.UI
{
	/// <element name="ChildrenType">
	///  SmclTable
	/// </element>
	[XmlSerializable("layout")]
	[ChildrenType(typeof(SmclTable))]
	public class SmclVerticalLayout: SmclLayoutObjectBase
	{
		//
		//::constructors
		//
		/// <attribute name="protected">
		///  'internal'
		/// </attribute>
		/// <attribute name="tree">
		///  true
		/// </attribute>
		protected internal SmclVerticalLayout(SmclTableCell parent, Evnorio.Smcl.DOM.SmclComplexNode dataSource)
			: base(parent)
		{
			_DataSource = dataSource;
			// Subscribing here makes any change to the source's children call Refresh.
			DataSource.ChildrenChange+=new EventHandler(DataSource_ChildrenChanged);
			Refresh();
		}

		public Evnorio.Smcl.DOM.SmclComplexNode DataSource
		{
			get { return (Evnorio.Smcl.DOM.SmclComplexNode)_DataSource; }
		}

		public new SmclTableCell Parent
		{
			get { return (SmclTableCell)base.Parent; }
		}

		/// <element name="ChildrenType">
		///    SmclTable
		/// </element>
		[SmclNavTreeParticle]
		[XmlSerializable]
		public virtual SmclTable [] Tables
		{
			get { return (SmclTable []) base.Children; }
		}

		protected override string DefaultTitle
		{
			get
			{
				// For a sequence node type with a non-empty summary, the title is the ToString of
				// each binder joined by single spaces, for example "Smith 1970".
				if (DataSource.NodeType is Evnorio.Smcl.SOM.SmclSequenceNodeType)
				{
					Evnorio.Smcl.SOM.SmclDerivedInfoset summary = ((Evnorio.Smcl.SOM.SmclSequenceNodeType)DataSource.NodeType).Summary;
					if (summary!=null && summary.Elements.Count>0)
					{
						try
						{
							Evnorio.Smcl.SOM.SmclDerivedInfoset.Binder[] binders = summary.Evaluate(_DataSource);
							StringBuilder ret = new StringBuilder();
							for (int index=0; index<binders.Length; index++)
							{
								if (ret.Length > 0)
									ret.Append(" ");
								ret.Append(binders[index].ToString());
							}
							return ret.ToString();
						}
						catch (SmclException ex)
						{
							// Only a failure to evaluate the derived infoset falls back to the
							// base title; every other SmclException propagates.
							if (ex.ResName != "derived infoset evaluation failure")
								throw;
						}
					}
				}
				return base.DefaultTitle;
			}
		}

		void DataSource_ChildrenChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		/// <summary>
		/// This private property is still written as an attribute, because SerTypeInfo reads
		/// non-public getters.
		/// </summary>
		[XmlSerializable]
		string DataSourceType
		{
			get { return DataSource.GetType().Name; }
		}

		protected override bool OnRefresh()
		{
			ArrayList children = new ArrayList();
			IEnumerator ord = DataSource.Children.GetEnumerator();
			ord.MoveNext();
			while (true)
			{
				try
				{
					// The loop ends when Current throws InvalidOperationException after the last
					// child.
					object dummy = ord.Current;
				}
				catch (InvalidOperationException)
				{
					break;
				}
				// A kept node's enumerator goes to the new SmclTable, and this loop itself
				// advances only past omitted nodes.
				if (!OwnerLayout.ShouldOmit(ord.Current))
					children.Add(new SmclTable(this, ord));
				else
					ord.MoveNext();
			}
			SetChildren(children);
			return true;
		}
	}
}

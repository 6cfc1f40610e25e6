using System.Xml.Serialization;

using Evnorio.Smcl.DOM;

namespace Evnorio.Smcl.UI
{
	/// <element name="ChildrenType">
	///  SmclTable
	/// </element>
	/// <stereotype>
	///  LinkSource
	/// </stereotype>
	/// <stereotype>
	///  Aggregation
	/// </stereotype>
	/// <stereotype>
	///  Startuml
	/// </stereotype>
	[XmlSerializable("layout")]
	public class SmclSubform: SmclVerticalLayout, ISmclAnchoringPoint
	{
		readonly SmclLayout _OwnerLayout;

		/// <operation name="">
		///  protected internal SmclSubform (SmclLayout layout)
		/// </operation>
		/// <attribute name="protected">
		///  'internal'
		/// </attribute>
		protected internal SmclSubform(SmclLayout layout)
			: this(layout, layout.DataSource)
		{}

		/// <summary>
		/// The dummy cell supplies the owner layout during the base construction and Refresh. The
		/// parent is then cleared so that the subform is a root.
		/// </summary>
		protected internal SmclSubform(SmclLayout layout, SmclSequenceNode dataSource)
			: base(new DummyRootCell(layout), dataSource)
		{
			_OwnerLayout = layout;
			SetParent(null);
		}

		//
		// Properties
		//
		public override SmclLayout OwnerLayout 
		{
			get
			{
				return _OwnerLayout==null? base.OwnerLayout: _OwnerLayout;
			}
		}

		//
		// Operations
		//
		public SmclAnchor GetAnchor()
		{
			// Each call returns a new anchor, so a title set on one anchor is not seen by others.
			return new SmclAnchor(this);
		}

		//
		// classes
		//
		class DummyRootCell: SmclTableCell
		{
			SmclLayout _OwnerLayout;

			public DummyRootCell(SmclLayout layout)
				: base(null, (SmclNode)null)
			{
				_OwnerLayout = layout;
			}

			public override SmclLayout OwnerLayout 
			{
				get
				{
					return _OwnerLayout;
				}
			}
		}
	}
}

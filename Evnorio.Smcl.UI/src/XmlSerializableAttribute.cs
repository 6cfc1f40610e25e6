/*
 * Marks the classes, properties and fields that SmclLayoutObjectBase writes as XML. Name sets the
 * element or attribute name.
 */
using System;

namespace Evnorio.Smcl.UI
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
	class XmlSerializableAttribute : System.Attribute
	{
		/// <summary>
		/// An empty name means the member's own name, with leading underscores removed, is used.
		/// </summary>
		readonly string _Name = string.Empty;

		public XmlSerializableAttribute()
		{}

		public XmlSerializableAttribute(string name)
		{
			_Name = name;
		}

		public string Name
		{
			get { return _Name; }
		}
	}
}

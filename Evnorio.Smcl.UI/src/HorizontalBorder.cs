using System;

namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// Denotes the MASK that should be used for <c>HorizontalBorder</c>.
	/// </summary>
	[Flags]
	public enum HorizontalBorder
	{
		/// <summary>
		/// Flags may be combined, so a single-row table gets both Top and Bottom.
		/// </summary>
		Top = 1,
		Bottom = 2
	}
}

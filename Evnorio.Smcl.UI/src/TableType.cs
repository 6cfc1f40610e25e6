namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// Denotes how a <see cref="SmclTable"/> was constructed.
	/// </summary>
	public enum TableType
	{
		/// <summary>
		/// A table laying out complex content.
		/// </summary>
		Layout = 0,
		/// <summary>
		/// A table built from explicit table sequences.
		/// </summary>
		Explicit = 1,
		/// <summary>
		/// A table summarizing tear-off sequences.
		/// </summary>
		Summary = 2
	}
}

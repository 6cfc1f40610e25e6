namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// <c>LayoutTarget</c> is a way for a collaborating object to indicate what
	/// should be rendered in an SMCL.  Used by <see cref="SmclLayout"/>
	/// </summary>
	/// <seealso cref="SmclLayout"/>
	public enum LayoutTarget
	{
		/// <summary>
		/// A "Screen" message target is for display on a monitor.
		/// </summary>
		Screen = 0,
		/// <summary>
		/// A "Paper" message target is for display on a physical page.
		/// </summary>
		Paper = 1
	}
}

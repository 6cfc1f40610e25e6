namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// Represents the method that will handle the <c>NavigateAnchor</c> event of a SmclLayout UI element.
	/// </summary>
	public delegate bool NavigateAnchorEvent(object sender, NavigateAnchorEventArgs e);
}

namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// Used by controls that may generate an anchor.
	/// </summary>
    public interface ISmclAnchoringPoint
	{
		/// <summary>
		/// Returns the anchor that refers back to the implementing control.
		/// </summary>
		SmclAnchor GetAnchor();
	}
}

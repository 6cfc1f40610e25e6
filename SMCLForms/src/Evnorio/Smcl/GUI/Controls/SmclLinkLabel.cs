/*
 * A hyperlink-type cell control whose text defaults to an underscore and which can carry an anchor
 * passed at construction.
 */
using Evnorio.Smcl.UI;
using Evnorio.Smcl.GUI.Layout;

namespace Evnorio.Smcl.GUI.Controls
{
	public class SmclLinkLabel : CellControl
	{
		public SmclLinkLabel() :base(CellControl.CellType.cHyperLink)
		{
			
			this.Text = "_";
			LinkAnchor = null;
		}

		public SmclLinkLabel(SmclAnchor Anchor) : this()
		{
			LinkAnchor = Anchor;
		}

		public SmclAnchor LinkAnchor = null;
		
	}
}

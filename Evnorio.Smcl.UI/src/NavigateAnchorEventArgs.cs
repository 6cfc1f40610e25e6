/*
 * Event data that hands the anchor being navigated to SmclLayout.NavigateAnchor handlers.
 */
using System;

namespace Evnorio.Smcl.UI
{
	public class NavigateAnchorEventArgs: System.EventArgs
	{
		SmclAnchor _Anchor;

		protected internal NavigateAnchorEventArgs(SmclAnchor anchor)
		{
			_Anchor = anchor;
		}

		public SmclAnchor Anchor
		{
			get { return _Anchor; }
		}
	}
}

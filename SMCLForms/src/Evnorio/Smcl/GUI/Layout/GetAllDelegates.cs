/*
 * Declares four event handler delegate signatures; two take plain EventArgs, and two take their
 * own argument types.
 */
using System;

namespace Evnorio.Smcl.GUI.Layout
{
	public delegate void ChangedEventHandler(object sender, System.EventArgs e);
	public delegate void ErrDataEventHandler(object sender, ErrDataEventArgs e);
	public delegate void DataChangeHandler(object sender, System.EventArgs e);
	public delegate void CopyPasteEventHandler(object sender, CopyPasteEventArgs e);
}

/*
 * Event data for an error: message, name, control ID and related TableCell, set as public fields.
 */
using System;
using Evnorio.Smcl.GUI.Layout;

namespace Evnorio.Smcl.GUI.Layout
{
    public class ErrDataEventArgs : EventArgs
    {
        public String Message;
        public String Name;
        public long ControlID;
        public TableCell tCell;

        public ErrDataEventArgs() 
        {
        }
    }
}

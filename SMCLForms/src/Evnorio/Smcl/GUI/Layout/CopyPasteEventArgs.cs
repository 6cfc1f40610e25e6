/*
 * Event data holding copy, paste, delete, undo and VocControl flags plus a Layout string, set as
 * fields.
 */
using System;
using Evnorio.Smcl.GUI.Layout;

namespace Evnorio.Smcl.GUI.Layout
{
    public class CopyPasteEventArgs : EventArgs
    {
        public bool Copy;
        public bool Paste;
        public bool Delete;
        public bool Undo;
        public bool VocControl;
        public string Layout;


        public CopyPasteEventArgs()
        {
        }
    }
}

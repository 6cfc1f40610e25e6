/*
 * A mutable box of left, top, width and height whose Rectangle property builds a new
 * System.Drawing.Rectangle from those fields on each read.
 */
using System.Drawing;

namespace Evnorio.Smcl.GUI.Layout
{
    public class Rect
    {
        public int Left, Top, Width, Height;
        public Rectangle Rectangle
        {
            get { return new Rectangle(Left, Top, Width, Height); }
        }
    }
}

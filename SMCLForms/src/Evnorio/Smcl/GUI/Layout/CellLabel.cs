/*
 * Holds a label's text together with the rectangle it occupies; every position and size property
 * reads or writes the single TextRect field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evnorio.Smcl.GUI.Layout;

namespace Evnorio.Smcl.GUI.Layout
{
    public class CellLabel {
        private String LabelText;
        public Rectangle TextRect;

        /// <summary>
        /// Rectangle is a value type, so the getter hands back a copy: changing a member on the
        /// result does not alter TextRect, so assign a whole rectangle instead.
        /// </summary>
        public Rectangle Rect
        {
            get
            {
                return TextRect;
            }
            set
            {
                TextRect = value;
            }
        }

        public int Left
        {
            get
            {
                return TextRect.Left;
            }
            set
            {
                // TextRect is a field, so X is updated in place; Width is kept, which moves the
                // right edge along with the left.
                TextRect.X = value;
            }
        }

        public int Top
        {
            get
            {
                return TextRect.Top;
            }
            set
            {
                TextRect.Y = value;
            }
        }

        public int Height
        {
            get
            {
                return TextRect.Height;
            }
            set
            {
                TextRect.Height = value;
            }
        }

        public int Width
        {
            get
            {
                return TextRect.Width;
            }
            set
            {
                TextRect.Width = value;
            }
        }

        public String Text
        {
            get
            {
                return LabelText;
            }
            set
            {
                LabelText = value;
            }
        }
    }
}

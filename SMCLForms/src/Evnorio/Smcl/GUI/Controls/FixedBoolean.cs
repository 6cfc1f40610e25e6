/*
 * A check box drawn on a panel. OnPaint draws a square scaled to the font height and adds a check
 * mark when Value is true, and a title label sits to its right.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Evnorio.Smcl.GUI.Controls
{
    public	class	FixedBoolean:Panel
    {
        private		bool			      _bValue;
    
        /// <summary>
        /// The label starts one font height from the left so it clears the drawn box.
        /// </summary>
        public FixedBoolean (bool bVal, string Title)
        {
            _bValue = bVal;
            Label	title = new Label();
            title.Text = Title;
            title.Left = Font.Height;
            Controls.Add(title);
            ForeColor = System.Drawing.SystemColors.ControlText;
        }

        /// <summary>
        /// Sizes the panel to one line of the new font. It moves the title label, which the
        /// constructor adds as the first child, so the label stays clear of the box.
        /// </summary>
        public void	SetFont(Font newFont)
        {
            Font = newFont;
            Height = Font.Height;
            if (Controls.Count > 0)
            {
                Label title = (Label)Controls[0];
                title.Left = newFont.Height;
                title.Height = newFont.Height;
            }
        }

        protected	override	void	OnPaint (PaintEventArgs e)
        {
            // All sizes derive from the font height: at 16 pixels delta is 4, delta2 is 2 and
            // deltaH is 14. The box then runs from (2,2) to (16,16), and the check runs through
            // (4,8), (8,12) and (12,4).
            int	delta = Font.Height/4;
            int	delta2 = delta/2;
            int			deltaH = 3*delta + delta2;
            base.OnPaint(e);



            Point[] parrs ={new Point(delta2, delta2), 
            new Point(deltaH+delta2, delta2),
            new Point(deltaH+delta2, deltaH+delta2), 
            new Point(delta2, deltaH+delta2)};
            // The line width is a tenth of the font height, 1.6 at 16 pixels.
            Pen pen = new Pen (Color.Black, Font.Height/10.0f);
            e.Graphics.DrawPolygon(pen, parrs);

            if	(_bValue)
            {
                Point	xx1 = new Point	(delta, 2*delta);
                Point	xx2 = new Point	(2*delta, 3*delta);
                Point	xx3 = new Point	(3*delta, delta);
                Point[]	val_array ={xx1, xx2, xx3};
                e.Graphics.DrawLines(pen, val_array);
            }
            pen.Dispose();

        }

        public	bool	Value
        {
            set
            {
                // Repaints only when the value actually changes.
                if (_bValue != value)
                {
                    _bValue = value;
                    Invalidate();
                }
            }
            get	{	return _bValue;	}
        }



    }
}

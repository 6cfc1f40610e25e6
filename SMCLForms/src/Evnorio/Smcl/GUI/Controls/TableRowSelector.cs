/*
 * A row-selector cell that draws a small triangle, dark orange when selected and light gray
 * otherwise, and keeps its DocPanel's SelectedRow in step with its own Selected flag. It takes its
 * ID and its square size from the panel it is built with. When the flag changes, it invalidates
 * the area of any TableCell stored in the selected row's Tag so that the table repaints the
 * marker.
 */
using System.Drawing;

namespace Evnorio.Smcl.GUI.Controls
{
    public class TableRowSelector : GUI.Layout.CellControl
    {
        /// <summary>
        /// The base type is fixed to cSelector, which is what lets CellControl.Paint cast this
        /// object back to TableRowSelector. The cell is a square one font height on each side.
        /// </summary>
        public TableRowSelector(GUI.Layout.DocPanel docPanel)
            : base(Layout.CellControl.CellType.cSelector)
        {            
            _ID = docPanel.NextSelectorID();            
            SmclRowTag = null;
            _Selected = false;
            _docPanel = docPanel;
            Width = docPanel.Font.Height;
            Height = docPanel.Font.Height;
        }

        private bool _Selected;
        private Layout.DocPanel _docPanel;
        private int _ID;
        public int ID
        {
            get { return _ID; }
        }
        /// <summary>
        /// SmclRowTag and Tag are opaque slots; only Tag is read here, and only when it holds a
        /// Layout.TableCell to invalidate.
        /// </summary>
        public object SmclRowTag;
        public object Tag;
        /// <summary>
        /// Draws at LeftTop directly, without adding the cell's Left and Top. The caller must pass
        /// the cell's own top-left corner.
        /// </summary>
        public void Paint(Point LeftTop, System.Drawing.Graphics gr)
        {
            // Worked example with a 16 px font: a = 4 and a4 = 8, so the triangle points are
            // (4,0), (12,8) and (4,16) relative to LeftTop. That is a right-pointing arrow as tall
            // as the font.
            int a = _docPanel.Font.Height / 4;
            int a4 = a * 2;
            // This is zero while Height still equals the font height. It only centres the arrow
            // vertically if Height is later made taller.
            int yTop = (this.Height - _docPanel.Font.Height) / 2;

            Point[] pts = new Point[]{
                    new Point(LeftTop.X + a, LeftTop.Y + yTop),
                    new Point(LeftTop.X + a + a4, LeftTop.Y + yTop + a4),
                    new Point(LeftTop.X + a, LeftTop.Y + yTop + a4*2)};


            if (_Selected)
            {
                gr.FillPolygon(Brushes.DarkOrange, pts, System.Drawing.Drawing2D.FillMode.Winding);                
            }
            else
            {
                gr.FillPolygon(Brushes.LightGray, pts, System.Drawing.Drawing2D.FillMode.Winding);                
            }

            using (Pen pen = new Pen(Color.Black, 1))
                gr.DrawPolygon(pen, pts);
        }

        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                // Nothing happens when the value is unchanged, so repeated assignments cause no
                // repaints.
                if (_Selected != value)
                {
                    _Selected = value;
                    // When deselecting, it invalidates the cell of whatever row the panel
                    // currently holds as selected and then clears the panel's SelectedRow.
                    if (!Selected)
                    {
                        if (_docPanel != null && _docPanel.SelectedRow != null)
                        {
                            if (_docPanel.SelectedRow.Tag != null &&
                                _docPanel.SelectedRow.Tag is Layout.TableCell)
                            {
                                Layout.TableCell cell = (Layout.TableCell)_docPanel.SelectedRow.Tag;
                                cell.InvalidateCellArea();
                            }
                            _docPanel.SelectedRow = null;
                        }
                    }
                    else
                    {
                        if (_docPanel != null)
                        {
                            // When selecting, this selector becomes the panel's SelectedRow before
                            // its own Tag cell is invalidated.
                            _docPanel.SelectedRow = this;
                        }
                        if (_docPanel.SelectedRow.Tag != null &&
                                _docPanel.SelectedRow.Tag is Layout.TableCell)
                        {
                            Layout.TableCell cell = (Layout.TableCell)_docPanel.SelectedRow.Tag;
                            cell.InvalidateCellArea();
                        }
                    }
                }
            }
        }
    }
}

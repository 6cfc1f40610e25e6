/*
 * A positioned table cell that carries a type tag, text, a boolean value and an error flag, and
 * paints itself according to that type. Paint offsets the cell's own Left and Top by the caller's
 * LeftTop origin. Selector cells are handed to TableRowSelector.Paint. Check-box and masked-text
 * cells draw nothing in Paint.
 */
using System;
using System.Drawing;

namespace Evnorio.Smcl.GUI.Layout
{
    public class CellControl : Rect
    {
        /// <summary>
        /// Ввиды ячеек таблицы
        /// </summary>
        public enum CellType
        {
            /// <summary>
            /// Numbering starts at 1, so default(CellType), which is 0, matches no member and would
            /// paint nothing.
            /// </summary>
            cText = 1, // ячейка с текстом
            cSelector,
            cCheckBox,
            cMaskedText,
            cHyperLink,
            cVocControl/*добавлен контрол словаря как отдельная ячейка таблицы*/
        };
        /// <summary>
        /// Тип ячейки
        /// </summary>
        public CellType _type;
        /// <summary>
        /// Текст ячейки
        /// </summary>
        public string Text;
        /// <summary>
        /// Логическое значение параметра, например, для chek-box
        /// </summary>
        public bool bValue;
        /// <summary>
        /// Была ли ошибка при заполнении (false - не было)
        /// </summary>
        public bool bError;
        public int MaxLength;
        /// <summary>
        /// Конструктор класса автоматически заполняет ячейку значением по умолчанию
        /// </summary>
        public CellControl(CellType type)
        {
            // Text starts as null. Paint treats null and empty text the same way.
            _type = type;
            bError = false;
            Text = null;
            bValue = false;
        }
        /// <summary>
        /// Отрисовка ячейки в представляемом объекте
        /// </summary>
        public void Paint(Point LeftTop, Graphics grfx, Pen pen, Brush fillBrush, Brush textBrush, Font font)
        {
            if (_type == CellType.cText)
            {
                // The fill is inset by one pixel on the left and top so that the border drawn last
                // stays visible.
                grfx.FillRectangle(fillBrush, LeftTop.X + Left + 1, LeftTop.Y + Top + 1, Width - 1, Height - 1);

                if (Text != null && Text != "")
                {
                    // The text sits 2 px below the top and is clipped to one font height, so a
                    // longer string wraps out of view instead of spilling over the cell.
                    Rectangle rcText = new Rectangle(LeftTop.X + Left, LeftTop.Y + Top + 2, Width + 1, font.Height);
                    grfx.DrawString(Text, font, textBrush, rcText);
                }

                grfx.DrawRectangle(pen, LeftTop.X + Left, LeftTop.Y + Top, Width, Height);
            }
            else
                    if (_type == CellType.cHyperLink)
            {
                String S = "";
                if (Text == null || Text == "")
                {
                    // Empty hyperlink text is drawn as "_" so that the link still shows something.
                    // Hyperlinks get no fill and no border.
                    S = "_";
                }
                else
                {
                    S = Text;
                }

                Rectangle rcText = new Rectangle(LeftTop.X + Left, LeftTop.Y + Top + 1, Width, Height - 2);

                grfx.DrawString(S, font, Brushes.Blue, rcText);

            }
            else
                    if (_type == CellType.cSelector)
            {
                // The cast holds because TableRowSelector passes cSelector to this constructor.
                // Another CellControl built with cSelector would throw here.
                Controls.TableRowSelector trs = (Controls.TableRowSelector)this;
                trs.Paint(LeftTop, grfx);
            }
            else
                        if (_type == CellType.cVocControl)
            {
                grfx.FillRectangle(fillBrush,
                    LeftTop.X + Left + 1,
                    LeftTop.Y + Top + 1,
                    Width - 2,
                    Height - 1);

                // kBtn is the width of the drop-down button strip at the right edge. The text area
                // is narrowed by kBtn + 1 so that text does not run under the button.
                int kBtn = 16;
                grfx.FillRectangle(fillBrush,
                    LeftTop.X + Left + Width - kBtn - 1,
                    LeftTop.Y + Top + 1,
                    kBtn - 1,
                    Height - 1);

                if (Text != null && Text != "")
                {
                    Rectangle rcText = new Rectangle(
                        LeftTop.X + Left,
                        LeftTop.Y + Top + 2,
                        Width - kBtn - 1,
                        font.Height);
                    grfx.DrawString(Text, font, textBrush, rcText);
                }
                // This vertical line separates the text from the button. With Left = 0 and Width =
                // 100, it falls at x = 82.
                grfx.DrawLine(SystemPens.ControlText,
                    new Point(LeftTop.X + Left + Width - kBtn - 2, LeftTop.Y + Top + 1),
                    new Point(LeftTop.X + Left + Width - kBtn - 2, LeftTop.Y + Top + Height - 1));


                // A downward triangle centred on the button. With Width = 100, its corners are at
                // x = 88 and 95 and its tip at x = 91, spanning from Height/2 - 1 to Height/2 + 3.
                Point[] pts = new Point[]{
                    new Point(LeftTop.X + Left + Width - kBtn/2 - 4, LeftTop.Y + Top + Height/2 - 1),
                    new Point(LeftTop.X + Left + Width - kBtn/2 + 3, LeftTop.Y + Top + Height/2 - 1),
                    new Point(LeftTop.X + Left + Width - kBtn/2 - 1, LeftTop.Y + Top + Height/2 + 3)
                };
                grfx.FillPolygon(Brushes.Black, pts, System.Drawing.Drawing2D.FillMode.Winding);
                grfx.DrawRectangle(pen, LeftTop.X + Left, LeftTop.Y + Top, Width, Height);

            }
        }
    }
}

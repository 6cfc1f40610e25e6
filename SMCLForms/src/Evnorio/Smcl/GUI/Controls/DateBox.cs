/*
 * A text box that holds a date as fixed-width "dd.mm.yyyy" text. The day, month and year are kept
 * in three space-padded fields and edited one part at a time rather than as free text. Keys, mouse
 * clicks and focus changes record the active part in _selected and set _bSelectionChanged.
 * ShowSelectedPart then highlights that part at offset 0, 3 or 6, and OnKeyUp calls it after each
 * key. Typed digits rebuild the active field through SetSelectedPart, which writes Text through
 * the overridden setter so the fields and the shown text stay in step, and leaving the control
 * colours the text red when the fields do not form a date.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Evnorio.Smcl.GUI.Controls
{
    public class DateBox: TextBox
    {
        /// <summary>
        /// The three editable parts, in the order they appear in the text.
        /// </summary>
        private enum SelectedPart {date_day, date_month, date_year};
        /// <summary>
        /// Once a setter or edit finishes, the fields hold right-aligned digits padded with spaces
        /// to 4, 2 and 2 characters, and all spaces means the part is empty.
        /// </summary>
        private string _year;
        private	string _month;
        private	string _day;
        /// <summary>
        /// Result of the last MarkAsValid or MarkAsInvalid call, read through isValid.
        /// </summary>
        private	bool _bValid;
        private	bool _bStop;
        /// <summary>
        /// Set when the highlight must be redrawn; ShowSelectedPart acts only while it is true and
        /// then clears it.
        /// </summary>
        private	bool _bSelectionChanged;
        private SelectedPart	_selected;


        public DateBox()
        {
            _bStop = false;
            _year = "    ";
            _month = "  ";
            _day = "  ";
            _bValid = true;
            _bSelectionChanged = false;
            this.BorderStyle = BorderStyle.FixedSingle;
            // Blank fields give "  .  .    ", ten characters, which also becomes MaxLength.
            this.Text = ToString();
            this.MaxLength = this.Text.Length;
        }
        /// <summary>
        /// Returns true when every character is a digit or a space, so an empty or all-space string
        /// passes.
        /// </summary>
        private bool onlyDigits(string strVal)
        {
            for(int c=0; c<strVal.Length; c++)
            {
                if (strVal[c] != ' ')
                {
                    if (strVal[c] < '0' || strVal[c] > '9')
                        return false;
                }
            }
            return true;
        }
        public bool isValid { get { return _bValid; }}

        /// <summary>
        /// Returns object so it can be null. A blank or non-numeric field, or an impossible date
        /// such as 31.02, makes the conversion or the DateTime constructor throw. A year outside
        /// 1900 to 2100 is turned into -1, which DateTime also rejects.
        /// </summary>
        public object dtValue { get {
            try
            {
                int	year = Convert.ToInt32(_year);
                if (year < 1900 || year > 2100)
                    year = -1;
                int	month = Convert.ToInt32(_month);
                int	day = Convert.ToInt32(_day);
                return new DateTime(year, month, day); 
            }
            catch(Exception) { return null; }
                                   
            } }
        public override string ToString()
        {
            return _day+"."+_month+"."+_year;
        }
        public override string Text
        {
            get { return base.Text ; }
            // Splits "d.m.y" text at its first two dots, then pads each part to its width:
            // "5.3.2024" gives " 5", " 3" and "2024" and shows " 5. 3.2024". A part with a
            // non-digit is blanked, and a longer part keeps only its last characters, so a day of
            // "123" becomes "23".
            set {
                string sVal = value;
                this.SelectionLength = 0;
                int pos = sVal.IndexOf('.', 0);
                // Text with no dot clears all three parts.
                if (pos == -1)
                {
                    _day = "  ";
                    _month = "  ";
                    _year = "    ";
                    base.Text = this.ToString();
                    return;
                }
                _day = sVal.Substring(0, pos);
                int	pos1;
                pos1 = sVal.IndexOf('.', pos+1);
                // With only one dot, the rest is the month and the year is left blank.
                if (pos1 == -1)
                    pos1 = sVal.Length;
                _month = sVal.Substring(pos + 1, pos1-pos-1);
                // Without a second dot the year is empty and is padded to four spaces below.
                if (pos1 < sVal.Length)
                    _year = sVal.Substring(pos1 + 1);
                else
                    _year = "";
                if (onlyDigits(_day) == false)
                _day = "  ";
                else
                {
                    _day = "  " + _day;
                    _day = _day.Substring(_day.Length - 2, 2);
                }
                if (onlyDigits(_month) == false)
                    _month = "  ";
                else
                {
                    _month = "  " + _month;
                    _month = _month.Substring(_month.Length - 2, 2);
                }
                if (onlyDigits(_year) == false)
                    _year = "    ";
                else
                {
                    _year = "    " + _year;
                    _year = _year.Substring(_year.Length - 4, 4);
                }
                base.Text = this.ToString();
            }
        }
        /// <summary>
        /// Entering the control starts at the day and clears any red invalid colour.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            this.ForeColor = System.Drawing.SystemColors.WindowText;
            SelectPart(SelectedPart.date_day);
            MarkAsValid();
            ShowSelectedPart();
        }

        /// <summary>
        /// These offsets match the "dd.mm.yyyy" layout built by ToString.
        /// </summary>
        private void ShowSelectedPart()
        {
            if (_bSelectionChanged == false)
                return;
            switch (_selected)
            {
                case SelectedPart.date_day:
                    this.SelectionStart = 0;
                    this.SelectionLength = 2;
                    break;
                case SelectedPart.date_month:
                    this.SelectionStart = 3;
                    this.SelectionLength = 2;
                    break;
                case SelectedPart.date_year:
                    this.SelectionStart = 6;
                    this.SelectionLength = 4;
                    break;
            }
            _bSelectionChanged = false;
        }

        /// <summary>
        /// Reads the active part back from the shown text at the same fixed offsets, so it returns
        /// the padded form, for example " 3".
        /// </summary>
        private string GetSelectedPart()
        {
            switch (_selected)
	{
                case SelectedPart.date_day:
                return Text.Substring(0,2);
                case SelectedPart.date_month:
                return Text.Substring(3,2);
                case SelectedPart.date_year:
                return Text.Substring(6,4);
	}
	return null;

        }
        /// <summary>
        /// Pads sVal to the part's width, so an empty string blanks the part and longer input keeps
        /// its rightmost characters. Writing Text refreshes the display, and the flag makes OnKeyUp
        /// re-highlight the part.
        /// </summary>
        private void SetSelectedPart(string sVal)
        {
            switch (_selected)
	{
                case SelectedPart.date_day:
                _day = "  " + sVal;
                _day = _day.Substring(_day.Length - 2, 2);
                break;
                case SelectedPart.date_month:
                _month = "  " + sVal;
                _month = _month.Substring(_month.Length - 2, 2);
                break;
                case SelectedPart.date_year:
                _year = "    " + sVal;
                _year = _year.Substring(_year.Length - 4, 4);
                break;
	}
            Text = ToString();
            _bSelectionChanged = true;
        }

        /// <summary>
        /// Clears the highlight before validating so the result colour shows on unselected text.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.SelectionStart = 0;
            this.SelectionLength = 0;
            Refresh();
            CheckDateOnLostFocus();
        }

        /// <summary>
        /// Re-applies the highlight after OnKeyDown has rewritten the text.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs kpa)
        {
            if (_bSelectionChanged)
            {
                ShowSelectedPart();
                _bSelectionChanged = false;
            }
            base.OnKeyUp(kpa);
        }
        /// <summary>
        /// Maps top-row and number-pad digit keys to their character; any other key gives an empty
        /// string.
        /// </summary>
        private string strKeyToString(Keys Key)
        {
            switch	(Key)
	{
            case Keys.D0:
            case Keys.NumPad0:
                return "0";
            case Keys.D1:
            case Keys.NumPad1:
                return "1";
            case Keys.D2:
            case Keys.NumPad2:
                return "2";
            case Keys.D3:
            case Keys.NumPad3:
                return "3";
            case Keys.D4:
            case Keys.NumPad4:
                return "4";
            case Keys.D5:
            case Keys.NumPad5:
                return "5";
            case Keys.D6:
            case Keys.NumPad6:
                return "6";
            case Keys.D7:
            case Keys.NumPad7:
                return "7";
            case Keys.D8:
            case Keys.NumPad8:
                return "8";
            case Keys.D9:
            case Keys.NumPad9:
                return "9";
	}
	
            return ""	;
        }

        /// <summary>
        /// Only records the choice; the highlight appears the next time ShowSelectedPart runs.
        /// </summary>
        private void SelectPart(SelectedPart part)
        {
            _selected = part;
            _bSelectionChanged = true;
        }
        /// <summary>
        /// Every key is marked handled. Arrows, Back, Delete and digits are interpreted below, and
        /// any other key changes nothing in this method.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs kpa)
        {
            base.OnKeyDown(kpa);
            this.SelectionLength = 0;
            kpa.Handled = true;
            switch	(kpa.KeyCode)
	{
      		// Left and Right cycle through day, month and year and wrap around at either end.
      		case Keys.Left:
            {
                if ( _selected == SelectedPart.date_month)
                    SelectPart(SelectedPart.date_day);
                else if	(_selected == SelectedPart.date_year)
                    SelectPart(SelectedPart.date_month);
                else
                    SelectPart(SelectedPart.date_year);
                kpa.Handled = true;
                return;
            }
        case Keys.Right:
            {
                if ( _selected == SelectedPart.date_day)
                    SelectPart(SelectedPart.date_month);
                else if	(_selected == SelectedPart.date_month)
                    SelectPart(SelectedPart.date_year);
                else
                    SelectPart(SelectedPart.date_day);
                kpa.Handled = true;
                return;
            }
            // Back and Delete blank the whole active part rather than one character.
            case Keys.Back:
             SetSelectedPart("");
            kpa.Handled = true;
            return;
        case Keys.Delete:
             SetSelectedPart("");
            kpa.Handled = true;
            return;
            case Keys.Up:
        default:
            break;
    }
            // A digit from the main row or from the number pad.
            if (kpa.KeyCode >= Keys.D0 && kpa.KeyCode <= Keys.D9 ||
        kpa.KeyCode >= Keys.NumPad0 && kpa.KeyCode <= Keys.NumPad9)	
            {
                string val = GetSelectedPart();
                SelectionStart = Text.Length;

                int oldlen = val.Length;
                val = val.Trim();
                // A part with no padding left is already full, so its trimmed length equals its
                // width and the new digit starts it afresh.
                if (val.Length == oldlen) val = "";
                val += strKeyToString(kpa.KeyCode);
                // Day and month reject values above 31 and 12 by keeping only the new digit: with
                // day " 3", typing 5 gives "35", which becomes "5".
                if ( _selected == SelectedPart.date_day)
                {
                    try
                        {
                       int v = Convert.ToInt16(val);
                       if (v > 31)
                          val = strKeyToString(kpa.KeyCode);
                    }
                       catch	(Exception) 
                       { val = strKeyToString(kpa.KeyCode); }
                   }
                if ( _selected == SelectedPart.date_month)
                {
                    try
                       {
                       int v = Convert.ToInt16(val);
                       if (v > 12)
                          val = strKeyToString(kpa.KeyCode);
                    }
                       catch	(Exception)
                       { val = strKeyToString(kpa.KeyCode); }
                }

                    SetSelectedPart(val);
                    // Once the part is full, for example day "28", editing moves to the next part.
                    // _selected is set directly because SetSelectedPart has already raised the
                    // flag for OnKeyUp. After a full year, focus passes to the parent's next
                    // control.
                    if (val.Length == oldlen)
                    {
                        if ( _selected == SelectedPart.date_day)
                            _selected = SelectedPart.date_month;
                        else if ( _selected == SelectedPart.date_month)
                            _selected = SelectedPart.date_year;
                        else
                            Parent.SelectNextControl(this, true, false, false, false);
                    }
                }
        }
        protected override void OnMouseDown(MouseEventArgs mea)
        {
            // Only the left button picks a part. Other buttons get the default handling.
            if (mea.Button == MouseButtons.Left)
            {
                // Finds the shortest prefix of the text that is wider than the click's X. A count
                // up to 3 means the day with its dot, up to 6 the month, and anything else the
                // year. Clicking the first month digit makes the 4-character prefix the first
                // wider one, so xx is 4 and the month is chosen.
                Graphics g = CreateGraphics();
                int	xx;
                for (xx=1; xx<this.Text.Length; xx++)
                {
                    if (g.MeasureString(Text.Substring(0,xx), this.Font).Width > mea.X)
                        break;
                }
                g.Dispose();
                if (xx<=3)
                    SelectPart(SelectedPart.date_day);
                else if (xx<=6)
                    SelectPart(SelectedPart.date_month);
                else
                    SelectPart(SelectedPart.date_year);

                ShowSelectedPart();
            }
            else
                base.OnMouseDown(mea);
        }
        /// <summary>
        /// Restores the normal colour; OnGotFocus also calls this, so a red mark is cleared while
        /// editing.
        /// </summary>
        public void	MarkAsValid()
        {
            this.ForeColor = System.Drawing.SystemColors.WindowText;
            _bValid = true;
        }
        public void	MarkAsInvalid()
        {
            this.ForeColor = System.Drawing.Color.Red;
            _bValid = false;
        }
        /// <summary>
        /// An all-blank date counts as valid. Otherwise the parts must form a real date with a year
        /// from 1900 to 2100, the same test as dtValue, and the outcome sets both the colour and
        /// isValid.
        /// </summary>
        private void CheckDateOnLostFocus()
        {
            if (_day.Trim() != "" || _month.Trim() !="" || _year.Trim() != "")
                {
                try
                {
                int	year = Convert.ToInt32(_year);
                if (year < 1900 || year > 2100)
                    year = -1;
                int	month = Convert.ToInt32(_month);
                int	day = Convert.ToInt32(_day);
                DateTime test = new DateTime(year, month, day); 
                MarkAsValid();
                return;
            }
                catch(Exception) { MarkAsInvalid(); return;}
            }
            MarkAsValid();
            }
    }
};

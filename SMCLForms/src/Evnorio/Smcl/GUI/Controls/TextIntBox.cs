/*
 * A Windows Forms text box for whole numbers. A key-press filter admits only digits, signs,
 * backspace and copy/paste. On losing focus, Validate parses the text as Int64, checks
 * MinVal/MaxVal and an optional exact digit count, stores the message in ErrorText and paints the
 * text red when it is non-empty. ErrorText is cleared again when focus returns. Optionally, focus
 * moves to the next control once the caret reaches MaxLength.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evnorio.Smcl.GUI.Controls
{
	/// <summary>
	/// Summary description for TextIntBox.
	/// </summary>
	public class TextIntBox : TextBox
	{
		long minVal;
		long maxVal;
		
		/// <summary>
		/// The exact number of digits required, ignoring leading signs. The default of -1, or any
		/// value of 0 or less, disables the check.
		/// </summary>
		public int FieldSize;

		private string _ErrMessage;
		private bool bSwitchOnFill;
		private System.Drawing.Font CurrentFont;
		
		
		public TextIntBox() : base()
		{
			CurrentFont = new System.Drawing.Font("Arial",8);
			this.Font = CurrentFont; 
			// Twenty characters fit the longest Int64 text, "-9223372036854775808".
			this.MaxLength = 20;
			FieldSize = -1;
			this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			bSwitchOnFill  = false;
			// Unlike the decimal box, range checking is always applied. The defaults span the
			// whole Int64 range, so only parsing can fail until the bounds are narrowed.
			minVal = System.Int64.MinValue;
			maxVal = System.Int64.MaxValue;
			_ErrMessage = "";
		}
		 
		/// <summary>
		/// Holds the result of the last Validate run on focus loss. It is reset to empty when focus
		/// is gained.
		/// </summary>
		public string ErrorText
		{
			get {return _ErrMessage;}
		}
		public bool SwitchToNextOnFill
		{
			get { return bSwitchOnFill; }
			set { bSwitchOnFill = value; }
		}

		public System.Drawing.Font font
		{
			get { return CurrentFont; }
			set
			{
				CurrentFont = value;
				this.Font = CurrentFont;
			}
		}
		
		public long MinVal
		{
			get { return minVal; }
			set { minVal = value; }
		}
		
		public long MaxVal
		{
			get { return maxVal; }
			set { maxVal = value; }
		}
		
		protected override void OnGotFocus( System.EventArgs e )
		{
			base.OnGotFocus(e);
			this.ForeColor = System.Drawing.SystemColors.WindowText;
			_ErrMessage = "";
		}

		/// <summary>
		/// Returns an empty string for empty or valid text, and otherwise the first failing
		/// message: range first, then digit count, then the parse exception's message.
		/// </summary>
		public string Validate()
		{
			if (this.Text.Length > 0)
			{
				try
				{
					// Parsing uses the current culture. Text that is not a number, or is out of
					// Int64 range, throws and lands in the catch below.
					long val = System.Convert.ToInt64(this.Text);
					// Digit-count example with FieldSize = 4: "-0123" trims to "0123" and passes,
					// while "-123" fails with the digit-count message.
					if (val < minVal || val > maxVal)
					{
						return "Значение элемента вне допустимого диапазона";
					}
					else if (FieldSize > 0 && this.Text.TrimStart('+', '-').Length != FieldSize)
					{
						return "Число цифр должно быть равно "+FieldSize.ToString();
					}
					else return "";
				}
				catch(System.Exception ex) 
				{
					return ex.Message; 
				}
			}
			else return "";
		}

		protected override void OnLostFocus( System.EventArgs e )
		{
			base.OnLostFocus(e);
			base.SelectionStart = 0; 
			this.SelectionLength = 0; 
			// The message is kept in ErrorText so that callers can read why the text turned red.
			_ErrMessage = Validate();
			if (_ErrMessage != "")
			{
				this.ForeColor = System.Drawing.Color.Red;
			}
			else
			{
				this.ForeColor = System.Drawing.SystemColors.WindowText;
			}
		}

		protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs kpa )
		{
			base.OnKeyUp(kpa);
            // bKeyDownHandled is evaluated after base.OnKeyUp has run, and its result is written
            // into Handled.
            kpa.Handled = bKeyDownHandled(kpa);

            if (!bSwitchOnFill) return;
			switch(kpa.KeyCode)
			{
				case System.Windows.Forms.Keys.D0:
				case System.Windows.Forms.Keys.D1:
				case System.Windows.Forms.Keys.D2:
				case System.Windows.Forms.Keys.D3:
				case System.Windows.Forms.Keys.D4:
				case System.Windows.Forms.Keys.D5:
				case System.Windows.Forms.Keys.D6:
				case System.Windows.Forms.Keys.D7:
				case System.Windows.Forms.Keys.D8:
				case System.Windows.Forms.Keys.D9:
				case System.Windows.Forms.Keys.OemMinus:
				case System.Windows.Forms.Keys.Oemplus:
					// Reached only after a digit, minus or plus key, and only when the caret sits
					// at MaxLength. With the default of 20, this is after the twentieth character.
					if (this.SelectionStart == this.MaxLength)
					{
						this.Parent.SelectNextControl(this,true,false,false,false);
					}
					break;
				default:
					break;	
			}
		}
		
		protected override void OnKeyPress( System.Windows.Forms.KeyPressEventArgs kpea )
		{
			kpea.Handled = bKeyHandled( kpea );
			base.OnKeyPress(kpea);
		}
		
		
		/// <summary>
		/// Returning true marks the character as handled, so it is not inserted.
		/// </summary>
		private bool bKeyHandled( System.Windows.Forms.KeyPressEventArgs kpea )
		{
			// запрет подачи любых клавиш, кроме числовых и "минуса"
			if ( kpea.KeyChar >= '0' && kpea.KeyChar <= '9') return false;
			if ( kpea.KeyChar == '+' || kpea.KeyChar == '-') return false;
			
			// обработка BackSpace
			if ( kpea.KeyChar == (int)Keys.Back ) return false;
			
			// обработка CTRL+V и CTNR+C
			if ((kpea.KeyChar == 22) || (kpea.KeyChar == 3 )) return false;
			
			return true;
		}

        /// <summary>
        /// Returns false for digits on both the top row and the keypad, for keypad plus and minus,
        /// Delete, Backspace, the Ctrl key itself, Ctrl+V and Ctrl+C. Every other key gives true.
        /// </summary>
        private bool bKeyDownHandled( System.Windows.Forms.KeyEventArgs kpa )
        {
            bool fRetVal = true;

            switch (kpa.KeyCode)
            {
                case Keys.NumPad0:
                    return false;
                case Keys.NumPad1:
                    return false;
                case Keys.NumPad2:
                    return false;
                case Keys.NumPad3:
                    return false;
                case Keys.NumPad4:
                    return false;
                case Keys.NumPad5:
                    return false;
                case Keys.NumPad6:
                    return false;
                case Keys.NumPad7:
                    return false;
                case Keys.NumPad8:
                    return false;
                case Keys.NumPad9:
                    return false;
                case Keys.D0:
                    return false;
                case Keys.D1:
                    return false;
                case Keys.D2:
                    return false;
                case Keys.D3:
                    return false;
                case Keys.D4:
                    return false;
                case Keys.D5:
                    return false;
                case Keys.D6:
                    return false;
                case Keys.D7:
                    return false;
                case Keys.D8:
                    return false;
                case Keys.D9:
                    return false;
                case Keys.Add:
                    return false;
                case Keys.Subtract:
                    return false;
                case Keys.Delete:
                    return false;
                case Keys.Back:
                    return false;
                case Keys.ControlKey:
                    return false;
                case Keys.V:
                    // True unless the modifiers are exactly Control, so Ctrl+Shift+V still counts
                    // as handled.
                    fRetVal = (kpa.Modifiers != System.Windows.Forms.Keys.Control);
                    return fRetVal;
                case Keys.C:
                    fRetVal = (kpa.Modifiers != System.Windows.Forms.Keys.Control);
                    return fRetVal;
                default:
                    break;
            }
            return true;
        }
	}
}

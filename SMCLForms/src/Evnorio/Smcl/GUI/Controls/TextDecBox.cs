/*
 * A Windows Forms text box for decimal numbers. A key filter admits only digits, separators,
 * signs, backspace and copy/paste. On losing focus, Validate normalises the separator to a comma,
 * trims the fractional digits to Dimention and checks the range and the integer length, turning
 * the text red when it returns a message. dValue reads the number using the current culture's
 * decimal separator. Optionally, focus moves to the next control once the caret reaches MaxLength.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evnorio.Smcl.GUI.Controls
{
	/// <summary>
	/// Summary description for TextDecBox.
	/// </summary>
	public class TextDecBox : TextBox
	{
        private double minVal;
        private double maxVal;
        /// <summary>
        /// iDim is the maximum number of digits kept after the comma, and iLen is the maximum
        /// length of the integer part, both enforced in Validate.
        /// </summary>
        private int iDim;
        private int iLen;
		/// <summary>
		/// Range checking stays off until MinVal or MaxVal is assigned, or ControlRange is set
		/// directly.
		/// </summary>
		private bool bControlRange;
		private bool bSwitchOnFill;
		private System.Drawing.Font CurrentFont;
		
		public TextDecBox()
		{
			CurrentFont       = new System.Drawing.Font("Arial",8);
			this.Font     = CurrentFont;
			bSwitchOnFill = false;
			iDim          = 5;
			iLen          = 20;
			bControlRange = false;
			this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            minVal        = System.Double.MinValue;
            maxVal        = System.Double.MaxValue;
		}

		public bool SwitchToNextOnFill
		{
			get { return bSwitchOnFill; }
			set { bSwitchOnFill = value; }
		}

		public int Dimention
		{
			get { return iDim; }
			set 
			{ 
				iDim = value; 
				// Negative values clamp to 0. Validate then keeps only the comma, so "3,14"
				// becomes "3,".
				if (iDim < 0) iDim = 0;
			}
		}
		
		public int Length
		{
			get { return iLen; }
			set 
			{ 
				iLen = value; 
				// A negative length falls back to the default of 20 rather than to 0.
				if (iLen < 0) iLen = 20;
			}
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
		
		public double MinVal
		{
			get { return minVal; }
			set 
			{ 			
				minVal = value; 
				// Assigning either bound switches range checking on. The other bound keeps its
				// Double.MinValue or Double.MaxValue default.
				bControlRange = true;				
			}
		}

        public double MaxVal
		{
			get { return maxVal; }
			set 
			{
                maxVal = value;
                bControlRange = true;
			}

		}
		
		public bool ControlRange
		{
			get { return bControlRange; }
			set { bControlRange = value; }
		}

		protected override void OnGotFocus( System.EventArgs e )
		{
			base.OnGotFocus(e);
			this.ForeColor = System.Drawing.SystemColors.WindowText;
		}

        /// <summary>
        /// Returns 0 for empty or unparsable text. Since dots are not rewritten here, the text is
        /// expected to have passed through Validate, which OnLostFocus calls.
        /// </summary>
        public double dValue()
        {
            double fRet = 0;

            String S;
            // The current culture's decimal separator is found by formatting 1.1 and taking its
            // second character. For example, "1,1" gives ",".
            double TestVal = 1.1;
            S = TestVal.ToString();
            string SS = S.Substring(1, 1);


            if (this.Text.Length > 0)
            {
                string sNew = this.Text.Replace(",", SS);
                try
                {
                    fRet = Convert.ToDouble(sNew);
                }
                catch (Exception)
                {
                    fRet = 0;
                }
            }
            return fRet;
        }

		/// <summary>
		/// Returns an empty string when the text is empty or acceptable, and otherwise a message.
		/// As a side effect, it rewrites Text.
		/// </summary>
		public string Validate()
		{
            String S, SS;
			string sRet = "";
            double fRes = 1.1;

            S = fRes.ToString();
            SS = S.Substring(1, 1);

            if (this.Text.Length > 0)
			{                
                // Text itself is normalised to commas, while the copy parsed below uses the
                // culture separator. Later checks therefore look for a comma.
                this.Text = this.Text.Replace(".", ",");
                string sNew = this.Text.ToString();
                sNew = sNew.Replace(",", SS);
                sNew = sNew.Replace(".", SS);
                try
				{
                    fRes = Convert.ToDouble(sNew);

					// A later integer-length failure overwrites a range message, so only the last
					// failing check is reported.
					if (bControlRange)
					{							
						if (fRes < minVal || fRes > maxVal)
						{
							sRet = "Значение элемента вне допустимого диапазона";
						
						}
					}

                    int idx = this.Text.IndexOf(",");

                    if (idx > 0)
                    {
                        // Worked example with iDim = 5: "12,345678" has its comma at index 2 and a
                        // length of 9, which is more than 8, so the text is cut to "12,34567".
                        if (this.Text.Length > idx + iDim + 1)
                        {
                            this.Text = this.Text.Substring(0, idx + iDim + 1);
                        }
                    }
                    else
                    {
                        // With no comma (index -1), or with a comma in the first position, the
                        // whole text length counts as the integer part.
                        idx = this.Text.Length;
                    }
                    // Example with iLen = 20: a 21-digit number without a comma gives idx = 21 and
                    // fails. A sign character also counts toward this length.
                    if (idx > iLen)
                    {
                        sRet = "Целая часть вне допустимого диапазона"; ;
                    }
                    
                }
				catch(System.Exception ex) 
				{
					// Parse failures, such as "1,2,3" or "-", return the exception's message.
					sRet = ex.Message;
				}
			}
			return sRet;
		}

		protected override void OnLostFocus( System.EventArgs e )
		{
			base.OnLostFocus(e);
			// The selection is cleared before validation so that the control does not keep
			// highlighted text once focus has left.
			base.SelectionStart = 0; 
			this.SelectionLength = 0; 

			if (Validate() != "")
			{
				this.ForeColor = System.Drawing.Color.Red;
			}
			else
			{
				this.ForeColor = System.Drawing.SystemColors.WindowText;
			}
		}

		protected override void OnKeyPress( System.Windows.Forms.KeyPressEventArgs kpea )
		{
			kpea.Handled = bKeyHandled( kpea );
			base.OnKeyPress(kpea);
		}


		private bool bKeyHandled( System.Windows.Forms.KeyPressEventArgs kpea )
		{
			// Returning true marks the key as handled, which discards the character.
			if ( kpea.KeyChar >= '0' && kpea.KeyChar <= '9') return false;
            // The value 8 is backspace. The comma, dot, plus and minus keys are allowed anywhere,
            // so their placement is only checked later by parsing in Validate.
            if ((kpea.KeyChar == 8) || (kpea.KeyChar == ',') || (kpea.KeyChar == '.') || (kpea.KeyChar == '+') || (kpea.KeyChar == '-')) return false;            
			
			// The values 22 and 3 are the control characters produced by Ctrl+V and Ctrl+C, so
			// paste and copy keep working.
			if ((kpea.KeyChar == 22) || (kpea.KeyChar == 3 )) return false;
			return true;
		}
        /// <summary>
        /// The check compares against the TextBox MaxLength, not against Length. The jump only
        /// fires after a digit, comma, minus or plus key.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs kpa)
        {
            base.OnKeyUp(kpa);
            if (!bSwitchOnFill) return;
            switch (kpa.KeyCode)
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
                case System.Windows.Forms.Keys.Oemcomma:
                case System.Windows.Forms.Keys.OemMinus:
                case System.Windows.Forms.Keys.Oemplus:
                    if (this.SelectionStart == this.MaxLength)
                    {
                        // Moves forward in tab order without requiring tab stops, without
                        // searching nested controls and without wrapping.
                        this.Parent.SelectNextControl(this, true, false, false, false);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}

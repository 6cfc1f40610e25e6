/*
 * A TextBox that accepts a typed character only if Alphabet is empty, or the character belongs to
 * a class named in Alphabet or to the literal list after Alphabet's last '+'. It can move focus
 * forward once the caret reaches MaxLength. Validate reports a length mismatch against the Size
 * field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evnorio.Smcl.GUI.Controls;
namespace Evnorio.Smcl.GUI.Controls
{
	public class TextStrBox : TextBox
	{

   	
		public TextStrBox()
		{
		
			CurrentFont = new Font("Arial",8f);

			this.Font =CurrentFont;

			bSwitchOnFill = false;

			strAlphabet = "";
			strCharacterSet = "";
			Size = 0;
			bRequired = false;
			
		}

		public bool SwitchToNextOnFill
		{
			get
			{
				return bSwitchOnFill;
			}
			set
			{
				bSwitchOnFill = value;
			}
		}

		public Font font
		{
			get
			{
				return CurrentFont;
			}
			set
			{
				CurrentFont = value;
				this.Font = CurrentFont;
			}
		}


		public string Alphabet 
		{
			get 
			{
				return strAlphabet;
			}
			set
			{
				strAlphabet = value;
				strCharacterSet = "";
				// Example: in "$$NUMBER+-" the last '+' is at index 8, so "-" becomes the extra
				// set. "$$LATIN+$$NUMBER" leaves the extra set empty because its tail begins with
				// "$$"; those classes are then found by substring search. A '+' at index 0 is not
				// treated as a separator.
				int i = strAlphabet.LastIndexOf("+");
				if (i > 0)
				{
					if ((strAlphabet.Length > (i+2)) && (strAlphabet.Substring(i+1,2) == "$$"))
						return;
				    strCharacterSet = strAlphabet.Substring(i+1, strAlphabet.Length - i - 1);
				}


			}

		}
		
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.ForeColor = SystemColors.WindowText;
		}
		
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			// Clears any selection and puts the caret at the start when focus leaves.
			this.SelectionStart = 0;
			this.SelectionLength = 0;
			if (Text.Length > 0)
			{
				BackColor = SystemColors.Window;
			}
		}

		protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs kpa)
		{
			// While switching is on, releasing a key outside the excluded editing keys skips the
			// base handler. KeyUp subscribers then see only releases of the excluded keys.
			if (bSwitchOnFill && (kpa.KeyCode != Keys.Tab) && (kpa.KeyCode != Keys.Left) && (kpa.KeyCode != Keys.Back) && (kpa.KeyCode != Keys.Delete) && (kpa.KeyCode != Keys.Back))
			{
				if (SelectionStart == MaxLength) 
				{
					Parent.SelectNextControl(this, true, false, false, false); 
				}
			}
			else
			
			{
				base.OnKeyUp(kpa);
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs kpea)
		{
			kpea.Handled = !bCheckByAlphabet(kpea);
			base.OnKeyPress(kpea);
		}

		/// <summary>
		/// The checks combine by OR: a character passes if any named class or the extra set
		/// contains it. For example, "$$NUMBER+-" accepts only digits and '-'.
		/// </summary>
		private bool bCheckByAlphabet(System.Windows.Forms.KeyPressEventArgs kpea)
		{
			if (kpea.KeyChar == 8) 
			{
				return true;
			}
			
			if (strAlphabet == "") {
				return true;
			}
    
			if (strAlphabet.IndexOf("$$LATIN")>=0 && isLatin(kpea.KeyChar)) {
				return true;
			}
    
			if (strAlphabet.IndexOf("$$NUMBER")>=0 && isNumber(kpea.KeyChar)) { 
				return true;
			}

			if (strAlphabet.IndexOf("$$PUNCTUATION")>=0 && isPunctuation(kpea.KeyChar)) { 
				return true;
			}
    
			if (strAlphabet.IndexOf("$$RUS")>=0 && isRussian(kpea.KeyChar)) { 
				return true;
			}

			if (strCharacterSet.IndexOf(kpea.KeyChar.ToString())>=0)
			{
				return true;
			}

			return false;
		}

		private bool isLatin(char c) 
		{
			return (c >= 'a' && c <= 'z') || (c >='A' && c <= 'Z');
		}
  
		private bool isNumber(char c) 
		{
			return (c >= '0' && c <= '9');
		}

		private bool isPunctuation(char c) 
		{
			string strPunct = "!.,;:\'\"&";
			return strPunct.IndexOf(c)>=0;
		}

		private bool isRussian(char c) 
		{
			return ((c >= 0x430 && c <= 0x44F) || (c >= 0x410 && c <= 0x42F));
		}

		public string Validate()
		{
		    // A Size of zero or less turns the check off; otherwise the length must equal Size
		    // exactly. An empty return string means the text is valid.
		    if (Size > 0)
			{
				if (Size != Text.Length)
				{
					return "Число символов в строке должно быть равно " + Size.ToString(); 
				}
			}
			return "";
		}
		public int Size;
		public bool bRequired;
		


		private string strAlphabet, strCharacterSet;
		private bool bSwitchOnFill;
		private Font CurrentFont;
	}
}

/*
 * A TextBox that checks each typed character against the mask character at the caret position and
 * uses a named alphabet for mask characters it does not recognize. It can also move focus to the
 * next control once the caret reaches the end. Setting Mask also sets MaxLength, and OnKeyUp
 * compares the caret against MaxLength for that focus jump.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evnorio.Smcl.GUI.Controls;
namespace Evnorio.Smcl.GUI.Controls
{
	///	1. SwitchToNextOnFill -- свойство, определяющее перемещение фокуса на следующий
	///		контрол после окончательного набора данных 
	///	2. Шрифт устанавливается через свойство font, а не как полагается -- Font -- 
	///		из-за особенностей реализации работы Doc->PDF
	
	public class TextMaskedStrBox : TextBox
	{
		public TextMaskedStrBox()
		{
			CurrentFont = new Font("Arial",8f);
			this.Font =CurrentFont;
			bSwitchOnFill = false;
			strAlphabet = "";
		}
		
		public string Mask 
		{
			get 
			{
				return strMask;
			}
			set 
			{
				strMask = value;
				// The box holds at most one character per mask position.
				this.MaxLength = strMask.Length;
			}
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
			if (Text.Length > 0)
			{
				BackColor = SystemColors.Window;
			}
		}

		protected override void OnKeyUp(KeyEventArgs kpa)
		{
			base.OnKeyUp(kpa);
			if (bSwitchOnFill)
			{
				// Releasing Tab, Left, Backspace or Delete never triggers the jump, so editing at
				// the end stays in this box. After any other key, a caret at MaxLength moves focus
				// forward, not limited to tab stops, without entering nested containers and
				// without wrapping.
				if ((kpa.KeyCode != Keys.Tab) && (kpa.KeyCode != Keys.Left) && (kpa.KeyCode != Keys.Back) && (kpa.KeyCode != Keys.Delete) && (kpa.KeyCode != Keys.Back))
					if (SelectionStart == MaxLength) 
					{
						Parent.SelectNextControl(this, true, false, false, false); 
					}
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs kpea)
		{
			int i = this.SelectionStart;
			// Setting Handled to true before the base handler runs suppresses the character.
			kpea.Handled = !bCheckByMask(kpea.KeyChar, i);
			base.OnKeyPress(kpea);
		}

		private bool bCheckByMask(char cChar, int iCharPos)
		{
			// Backspace (code 8) is always let through so text can be deleted.
			if (cChar == 8) 
			{
				return true;
			}
			// Typing past the last mask position is rejected.
			if (iCharPos >= strMask.Length)
			{
				return false;
			}
			char cMask = strMask[iCharPos];
			// Example: with mask "00-99", position 0 takes only a digit and position 3 takes a
			// digit or a space. Position 2 ('-') goes to the default branch and is checked against
			// Alphabet. Each uppercase mask letter rejects the space that its lowercase form
			// allows.
			switch(cMask) 
			{
				case 'V':
					return bCheckByAlphabet(cChar);
				case '0':
					return isNumber(cChar);
				case '9':
					return isNumber(cChar) || cChar == ' ';
				case 'L':
					return isLatin(cChar);
				case 'l':
					return isLatin(cChar) || cChar == ' ';
				case 'R':
					return isRussian(cChar);
				case 'r':
					return isRussian(cChar) || cChar == ' ';
				default:
					return bCheckByAlphabet(cChar);
			}
			
		}
		
		private bool bCheckByAlphabet(char cChar) 
		{
			if (cChar == 8) 
			{
				return true;
			}
			// An empty alphabet accepts everything. The name must match exactly, and an
			// unrecognized name also accepts everything.
			if (strAlphabet == "") {
				return true;
			}
    
			if (strAlphabet == "$$LATIN") {
				return isLatin(cChar);
			}
    
			if (strAlphabet == "$$NUMBER") { 
				return isNumber(cChar);
			}

			if (strAlphabet == "$$PUNCTUATION") { 
				return isPunctuation(cChar); 
			}
    
			if (strAlphabet == "$$RUS") { 
				return isRussian(cChar);
			}
			return true;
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
			// Covers the basic Cyrillic capital and small letters, U+0410 to U+044F.
			return ((c >= 0x430 && c <= 0x44F) || (c >= 0x410 && c <= 0x42F));
		}
		
		private string strAlphabet;
		private string strMask;
		private bool bSwitchOnFill;
		private Font CurrentFont;
	}
}

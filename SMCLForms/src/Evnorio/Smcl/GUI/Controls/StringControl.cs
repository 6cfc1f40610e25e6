/*
 * Builds a masked string editor from child controls laid out on one row. Assigning Mask splits the
 * mask at each backslash and its following character: the text between them goes to a
 * TextMaskedStrBox, and the characters after each run of backslashes go into a Label. Text joins
 * the box and label texts into one string, and setting it splits a string back into the boxes by
 * their MaxLength. SetNewFont places every child left to right and resizes the control, so it runs
 * again after each Mask or font change. Any box's TextChanged is raised again as ValueChanged.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Evnorio.Smcl.GUI.Controls
{
	public class StringControl : System.Windows.Forms.UserControl
	{
		#region Fields
		/// <summary>
		/// Holds the last mask assigned; null leaves the control with no children.
		/// </summary>
		private string strMask;

		ArrayList ChildControls;

		Font CurrentFont;
		bool _bValid;
		#endregion Fields
		#region Events
		public delegate void ValueChangeHandler(object sender, EventArgs e);
		public event EventHandler ValueChanged;
		#endregion Events

		#region  Designer Generated code
		private string strAlphabet;
		private Container components = null;
		/// <summary>
		/// With no children yet, SetNewFont leaves w and h at 0, so the control ends up 2 wide and
		/// 0 high and the designer size is replaced.
		/// </summary>
		public StringControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			CurrentFont = new Font("Arial", 8);
			ChildControls = new ArrayList();
			SetNewFont(CurrentFont);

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
                // Boxes created by a later Mask assignment are given it there.
                foreach (Control c in Controls)
                {
                    if (c is TextMaskedStrBox) { ((TextMaskedStrBox)c).Alphabet = strAlphabet; }
                }
			}
		}

		public Font font
		{
			get
			{
				return CurrentFont;
			}
			// Sets both the UserControl Font and the cached font, then lays the children out again
			// so widths follow the new glyph sizes.
			set
			{
				CurrentFont = value ;
				this.Font = CurrentFont ;
				SetNewFont(CurrentFont);
			}



		}

		public override string Text {
			get 
			{
				// Each box's text is padded with spaces up to its MaxLength, so every segment has
				// a fixed width in the result and the setter can split it again by position.
				string s, stub;
																												   
				s = "";
				foreach(Control ctrl in Controls)
				{
					try
					{
						TextMaskedStrBox masktc = (TextMaskedStrBox)ctrl;
						masktc.BorderStyle = BorderStyle.FixedSingle;
						stub = masktc.Text;
						while (stub.Length < masktc.MaxLength)  stub+= " ";
						s += stub;
					}
					catch(Exception)
					{
						try
						{
							// A child that is neither a box nor a label fails both casts and adds
							// nothing.
							Label l = (Label) ctrl;
							s += l.Text;
						}
						catch (Exception) {}
					}

				}	


				return s;
			}
			set 
			{
				string s, s1;
				Label l;
				TextMaskedStrBox tmsb;

				s = value;
				s1 = "";

				foreach(Control ctrl in Controls)
				{
					if(ctrl is Label)
					{
						l = (Label) ctrl;

						try
						{   
							if (s.Length >= l.Text.Length)
								s1 = s.Substring(0, l.Text.Length);
							else s1 = "";

						}
						catch (Exception) {s1 = l.Text;}
						// A label's text is never changed here; the matching characters of the
						// input are skipped by the label's length, whatever they contain.
						if (s1 != l.Text) {s1 = l.Text;}

						if (s.Length >= l.Text.Length)
							s = s.Substring(l.Text.Length);
						else s = "";
					}

					if (ctrl is TextMaskedStrBox)
					{
						tmsb = (TextMaskedStrBox) ctrl;
						
						try
						{   
							// If both boxes have MaxLength 2 and the label is "-", the value
							// "12-34" gives "12" to the first box, skips "-", and gives "34" to
							// the second; a short input leaves the later boxes empty.
							if (s.Length > 0)
								s1 = s.Substring(0, Math.Min (s.Length, tmsb.MaxLength));
							else s1 = "";

						}
						catch (Exception) {s1 = "";}

						tmsb.Text = s1.TrimEnd();
						if (s.Length >= tmsb.MaxLength)
							s = s.Substring(tmsb.MaxLength);
						else s = "";
					}
				}
				
			}
		}

		//	This function returns the current string mask
		//	Each delimiter character follows a '\' character
		public string Mask
		{

			get {  return strMask;} 

			set
			{
                Controls.Clear();
				#region Create string's TextMaskedStrBoxes and Labels
				strMask = value;
				// Controls.Clear runs before this check, so a null mask still removes all the old
				// children.
				if (strMask == null) return ;
				//	Some may choose to mask text with no delimiter characters
				if (strMask.Length == 0)
				{
					TextMaskedStrBox tmsb = new TextMaskedStrBox();
                    tmsb.TextChanged += new EventHandler(onTextChanged);
					tmsb.Alphabet = strAlphabet;
					tmsb.Mask = "";
					Controls.Add(tmsb);
					return;
				}

				int i = 0;
				int istring = 0;
				// For "99\-99" the first backslash is at 2, so a box gets mask "99", the pair "\-"
				// gives a label "-", and istring moves to 4.
				while ((i = strMask.IndexOf('\\',istring)) >= 0)
				{				
					
					TextMaskedStrBox tmsb = new TextMaskedStrBox();
                    tmsb.TextChanged += new EventHandler(onTextChanged);

					tmsb.BorderStyle = BorderStyle.FixedSingle;
					tmsb.Alphabet = strAlphabet;
					tmsb.Mask = strMask.Substring(istring,i-istring);

                    Controls.Add(tmsb);

					//	Get the delimiter characters.  I allow more that one.
					string substrdelim="";
					// Steps two characters at a time, so "\-\/" gives one label "-/" and not two
					// labels.
					for (istring = i; istring < strMask.Length; istring+=2)
					{	//	End of string. Break
						if (strMask[istring] != '\\') break;
						substrdelim+=strMask[istring + 1];
					}

					//	Create a label with the delimiter(s)
					Label l = new Label();
					l.Text = substrdelim;
					l.TextAlign = ContentAlignment.MiddleCenter;

                    Controls.Add(l);
					
				}
                // Text after the last delimiter gets its own box; a mask that ends in a delimiter
                // adds no box here.
                if (istring < this.strMask.Length)
                {
                    TextMaskedStrBox tmsb = new TextMaskedStrBox();
                    tmsb.TextChanged += new EventHandler(onTextChanged);
                    tmsb.BorderStyle = BorderStyle.FixedSingle;
                    tmsb.Alphabet = strAlphabet;
                    tmsb.Mask = strMask.Substring(istring, strMask.Length - istring);

                    Controls.Add(tmsb);
                }
				//	Assure that the addition of the TextMaskedStringBox(es) and labels
				//	could cause a resizing.
				SetNewFont(CurrentFont);
				#endregion



			}
		}

		//	Mark this control and all components as valid
		public void MarkAsValid()
		{
			_bValid = true;
			// Only the children present now are recolored; a later Mask assignment makes new
			// children with their default color.
			foreach(Control ctrl in Controls)
			{
				ctrl.ForeColor = SystemColors.WindowText;
			}
		}
	
		//	Mark this control and all components as invalid.  
		public void MarkAsInvalid()
		{
			_bValid = false;
			foreach(Control ctrl in Controls)
			{
				ctrl.ForeColor = Color.Red;
			}
		}
		#endregion Properties
		#region Methods

		#region Display Methods
		
		private void SetNewFont(Font newFont)
		{
		//	This method checks whether the string should be resized.
		//	If so, it resizes this control and re-positions all of the
		//	children controls.
			int w = 0;
			int h = 0;
			this.SuspendLayout();
			int i = 0;

            String MaskName = "Evnorio.Smcl.GUI.Controls.TextMaskedStrBox";
            int MaskName_length = MaskName.Length;
			Graphics g = this.CreateGraphics();
			SizeF sizef;

            foreach (Control ctrl in Controls)
            {
                String c = ctrl.ToString();
                // A child counts as a box when its ToString starts with the full box type name,
                // and every other child is handled as a Label.
                String name = c.Length > MaskName_length ? c.Substring(0, MaskName_length) : "";
                if (name != MaskName)
                {
                    ctrl.Location = new Point(w, i);
                    ctrl.Font = newFont;
                    sizef    = g.MeasureString(ctrl.Text, newFont);
                    w += (int)sizef.Width + 1;
                    h = (int)sizef.Height + 7;
                    ctrl.Size = new Size((int)sizef.Width + 1, h);
                    ((Label)ctrl).TextAlign = ContentAlignment.MiddleCenter;
                }
                else
                {
                    ctrl.Font = newFont;
                    string z = "";
                    // Sizes a box for one "W" per mask character, a wide glyph, so the widest
                    // input fits.
                    for (int j = 0; j < ((TextMaskedStrBox)ctrl).Mask.Length; j++)
                    {
                        z += "W";
                    }
                    ctrl.Location = new Point(w, i);
                    sizef = g.MeasureString(z, newFont);
                    h = (int)sizef.Height + 7;
                    w += (int)sizef.Width;
                    ctrl.Size = new Size((int)sizef.Width, h);
                }
            }
			g.Dispose();

			this.ResumeLayout();

			// i is always 0, so the children form one row. Width is their summed widths plus 2,
			// and Height is the last child's height, the text height plus 7.
			Width = w+2;
			Height = h;

		}
		#endregion
		#region Event Handlers

		/// <summary>
		/// Passes on the child's event arguments but with this control as sender.
		/// </summary>
		protected virtual void onTextChanged(object sender, EventArgs e)
		{
			// Raise the ValueChanged event
			if (ValueChanged != null) ValueChanged(this, e);

		}
		#endregion

		#endregion Methods
		#region  Designer Generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here; the child controls go through
			// base.Dispose.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// StringControl
			// 
			this.Name = "StringControl";
            this.Size = new System.Drawing.Size(432, 32);

		}
		#endregion Component Designer generated code
		#endregion
	}
}

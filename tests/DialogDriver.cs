using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace SMCLForms.Tests
{
	/// <summary>
	/// Answers the modal dialogs a job shows, so that no test waits on one. While it lives, a Windows Forms
	/// timer (it also ticks inside a modal loop) finds the topmost open modal form and answers it with the next
	/// answer: a button's text ("Yes", "No", "Cancel", "OK"; under Mono a MessageBox is a form with such
	/// buttons) presses that button; an item of a list box in the dialog (a font size) is picked and accepted;
	/// any other text is a file name, typed into the file dialog's name box and accepted, as a user does.
	/// Each dialog answered is recorded in Seen as "title|text", the text being a MessageBox's message, the
	/// labels of the program's own dialogs or the items of a list box. Once the answers run out, a dialog is
	/// cancelled (Cancel, else No, else OK, else closed) and recorded all the same, so an unexpected dialog
	/// shows in Seen instead of blocking the test.
	/// Use: using (DialogDriver d = new DialogDriver("OK", "/tmp/a.smc")) { menu.PerformClick(); } then check d.Seen.
	/// </summary>
	public sealed class DialogDriver : IDisposable
	{
		public readonly List<string> Seen = new List<string>();
		readonly Queue<string> answers;
		readonly List<Form> answered = new List<Form>();
		readonly Timer timer = new Timer();

		public DialogDriver(params string[] answers)
		{
			this.answers = new Queue<string>(answers);
			timer.Interval = 50;
			timer.Tick += delegate { Answer(); };
			timer.Start();
		}

		void Answer()
		{
			Form dialog = null;
			// a dialog answered stays visible until its loop ends; under Mono a file dialog shown again
			// keeps its last DialogResult, so answered dialogs are remembered while they are visible
			answered.RemoveAll(f => !f.Visible);
			foreach (Form f in Application.OpenForms)
				if (f.Modal && f.Visible && !answered.Contains(f))
					dialog = f;
			if (dialog == null)
				return;
			answered.Add(dialog);
			FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			string text = message != null ? (string)message.GetValue(dialog) : "";
			foreach (Control c in dialog.Controls)
				if (c is Label && dialog.GetType().Assembly != typeof(Form).Assembly)
					text += (text == "" ? "" : ",") + c.Text;
				else if (c is ListBox)
					foreach (object item in ((ListBox)c).Items)
						text += (text == "" ? "" : ",") + item;
			Seen.Add(dialog.Text + "|" + text);

			string answer = answers.Count > 0 ? answers.Dequeue() : null;
			foreach (string name in answer != null ? new string[] { answer } : new string[] { "Cancel", "No", "OK" })
				foreach (Control c in dialog.Controls)
					if (c is Button && c.Enabled && c.Text == name)
					{
						((Button)c).PerformClick();
						return;
					}
			if (answer != null && dialog.AcceptButton != null)
				foreach (Control c in dialog.Controls)
					if (c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown)
					{
						c.Text = answer;
						dialog.AcceptButton.PerformClick();
						return;
					}
					else if (c is ListBox && ((ListBox)c).Items.Contains(answer))
					{
						// an item of a list (the font dialog's sizes) is picked, then accepted
						((ListBox)c).SelectedItem = answer;
						dialog.AcceptButton.PerformClick();
						return;
					}
			dialog.DialogResult = DialogResult.Cancel;
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SMCLForms.Tests
{
	/// <summary>
	/// Answers the modal dialogs a job shows, so that no test waits on one. While it lives, a Windows Forms
	/// timer (it also ticks inside a modal loop) finds the topmost open modal form and answers it with the next
	/// answer: a button's text ("Yes", "No", "Cancel", "OK"; under Mono a MessageBox is a form with such
	/// buttons) presses that button; an item of a list box in the dialog (a font size) is picked and accepted;
	/// any other text is a file name, typed into the file dialog's name box and accepted, as a user does. The answer is given from the dialog's own loop, so a dialog it raises (an
	/// overwrite prompt, a message box after the button) is answered in turn. Each dialog answered is recorded
	/// in Seen as "title|text", the text being a MessageBox's message, the labels of the program's own dialogs
	/// or the items of a list box. Once the
	/// answers run out, a dialog is cancelled (Cancel, else No, else OK, else closed) and recorded all the
	/// same, so an unexpected dialog shows in Seen instead of blocking the test; keep a driver alive around
	/// every click that may show one.
	/// Use: using (Form1 form = DialogDriver.StartProgram()) using (DialogDriver d = new DialogDriver("OK",
	/// "/tmp/a.smc")) { menu.PerformClick(); ... } then check d.Seen.
	/// </summary>
	public sealed class DialogDriver : IDisposable
	{
		public readonly List<string> Seen = new List<string>();
		readonly Queue<string> answers;
		readonly HashSet<Form> answering = new HashSet<Form>();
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
			// the last one opened is on top; one being answered is skipped (under Mono a dialog shown again
			// keeps its last DialogResult, so that tells nothing)
			foreach (Form f in Application.OpenForms)
				if (f.Modal && f.Visible && !answering.Contains(f))
					dialog = f;
			if (dialog == null)
				return;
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
			// answered from the dialog's loop rather than in this tick, so that a dialog the answer raises is answered too
			answering.Add(dialog);
			dialog.BeginInvoke((MethodInvoker)delegate
			{
				Press(dialog, answer);
				answering.Remove(dialog);
			});
		}

		static void Press(Form dialog, string answer)
		{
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

		/// <summary>
		/// Starts the main window as Main does, under the Russian culture (Cyrillic values are written in its
		/// ANSI code page), with the templates beside the executable as installed (in tests the test host is
		/// the executable) and no autosave copy left in the registry by another run (it would be offered at
		/// start, or a last folder since removed). The form is shown and its start-up tick has run.
		/// </summary>
		public static Form1 StartProgram()
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
			string samples = Path.Combine(Application.StartupPath, "Samples");
			Directory.CreateDirectory(samples);
			foreach (string file in Directory.GetFiles("Samples"))
			{
				string installed = Path.Combine(samples, Path.GetFileName(file));
				if (!File.Exists(installed) || File.ReadAllText(installed) != File.ReadAllText(file))
					File.Copy(file, installed, true);
			}
			using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\EVNORIO\Editor\1.0", true))
				if (settings != null)
				{
					settings.DeleteValue("AutoSaveFile", false);
					// a removed last folder makes Mono's file dialogs refuse every name
					if (!Directory.Exists((string)settings.GetValue("LastDir", "")))
						settings.DeleteValue("LastDir", false);
				}
			Form1 form = new Form1();
			form.Show();
			typeof(Form1).GetMethod("timerStart_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
			Application.DoEvents();
			return form;
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}
}

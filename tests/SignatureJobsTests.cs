/*
 * Tests drive the main window end to end against the current user's registry and certificate
 * store. The constructor enables the signature menu and turns signing off, and Dispose removes any
 * certificate carrying this instance's subject and deletes its temp folder. Start builds a window
 * the way a launch would and runs its start handler directly. Private controls are reached by
 * reflection through Field. InList handles menu items that open a modal certificate list, and
 * settings written by one window are read back by the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Evnorio.Crypt;
using Evnorio.Smcl;
using Evnorio.Smcl.DOM;
using Evnorio.Smcl.SOM;
using Microsoft.Win32;
using Xunit;

namespace SMCLForms.Tests
{
	/// <summary>Signature jobs through the main window: its menu Подпись/Шифрование, Save and Open, the signed icon.</summary>
	public class SignatureJobsTests : IDisposable
	{
		/// <summary>
		/// A unique subject lets Dispose and Item pick out only this test's certificate among any
		/// others in the store.
		/// </summary>
		readonly string subject = "SignatureJobs " + Guid.NewGuid().ToString("N");
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sign-" + Guid.NewGuid().ToString("N"))).FullName;

		/// <summary>
		/// CreateSubKey opens the key or creates it when absent, so the writes below also succeed
		/// on a fresh profile.
		/// </summary>
		static RegistryKey Settings()
		{
			return Registry.CurrentUser.CreateSubKey(@"SOFTWARE\EVNORIO\Editor\1.0");
		}

		// the signature menu allowed, signing off
		public SignatureJobsTests()
		{
			using (RegistryKey k = Settings())
			{
				k.SetValue("SigningEnabled", "True");
				k.SetValue("SignDocuments", "False");
			}
		}

		public void Dispose()
		{
			// xunit calls Dispose even after a failed test, so certificates imported by a failing
			// test are still removed; only exact subject matches are touched.
			foreach (Certificate c in CryptUI.Certificates(false))
				if (c.Subject == "CN=" + subject)
					CryptUI.Remove(c);
			Directory.Delete(dir, true);
		}

		// the main window as Main starts it (with file, as from the command line)
		static Form1 Start(string file)
		{
			Form1 form = file == null ? new Form1() : new Form1(file);
			SmclEnv.Default.XmlResolver = new SmclResolver(Path.GetFullPath("Samples"));
			form.docLayout.CleanAutoSave();
			form.Show();
			// Invokes the private start handler at once, with null sender and arguments, instead
			// of waiting for its timer; DoEvents then processes the messages it queued.
			typeof(Form1).GetMethod("timerStart_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
			Application.DoEvents();
			Assert.True(Field<MenuItem>(form, "menuSignature").Enabled);
			return form;
		}

		static T Field<T>(Form1 form, string name)
		{
			// An unknown field name makes GetField return null, so a renamed control surfaces here
			// as a NullReferenceException.
			return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static void Click(Form1 form, string menuItem)
		{
			Field<MenuItem>(form, menuItem).PerformClick();
			Application.DoEvents();
		}

		// clicks a menu item that opens a certificate list modally, and acts on the list from a timer
		static void InList(Form1 form, string menuItem, Action<CertificateList> act)
		{
			Exception error = null;
			// Click blocks inside the modal list's message loop; this is a Windows Forms timer, so
			// its ticks run on the UI thread within that loop and can see the visible list.
			using (Timer timer = new Timer())
			{
				timer.Interval = 50;
				timer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms)
						if (f is CertificateList && f.Visible)
						{
							// Stopping first keeps the action from running a second time while it
							// is still busy in the dialog.
							timer.Stop();
							try { act((CertificateList)f); }
							catch (Exception e) { error = e; }
							// When the action leaves the dialog open, Cancel closes it so Click
							// can return.
							if (f.DialogResult == DialogResult.None)
								f.DialogResult = DialogResult.Cancel;
							return;
						}
				};
				timer.Start();
				Click(form, menuItem);
			}
			// The exception was caught inside the message loop and is rethrown only after the
			// dialog has closed.
			if (error != null)
				throw new Exception("in the certificate list", error);
		}

		string Pfx()
		{
			string file = Path.Combine(dir, "my.pfx");
			File.WriteAllBytes(file, CryptTests.Pfx(subject, "pw"));
			return file;
		}

		ListViewItem Item(CertificateList list)
		{
			foreach (ListViewItem item in list.List.Items)
				if (((Certificate)item.Tag).Subject == "CN=" + subject)
					return item;
			return null;
		}

		[Fact]
		public void ManagerImportsListsAndRemovesACertificate()
		{
			string pfx = Pfx();
			using (Form1 form = Start(null))
				InList(form, "menuCertificates", list =>
				{
					list.Import(pfx, "pw");
					ListViewItem item = Item(list);
					// The assertion expects the subject without the CN= prefix in both columns and
					// an expiry date 30 days from today.
					Assert.Equal(new[] { subject, subject, DateTime.Now.AddDays(30).ToShortDateString() },
						new[] { item.Text, item.SubItems[1].Text, item.SubItems[2].Text });
					Assert.Contains(CryptUI.Certificates(true).ToArray(), c => ((Certificate)c).Subject == "CN=" + subject);
					item.Selected = true;
					list.RemoveSelected();
					Assert.Null(Item(list));
				});
			Assert.DoesNotContain(CryptUI.Certificates(false).ToArray(), c => ((Certificate)c).Subject == "CN=" + subject);
		}

		[Fact]
		public void ChosenSigningCertificateSurvivesARestart()
		{
			CryptUI.Import(Pfx(), "pw");
			string thumbprint = null;
			using (Form1 form = Start(null))
			{
				InList(form, "menuSelectCertificate", list =>
				{
					Item(list).Selected = true;
					thumbprint = ((Certificate)Item(list).Tag).Thumbprint;
					list.Choose();
				});
				// chosen, but signing is off
				Assert.Null(form.docLayout.SigningCert);
				Click(form, "menuSignDocuments");
				Assert.Equal(thumbprint, form.docLayout.SigningCert.Thumbprint);
			}
			// A new window reads the registry again, so the checked menu and the same thumbprint
			// show that the choice persisted.
			using (Form1 form = Start(null))
			{
				Assert.True(Field<MenuItem>(form, "menuSignDocuments").Checked);
				Assert.Equal(thumbprint, form.docLayout.SigningCert.Thumbprint);
				Assert.True(form.docLayout.SigningCert.HasPrivateKey);
			}
		}

		[Fact]
		public void SavedSignedDocumentShowsItsSignerAndAnAlteredOneDoesNot()
		{
			CryptUI.Import(Pfx(), "pw");
			SmclDocument doc = new SmclDocument(SmclForm.Load(new SmclEnv(new SmclResolver(Path.GetFullPath("Samples")), null), "res://form/ANKETA_1"));
			object[] values = { "LASTNAME", "Иванов", "FIRSTNAME", "Иван", "BIRTHDATE", new DateTime(1980, 5, 1), "IDDOC.PASSPORT.SERIES", "4500",
				"IDDOC.PASSPORT.NUMBER", "123456", "IDDOC.PASSPORT.ISSUED", new DateTime(2000, 5, 1), "ADDRESS.POSTCODE", "101000",
				"ADDRESS.CITY", "Москва", "ADDRESS.STREET", "Тверская", "WORK.ORG", "Завод", "WORK.YEARFROM", 2000L, "WORKTOTAL.TOTAL", 5m,
				"FILLDATE", new DateTime(2024, 2, 1), "CHILD.CHILD.LASTNAME", "Иванова", "CHILD.CHILD.FIRSTNAME", "Анна",
				"CHILD.CHILD.BIRTHDATE", new DateTime(2010, 2, 1), "CHILD.CHILD.SEX", 2L };
			// The values array holds pairs of path suffix and value: i = 0 sets ANKETA.LASTNAME to
			// the element at index 1.
			for (int i = 0; i < values.Length; i += 2)
				((SmclSimpleNode)new SmclPath("ANKETA." + values[i]).EvaluateRoot(doc)).Value = (IComparable)values[i + 1];
			string file = Path.Combine(dir, "signed.smc"), altered = Path.Combine(dir, "altered.smc");
			doc.Save(file, true);

			using (Form1 form = Start(file))
			{
				// The file was first saved unsigned, so opening it shows no signed icon.
				Assert.Null(Field<StatusBarPanel>(form, "statusBarPanelSigned").Icon);
				foreach (Certificate c in CryptUI.Certificates(true))
					if (c.Subject == "CN=" + subject)
						Field<CryptUI>(form, "cryptUI").SigningCert = c;
				Click(form, "menuSignDocuments");
				Click(form, "menuSaveFile");
			}
			Encoding ansi = Encoding.GetEncoding(1251);
			// Code page 1251 is used for both reading and writing, so the only change to the text
			// is the birth date, while the saved signature stays as it was.
			File.WriteAllText(altered, File.ReadAllText(file, ansi).Replace("1980-05-01", "1981-05-01"), ansi);

			foreach (string opened in new[] { file, altered })
				using (Form1 form = Start(opened))
				{
					StatusBarPanel signed = Field<StatusBarPanel>(form, "statusBarPanelSigned");
					// The altered file must be reported in the error list as having an invalid
					// signature.
					bool invalid = Field<ListView>(form, "listViewErrors").Items.Cast<ListViewItem>()
						.Any(item => item.SubItems[2].Text == SmclException.FormatMessage("invalid signature"));
					Assert.Equal(opened == altered, invalid);
					Assert.Equal(opened == altered, signed.Icon == null);
					if (opened == altered)
						Assert.Equal(new DateTime(1981, 5, 1), ((SmclSimpleNode)new SmclPath("ANKETA.BIRTHDATE").EvaluateRoot(form.docLayout.GetLayout().DataSource)).Value);
					else
						using (DialogDriver dialogs = new DialogDriver("OK"))
						{
							// The panel click is raised through the protected OnPanelClick, and
							// DialogDriver answers with OK; exactly one dialog must appear, and
							// its recorded text must begin with the signer's subject.
							typeof(StatusBar).GetMethod("OnPanelClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(
								Field<StatusBar>(form, "statusBar1"), new object[] { new StatusBarPanelClickEventArgs(signed, MouseButtons.Left, 1, 0, 0) });
							Assert.StartsWith("Сертификат|CN=" + subject, Assert.Single(dialogs.Seen));
						}
				}
		}
	}
}

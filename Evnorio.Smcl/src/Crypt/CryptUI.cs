/*
 * Keeps the user's choice of signing certificate and shows the dialogs that manage and choose
 * certificates in the current user's personal store. Setting SettingsKey reads the stored
 * thumbprint back and matches it against the certificates that have a private key. Setting
 * SigningCert writes the thumbprint back to that key. CertificateList fills itself from
 * Certificates, and calls Import and Remove on CryptUI's static helpers, refilling after each.
 * Private keys that the store does not keep are held in a key container named by the certificate's
 * thumbprint. Certificates pairs such a container with its certificate again when it lists them.
 */
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SMCLForms.Tests")]

namespace Evnorio.Crypt
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Windows.Forms;
	using Microsoft.Win32;

	/// <summary>The certificate manager and the choice of the signing certificate, kept under <see cref="SettingsKey"/>.</summary>
	public class CryptUI : Component
	{
		public CryptUI(IContainer container)
		{
			// Registering with the container lets the container dispose this component along with
			// the form that owns it.
			container.Add(this);
		}

		/// <summary>Where the signing certificate is kept by its thumbprint; setting it reads the choice back.</summary>
		public RegistryKey SettingsKey
		{
			get { return _SettingsKey; }
			set
			{
				// The old choice is dropped first. It stays null when there is no key, or when no
				// certificate that has a private key matches the stored thumbprint.
				_SettingsKey = value;
				_SigningCert = null;
				if (value != null)
					foreach (Certificate cert in Certificates(true))
						if (cert.Thumbprint == value.GetValue("SigningCert") as string)
							_SigningCert = cert;
			}
		}
		RegistryKey _SettingsKey;

		/// <summary>The certificate documents are signed with, or null.</summary>
		public Certificate SigningCert
		{
			get { return _SigningCert; }
			// Only the thumbprint is written, as an empty string when the value is null. The
			// certificate itself is found again from the store the next time SettingsKey is set.
			set
			{
				_SigningCert = value;
				if (_SettingsKey != null)
					_SettingsKey.SetValue("SigningCert", value == null ? "" : value.Thumbprint);
			}
		}
		Certificate _SigningCert;

		/// <summary>Lists, imports and removes the certificates of the current user's personal store.</summary>
		public void ShowManager()
		{
			// False lists every certificate in the store and shows the Import and Remove buttons.
			using (var dlg = new CertificateList(this, false))
				dlg.ShowDialog();
		}

		/// <summary>Chooses <see cref="SigningCert"/> among the certificates with a private key.</summary>
		public DialogResult ShowSelectCertificate()
		{
			// True lists only certificates usable for signing. The result is OK only when Choose
			// closed the dialog.
			using (var dlg = new CertificateList(this, true))
				return dlg.ShowDialog();
		}

		/// <summary>The certificates of the current user's personal store; with <paramref name="signing"/> only those with a private key.</summary>
		internal static ArrayList Certificates(bool signing)
		{
			var list = new ArrayList();
			using (var store = Open(OpenFlags.ReadOnly))
				foreach (X509Certificate2 c in store.Certificates)
				{
					// A container lookup happens only in signing mode, and only for a certificate
					// that came without its private key; in every other case key stays null.
					RSA key = signing && !c.HasPrivateKey ? KeyOf(c.Thumbprint, false) : null;
					// In signing mode a certificate is kept if it has its own private key or a
					// matching container. A certificate with neither is left out.
					if (!signing || c.HasPrivateKey || key != null)
						list.Add(new Certificate(key == null ? c : c.CopyWithPrivateKey(key)));
				}
			return list;
		}

		/// <summary>
		/// The store is returned open, and the caller disposes it.
		/// </summary>
		static X509Store Open(OpenFlags flags)
		{
			var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(flags);
			return store;
		}

		// A store that drops private keys (Mono's) leaves them to a key container named by the thumbprint.
		static RSACryptoServiceProvider KeyOf(string thumbprint, bool create)
		{
			var csp = new CspParameters();
			csp.KeyContainerName = thumbprint;
			// UseExistingKey makes the constructor throw when no container has this name, so a
			// lookup returns null. NoFlags creates the container when it is missing.
			csp.Flags = create ? CspProviderFlags.NoFlags : CspProviderFlags.UseExistingKey;
			try { return new RSACryptoServiceProvider(csp); }
			catch (CryptographicException) { return null; }
		}

		internal static void Import(string file, string password)
		{
			// PersistKeySet keeps the key after this object is gone. Exportable is what lets
			// ExportParameters(true) below read the private parameters.
			var cert = new X509Certificate2(file, password, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
			using (var store = Open(OpenFlags.ReadWrite))
				store.Add(cert);
			// The store is reopened to check whether the stored copy kept its private key. Only
			// when it did not is the key copied into a container named by the thumbprint.
			using (var store = Open(OpenFlags.ReadOnly))
				if (cert.HasPrivateKey && !store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false)[0].HasPrivateKey)
				{
					var key = KeyOf(cert.Thumbprint, true);
					key.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
					key.PersistKeyInCsp = true;
				}
		}

		internal static void Remove(X509Certificate2 cert)
		{
			using (var store = Open(OpenFlags.ReadWrite))
				store.Remove(cert);
			var key = KeyOf(cert.Thumbprint, false);
			if (key != null)
			{
				// Clearing persistence and then calling Clear deletes the container, so the key
				// does not outlive its certificate.
				key.PersistKeyInCsp = false;
				key.Clear();
			}
		}
	}

	/// <summary>The certificate manager (import, remove) or, with select, the choice of the signing certificate.</summary>
	internal class CertificateList : Form
	{
		internal readonly ListView List = new ListView();
		readonly CryptUI _UI;
		readonly bool _Select;

		internal CertificateList(CryptUI ui, bool select)
		{
			_UI = ui;
			_Select = select;
			// Select mode chooses the signing certificate. Otherwise the form is the manager, with
			// Import and Remove.
			Text = select ? "Выбор сертификата" : "Сертификаты";
			Size = new System.Drawing.Size(640, 360);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			List.Dock = DockStyle.Fill;
			List.View = View.Details;
			List.FullRowSelect = true;
			List.MultiSelect = false;
			List.HideSelection = false;
			List.Columns.Add("Кому выдан", 220);
			List.Columns.Add("Кем выдан", 220);
			List.Columns.Add("Действителен до", 140);
			var buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Bottom;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.AutoSize = true;
			Controls.Add(List);
			Controls.Add(buttons);
			// Passing a null handler gives this button DialogResult.Cancel, so it closes the
			// dialog without calling Choose.
			CancelButton = AddButton(buttons, select ? "Отмена" : "Закрыть", null);
			if (select)
				AcceptButton = AddButton(buttons, "OK", delegate { Choose(); });
			else
			{
				AddButton(buttons, "Удалить", delegate { RemoveSelected(); });
				AddButton(buttons, "Импорт...", delegate { ImportFile(); });
			}
			Fill();
		}

		Button AddButton(Control parent, string text, EventHandler click)
		{
			var b = new Button();
			b.Text = text;
			b.AutoSize = true;
			if (click != null)
				b.Click += click;
			else
				b.DialogResult = DialogResult.Cancel;
			parent.Controls.Add(b);
			return b;
		}

		/// <summary>
		/// The list is rebuilt from the store on every call, so it reflects each Import and Remove.
		/// The row of the current signing certificate is preselected by thumbprint.
		/// </summary>
		void Fill()
		{
			List.Items.Clear();
			foreach (Certificate c in CryptUI.Certificates(_Select))
			{
				var item = List.Items.Add(c.GetNameInfo(X509NameType.SimpleName, false));
				item.SubItems.Add(c.GetNameInfo(X509NameType.SimpleName, true));
				item.SubItems.Add(c.NotAfter.ToShortDateString());
				item.Tag = c;
				// A row whose thumbprint matches stays selected, so the OK button alone keeps the
				// current choice.
				item.Selected = _UI.SigningCert != null && c.Thumbprint == _UI.SigningCert.Thumbprint;
			}
		}

		internal Certificate Selected
		{
			get
			{
				// Items, not SelectedItems: Mono's SelectedItems stays empty while the list is not shown.
				foreach (ListViewItem item in List.Items)
					if (item.Selected)
						return (Certificate)item.Tag;
				return null;
			}
		}

		internal void Import(string file, string password)
		{
			CryptUI.Import(file, password);
			Fill();
		}

		/// <summary>
		/// When nothing is selected, nothing is removed and the list is simply refilled.
		/// </summary>
		internal void RemoveSelected()
		{
			if (Selected != null)
				CryptUI.Remove(Selected);
			Fill();
		}

		internal void Choose()
		{
			// With no row selected this clears the choice, and an empty value is written to the
			// settings key.
			_UI.SigningCert = Selected;
			DialogResult = DialogResult.OK;
		}

		void ImportFile()
		{
			using (var open = new OpenFileDialog())
			using (var ask = new Form())
			{
				open.Filter = "PKCS #12 (*.pfx;*.p12)|*.pfx;*.p12";
				if (open.ShowDialog(this) != DialogResult.OK)
					return;
				var password = new TextBox();
				password.UseSystemPasswordChar = true;
				password.Dock = DockStyle.Top;
				ask.Text = "Пароль";
				ask.ClientSize = new System.Drawing.Size(300, 60);
				ask.StartPosition = FormStartPosition.CenterParent;
				ask.FormBorderStyle = FormBorderStyle.FixedDialog;
				ask.Controls.Add(password);
				var ok = AddButton(ask, "OK", null);
				// AddButton gave this button Cancel because it has no handler; OK replaces that so
				// Enter accepts the password.
				ok.DialogResult = DialogResult.OK;
				ok.Dock = DockStyle.Bottom;
				ask.AcceptButton = ok;
				if (ask.ShowDialog(this) != DialogResult.OK)
					return;
				try
				{
					Import(open.FileName, password.Text);
				}
				catch (CryptographicException ex)
				{
					// Only CryptographicException, such as one raised for a bad file or a wrong
					// password, is shown. Any other exception leaves this method.
					MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
	}
}

/*
 * Models a whole SMCL document as the root sequence node and moves it between XML and its
 * in-memory tree. Loading goes through LoadIndirect, which unwraps any envelope or bundle wrapper,
 * verifies signatures and picks the form from the root element. It then hands a reader on the
 * document element to the private constructor, which reads GUID and title before Load consumes the
 * element. Saving either writes the plain document or wraps it in an envelope. The envelope's
 * content is the serialized document text, plus a signature over that same text when a signing
 * certificate is set. When remoting is configured for this type, file and stream loading and
 * static saving pass through byte arrays instead.
 */
namespace Evnorio.Smcl.DOM
{
	using System;
	using System.Security.Cryptography.X509Certificates;

	using Evnorio.Crypt;
	using Evnorio.Smcl.Debug;
	using Evnorio.Smcl.SOM;
	
	/// <summary>Represents an SMCL document (See SMCL document schema).</summary>
	[Diagnostics.ProvidesSnapshotData]
	public class SmclDocument : SmclSequenceNode
	{
		/// <summary>The SMCL document form.</summary>
		[Diagnostics.ProvidesSnapshotData]
		public SmclForm Form { get { return _Form; } }
		readonly SmclForm _Form; // not Unserializable

		/// <summary>The GUID (per dce-1.1) that this document instance was identified by upon construction.</summary>
		public Guid Guid { get { return _Guid; } }
		readonly Guid _Guid;

		/// <summary>Creates a new <see cref="SmclDocument"/> of the specified <see cref="SmclForm"/>.</summary>
		/// <param name="form">the <see cref="SmclForm"/></param>
		public SmclDocument(SmclForm form) :
			this(form, null, null)
		{
		}

		/// <summary>Creates a new <see cref="SmclDocument"/> from a binary serialization.</summary>
		/// <param name="env">the <see cref="SmclEnv"/></param>
		/// <param name="docContent">the serialized document</param>
		public SmclDocument(SmclEnv env, byte[] docContent) :
			this(env, new System.IO.MemoryStream(docContent))
		{
		}

		/// <summary>Creates a new <see cref="SmclDocument"/> from the data present in <paramref name="stm"/>. Should <paramref name="env"/> not be specified (null reference) the static <see cref="SmclEnv.Default"/> value will be used.</summary>
		public SmclDocument(SmclEnv env, System.IO.Stream stm)
			:
			this(LoadIndirect(env, CreateXmlReader(env, new System.IO.BufferedStream(stm))))
		{
		}

		/// <summary>
		/// Last step of stream loading: the bundle callback runs only after the chained constructor
		/// has fully loaded this document, so the bundle receives a complete instance together with
		/// the reader it was read from.
		/// </summary>
		SmclDocument(_ConstructionArgs args) :
			this(args.Form, args.Reader, args.Certificates)
		{
			// The callback is set only when LoadIndirect met a bundle element; plain and enveloped
			// documents skip this step.
			if (args.BundleDocReadCallback != null)
				args.BundleDocReadCallback(args.BundleReader, this);
		}

		/// <summary>A new document (no reader), or one loaded from the reader on its element, keeping its GUID and title and the verified signers.</summary>
		SmclDocument(SmclForm form, System.Xml.XmlReader reader, X509CertificateCollection certificates) :
			base(null, form)
		{
			_Form = form;
			_SignerCerts = certificates;
			// GUID and TITLE are read as attributes while the reader still sits on the document
			// element, because Load then moves past it. A missing GUID gets a fresh one, while a
			// malformed one makes the Guid constructor throw.
			string guid = reader == null ? null : reader["GUID"];
			_Guid = guid == null ? Guid.NewGuid() : new Guid(guid);
			if (reader != null)
			{
				_Title = reader["TITLE"];
				Load(reader);
			}
		}
	
		/// <summary>The <see cref="SmclBundle"/> this document is a part of, if any. If null this document is independent.</summary>
		public SmclBundle Bundle
		{
			get { return _Bundle; }
		}
		/// <summary>
		/// Set only through SetBundle; stays null for a document that no bundle has claimed.
		/// </summary>
		SmclBundle _Bundle;
	
		/// <summary>Returns the last <see cref="DateTime"/> the insance was saved.</summary>
		public System.DateTime LastSaved
		{
			get { return _LastSaved; }
		}
		/// <summary>
		/// Stays at DateTime.MinValue until Save(XmlWriter, bool) stamps it with local time just
		/// before serializing.
		/// </summary>
		System.DateTime _LastSaved;

		/// <summary>Always returns false.</summary>
		public override bool Omit
		{
			get { return false; }
		}

		/// <summary>OuterXml for this instance.</summary>
		public string OuterXml
		{
			get
			{
				// Serializes straight to a string with no validation, no envelope and no
				// signature, and leaves LastSaved untouched.
				var xml = new System.Text.StringBuilder();
				Serialize(SmclEnv.TuneWriter(new System.Xml.XmlTextWriter(
					new System.IO.StringWriter(xml))));
				return xml.ToString();
			}
		}
	
		/// <summary>The <see cref="Crypt.Certificate"/> belonging to the identity that digitally signed this document.</summary>
		[Diagnostics.ProvidesSnapshotData]
		public Certificate SigningCert
		{
			get { return _SigningCert; }
			set { _SigningCert = value; }
		}
		Certificate _SigningCert = null; // not Unserializable

		/// <summary>All <see cref="X509Certificate"/>s belonging to the identities that digitally signed this document - including <see cref="SigningCert"/> if any.</summary>
		public X509CertificateCollection SignerCerts
		{
			get { return _SignerCerts; }
		}
		X509CertificateCollection _SignerCerts = null; // not Unserializable

		/// <summary>The title/caption of this <see cref="SmclDocument"/>.</summary>
		public string Title
		{
			get { return _Title; }
			set { _Title = value; }
		}
		string _Title = null; // not Unserializable

		/// <summary>Loads a new <see cref="SmclDocument"/> from an <see cref="System.Xml.XmlReader"/>.</summary>
		/// <param name="env">the <see cref="SmclEnv"/></param>
		/// <param name="reader"></param>
		public static SmclDocument Load(SmclEnv env, System.Xml.XmlTextReader reader)
		{
			return new SmclDocument(LoadIndirect(env, reader));
		}

		/// <summary>Loads a new <see cref="SmclDocument"/> from an <see cref="System.Xml.XmlReader"/>.</summary>
		public static SmclDocument Load(System.Xml.XmlTextReader reader)
		{
			return Load(SmclEnv.Default, reader);
		}

		/// <summary>Loads a new <see cref="SmclDocument"/> from a <see cref="System.IO.Stream"/>.</summary>
		/// <param name="env">the <see cref="SmclEnv"/></param>
		/// <param name="stm"></param>
		public static SmclDocument Load(SmclEnv env, System.IO.Stream stm)
		{
			// Without remoting the stream is parsed directly; with it the document is built
			// through the stream constructor, which also wraps the stream in a BufferedStream.
			return !IsRemoted() ?
				Load(env, CreateXmlReader(env, stm)) :
				new SmclDocument(env, stm);
		}

		/// <summary>Loads a new <see cref="SmclDocument"/> from a <see cref="System.IO.Stream"/>.</summary>
		public static SmclDocument Load(System.IO.Stream stm)
		{
			return Load(SmclEnv.Default, stm);
		}

		/// <summary>Loads a new <see cref="SmclDocument"/> from a filename.</summary>
		/// <param name="env">the <see cref="SmclEnv"/></param>
		/// <param name="filename"></param>
		public static SmclDocument Load(SmclEnv env, string filename)
		{
			// The file is opened read-only with shared reads and is closed when the using block
			// ends, after parsing has finished.
			using (var stm = System.IO.File.Open(filename,
				System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
			{
				// The remoted path first reads the whole file into a byte array, so the file
				// length must fit in an int.
				return !IsRemoted() ?
					Load(env, stm) :
					new SmclDocument(env, new System.IO.BinaryReader(stm, env.Encoding).ReadBytes((int)stm.Length));
			}
		}

		/// <summary>Loads a new <see cref="SmclDocument"/> from a filename.</summary>
		public static SmclDocument Load(string filename)
		{
			return Load(SmclEnv.Default, filename);
		}

		/// <summary>Saves this <see cref="SmclDocument"/> to a file.</summary>
		/// <param name="filename">path to new document</param>
		/// <exception cref="Smcl.SmclException">If the form validation of this document fails.</exception>
		public void Save(string filename)
		{
			// ..with performValidation=true
			Save(filename, true);
		}

		/// <summary>Saves this <see cref="SmclDocument"/> to a file.</summary>
		/// <exception cref="Smcl.SmclException">If the form validation of this document fails.</exception>
		public void Save(string filename, bool performValidation)
		{
			// An empty title is replaced by the file name without its extension, e.g. report.xml
			// gives the title report. This permanently changes the document's Title.
			if (Title == null || Title == string.Empty)
				Title = System.IO.Path.GetFileNameWithoutExtension(filename);
			using (var w = System.IO.File.Open(filename,
				System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
			{
				Save(w, performValidation);
			}
		}

		/// <summary>Saves this <see cref="SmclDocument"/> to a <see cref="System.IO.Stream"/>.</summary>
		/// <exception cref="Smcl.SmclException">If the form validation of this document fails.</exception>
		public void Save(System.IO.Stream w, bool performValidation)
		{
			// The writer is flushed but not closed, so the stream stays open and belongs to the
			// caller. The header comment records the executing assembly's full name and the
			// validation flag.
			var writer = SmclEnv.TuneWriter(new System.Xml.XmlTextWriter(w, Form.Env.Encoding));
			writer.WriteComment(SmclException.FormatMessage(
				"document header", System.Reflection.Assembly.GetExecutingAssembly().FullName, performValidation));
			Save(writer, performValidation);
			writer.Flush();
		}

		/// <summary>Saves this <see cref="SmclDocument"/> to an <see cref="System.Xml.XmlWriter"/>.</summary>
		/// <exception cref="Smcl.SmclException">If the form validation of this document fails.</exception>
		public void Save(System.Xml.XmlWriter writer, bool performValidation)
		{
			// Validation runs before anything is written, so a failing document throws with the
			// target still untouched.
			if(performValidation)
				AssertValid();
			// The envelope is written when a signing certificate is set and validation is on, or
			// when the writer already has the envelope namespace in scope. In that case a document
			// written inside an envelope element gets its own document wrapper.
			if (SigningCert != null && performValidation != false ||
				writer.LookupPrefix("urn:schemas-evnorio-ru:smcl-envelope") != null)
			{
				writer.WriteStartElement("document", "urn:schemas-evnorio-ru:smcl-envelope");
				writer.WriteAttributeString("form", Form.Name);
				// The content is serialized separately into a string. The exact text written raw
				// into content is then also the text passed to WriteXmlSignature, and LoadIndirect
				// later reads it back with ReadOuterXml for verification.
				var xml = new System.Text.StringBuilder();
				System.Xml.XmlWriter xmlWriter = new System.Xml.XmlTextWriter(new System.IO.StringWriter(xml));
				_LastSaved = System.DateTime.Now;
				Serialize(xmlWriter);
				xmlWriter.Flush();
				writer.WriteStartElement("content", "urn:schemas-evnorio-ru:smcl-envelope");
				writer.WriteRaw(xml.ToString());
				writer.WriteEndElement();
				// Without a certificate, which is possible when the writer already had the
				// envelope namespace, the envelope carries content only.
				if (SigningCert != null)
					SigningCert.WriteXmlSignature(writer, xml.ToString(), "urn:schemas-evnorio-ru:smcl-envelope");
				writer.WriteEndElement();
			}
			else
			{
				_LastSaved = System.DateTime.Now;
				Serialize(writer);
			}
		}

		/// <summary>Returns the form-validated contents of this <see cref="SmclDocument"/> serialized into a <see cref="byte[]"/>.</summary>
		/// <exception cref="Smcl.SmclException">If the form validation of this document fails.</exception>
		public byte[] Save(bool performValidation)
		{
			var w = new System.IO.MemoryStream();
			Save(w, performValidation);
			// Shrinking Capacity to Length makes GetBuffer return an array holding exactly the
			// written bytes, rather than the stream's larger internal buffer.
			w.Capacity = (int)w.Length;
			return w.GetBuffer();
		}

		/// <summary>Saves the serialization of an <see cref="SmclDocument"/>.</summary>
		/// <exception cref="Smcl.SmclException">If the form validation of this document fails.</exception>
		public static void Save(SmclDocument doc, string filename, bool performValidation)
		{
			// The remoted branch writes the bytes from Save(bool). BinaryWriter.Write(byte[])
			// writes them raw with no length prefix, so the file matches a direct save, except
			// that the title defaulting in Save(string, bool) does not happen here.
			if (!IsRemoted())
				doc.Save(filename, performValidation);
			else
			{
				using (var stm = System.IO.File.Open(filename,
					System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read))
				{
					var writer = new System.IO.BinaryWriter(stm,
						System.Text.Encoding.UTF8);
					writer.Write(doc.Save(performValidation));
					writer.Flush();
				}
			}
		}

		///////////////////////////////////////////////////////////////////////////

		static System.Xml.XmlTextReader CreateXmlReader(SmclEnv env, System.IO.Stream stm)
		{
			if (env == null)
				env = SmclEnv.Default;
			// Text is decoded with the environment's encoding. Clearing XmlResolver means the
			// reader resolves no external resources.
			var xmlReader = new System.Xml.XmlTextReader(new System.IO.StreamReader(stm, env.Encoding));
			xmlReader.XmlResolver = null;
			return xmlReader;
		}

		static bool IsRemoted()
		{
			// True when the remoting configuration registers SmclDocument as a remotely activated
			// client type.
			return System.Runtime.Remoting.RemotingConfiguration.
				IsRemotelyActivatedClientType(typeof (SmclDocument)) != null;
		}
	
		protected internal override void Load(System.Xml.XmlReader reader)
		{
			// A non-empty element is entered, its children are loaded by the base sequence node,
			// and its end tag is consumed. An empty element is consumed whole, so either way the
			// reader ends up past it.
			if (reader.IsStartElement() && !reader.IsEmptyElement)
			{
				reader.ReadStartElement();
				base.Load(reader);
				reader.ReadEndElement();
			}
			else
				reader.ReadElementString(); // fixate empty element
		}

		/// <summary>
		/// Carries the results of one LoadIndirect call into the private constructor, so they can
		/// feed several chained constructor arguments and the later bundle callback.
		/// </summary>
		struct _ConstructionArgs
		{
			public X509CertificateCollection Certificates;
			public SmclForm Form;
			public System.Xml.XmlReader Reader;
			public System.Xml.XmlTextReader BundleReader;
			public BundleDocumentRead BundleDocReadCallback;
		}
		/// <summary>
		/// Loops until a reader positioned on a document element is found. An envelope is unwrapped
		/// and the loop repeats on its inner content, a document element ends the loop, and any
		/// other namespace or a missing start element throws.
		/// </summary>
		static _ConstructionArgs LoadIndirect(SmclEnv env, System.Xml.XmlTextReader reader)
		{
			if (env == null)
				env = SmclEnv.Default;
			_ConstructionArgs args; args = new _ConstructionArgs();
			var xsltHelper = new SmclXsltHelper(env);
			args.Certificates = new X509CertificateCollection();
			while (args.Reader == null)
			{
				if (reader.IsStartElement())
					switch (string.IsInterned(reader.NamespaceURI))
					{
						case "urn:schemas-evnorio-ru:smcl-envelope":
							// A bundle element is passed with the reader to SmclBundle, which
							// hands back the callback later run on the finished document. The next
							// line requires the same reader to then stand on the envelope document
							// element.
							if (reader.Name == "bundle")
							{
								new SmclBundle(env, args.BundleReader = reader, out args.BundleDocReadCallback);
							}
							reader.ReadStartElement("document", "urn:schemas-evnorio-ru:smcl-envelope");
							reader.ReadStartElement("content", "urn:schemas-evnorio-ru:smcl-envelope");
							// ReadOuterXml returns the inner document element as text and leaves
							// the reader after it, so ReadEndElement closes content.
							string outerXml = reader.ReadOuterXml();
							reader.ReadEndElement();
							// Each signed element following content is verified against that text,
							// and the certificates it returns are collected; several signed
							// elements add up in one collection.
							while (reader.IsStartElement() && reader.LocalName == "signed")
							{
								try
								{
									args.Certificates.AddRange(Certificate.VerifyXmlSignature(reader, outerXml));
								}
								catch (System.Runtime.InteropServices.COMException ex)
								{
									// A COMException with this one error code is logged as an
									// invalid-signature warning, giving the reader's line and
									// position, instead of being thrown. Any other code, or this
									// code when there is no log, is rethrown.
									if (ex.ErrorCode == unchecked((int)0x80090306) && xsltHelper.Log != null)
										xsltHelper.Log.Write(SmclLogSourceType.SmclDocument,
											null, SmclLogSeverityType.Warning,
											string.Format("({0}, {1})", reader.LineNumber, reader.LinePosition),
											SmclException.FormatMessage("invalid signature"));
									else
										throw;
								}
							}
							// Closes the envelope document element. The reader is then replaced by
							// one over the saved text, so the next pass meets the plain document
							// element.
							reader.ReadEndElement();
							// unwrap and continue processing envelope contents
							reader = new System.Xml.XmlTextReader(new System.IO.StringReader(outerXml));
							break;

						case "":
						case "urn:schemas-evnorio-ru:smcl-document":
							// A root with no namespace is accepted like the document namespace but
							// logged as a warning.
							if (reader.NamespaceURI.Length == 0 && xsltHelper.Log != null)
								xsltHelper.Log.Write(SmclLogSourceType.SmclDocument, null,
									SmclLogSeverityType.Warning,
									string.Format("({0}, {1})", reader.LineNumber, reader.LinePosition),
									SmclException.FormatMessage("bad document namespace", "<empty>"));
							args.Form = SmclForm.Load(env, "res://form/" +
								reader.Name + "_" + reader["VERSION"]);
							args.Reader = reader;
							break;

						default:
							throw new SmclException("bad document namespace", reader.NamespaceURI);
					}
				else /* that was odd; no starting element */
					throw new System.ArgumentException(
						"Doesn't look like a document", "reader");
			}
			// With XSD validation switched on, the reader is wrapped so that the later Load reads
			// through the form's validator.
			if (SmclOptions.ValidateDocumentsAgainstXsd)
				args.Reader = new SmclValidatingReader(args.Reader, args.Form.GetHelper(), SmclLogSourceType.SmclDocument);
			return args; // client will call ConstructionArgs.BundleDocReadCallback('BundleReader', 'this')
		}

		protected override void SerializeContent(System.Xml.XmlWriter writer)
		{
			// DATACREATE holds today's date at each serialization, not a stored creation date.
			// VERSION comes from the form this node was built with.
			writer.WriteAttributeString("VERSION", ((SmclForm)NodeType).Version);
			writer.WriteAttributeString("DATACREATE", SmclNormFormats.ClsToXsdType(System.DateTime.Today));
			writer.WriteAttributeString("TITLE", this.Title);
			writer.WriteAttributeString("GUID", Guid.ToString());
			base.SerializeContent(writer);
		}
	
		///////////////////////////////////////////////////////////////////////////

		internal void SetBundle(SmclBundle bundle)
		{
			_Bundle = bundle;
		}
	}
}

using System;
using System.Collections;
using System.IO;
using System.Xml;
using Evnorio.Smcl.Operations;

namespace Evnorio.Smcl.DOM {
	/// <summary>
	/// Represents the container (envelope) for a set of Smcl documents.
	/// </summary>
	public class SmclBundle: MarshalByRefObject {
		private readonly ArrayList _Documents = ArrayList.Synchronized(new ArrayList());

		private SmclEnv  _Env = null;

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="SmclBundle"/> class.
		/// </summary>
		public SmclBundle() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="SmclBundle"/> class by reading document(s) from the specified reader.
		/// </summary>
		/// <param name="reader">The reader instance representing unended <c>&lt;bundle /&gt;</c> element or a sole document (if the reader is positioned at the beginning of the document).</param>
		public SmclBundle(XmlTextReader reader): this(SmclEnv.Default, reader) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="SmclBundle"/> class by reading document(s) from the specified reader.
		/// </summary>
		/// <param name="env">Smcl environment to use while processing SMCL documents.</param>
		/// <param name="reader">The reader instance representing unended <c>&lt;bundle /&gt;</c> element or a sole document (if the reader is positioned at the beginning of the document).</param>
		public SmclBundle(SmclEnv env, XmlTextReader reader) {
			Env = env;
			// A reader positioned on the envelope's start tag yields every child document.
			// Otherwise the reader is taken to hold a single document.
			if (reader.IsStartElement("bundle", "urn:schemas-evnorio-ru:smcl-envelope")) {
				reader.ReadStartElement("bundle", "urn:schemas-evnorio-ru:smcl-envelope");
				while (reader.IsStartElement()) Add(SmclDocument.Load(env, reader));
				// Consumes the closing bundle tag so the reader ends just past the envelope.
				reader.ReadEndElement();
			} else Add(SmclDocument.Load(env, reader));
		}

		/// <summary>
		/// Reads only the envelope start tag. The remaining documents are read later, when the
		/// caller invokes the returned callback with the first document it has loaded.
		/// </summary>
		internal SmclBundle(SmclEnv env, XmlTextReader reader, out BundleDocumentRead firstDocReadCallback) {
			Env = env;
			reader.ReadStartElement("bundle", "urn:schemas-evnorio-ru:smcl-envelope");
			firstDocReadCallback = new BundleDocumentRead(FirstDocRead_Callback);
		}

		#endregion Construction

		#region Properties

		/// <summary>
		/// Gets or sets the document referenced by its GUID.
		/// </summary>
		/// <remarks>
		/// As of present any (even newly added) document is resided in the Documents collection for sure.
		/// </remarks>
		public SmclDocument this[Guid guid] {
			get {
				// The lock is held for the whole scan so locked lookups and replacements do not
				// interleave. Returns null when no document has the guid.
				lock (_Documents) foreach (SmclDocument doc in _Documents) if (doc.Guid == guid) return doc;
				return null;
			}
			set {
				// A null value is ignored silently rather than removing the entry.
				if (value == null) return;
				lock (_Documents) {
					// Replaces the first document with a matching guid in place, keeping its
					// position. If none matches, the value is appended. Unlike Add, SetBundle is
					// not called here.
					for (int i = 0; i < Documents.Count; i ++) if (this[i].Guid == guid) {
						_Documents[i] = value;
						return;
					}
					_Documents.Add(value);
				}
			}
		}

		/// <summary>
		/// Gets the document at the specified index (position).
		/// </summary>
		public SmclDocument this[int index] => (SmclDocument) _Documents[index];

		/// <summary>
		/// Gets the collection of the documents.
		/// </summary>
		/// <remarks>As of present the collection contains all the documents including newly added ones.</remarks>
		public ICollection Documents => _Documents;

		/// <summary>
		/// Gets or sets the Smcl environment.
		/// </summary>
		public SmclEnv Env {
			// Once the bundle holds documents, the first document's environment wins over the
			// stored one. _Env is used only while the bundle is empty, and SmclEnv.Default is used
			// if _Env is null.
			get => _Documents.Count > 0 ? this[0].Form.Env : _Env ?? SmclEnv.Default;

			set => _Env = value;
		}

		#endregion Properties

		/// <summary>
		/// Adds a new document to the end of the bundle and adjusts it to the environment, flags and guid collision.
		/// </summary>
		/// <param name="doc">SmclDocument to add.</param>
		public void Add(SmclDocument doc)	{
			Add(doc, true);
		}

		/// <summary>
		/// Adds a new document to the end of the bundle and adjusts it to the environment and guid collision.
		/// </summary>
		/// <param name="doc">SmclDocument to add.</param>
		/// <param name="identifying">Determines whether the document could be uniquely identified in its bundle, otherwise it could be considered local.</param>
		public void Add(SmclDocument doc, bool identifying)	{
			InsertBefore(doc, Guid.Empty, identifying);
		}

		/// <summary>
		/// Inserts a document before other document referenced by its GUID and adjusts it to the environment, flags and guid collision.
		/// </summary>
		/// <param name="newDoc">SmclDocument to insert.</param>
		/// <param name="refDocGuid">GUID of the document that should follow the inserted one.</param>
		public void InsertBefore(SmclDocument newDoc, Guid refDocGuid)	{
			InsertBefore(newDoc, refDocGuid, true);
		}

		/// <summary>
		/// Inserts a document before other document referenced by its GUID and adjusts it to the environment and guid collision.
		/// </summary>
		/// <param name="newDoc">SmclDocument to insert.</param>
		/// <param name="refDocGuid">GUID of the document that should follow the inserted one.</param>
		/// <param name="identifying">Determines whether the document could be uniquely identified in its bundle, otherwise it could be considered local.</param>
		public void InsertBefore(SmclDocument newDoc, Guid refDocGuid, bool identifying)	{
			if (newDoc == null) return;
			// The remove, lookup and insert hold the lock the indexer and Remove take, so no other
			// insertion or removal comes between them.
			lock (_Documents) {
				// Removing first means re-inserting a document already in the bundle moves it instead
				// of duplicating it. It also happens before the reference lookup, so the index is
				// taken from the list without it.
				_Documents.Remove(newDoc);
				SmclDocument refDoc = this[refDocGuid];
				// An unmatched reference guid appends at the end, and Add relies on this by passing
				// Guid.Empty.
				int offset = refDoc != null? _Documents.IndexOf(refDoc): _Documents.Count;
				_Documents.Insert(offset, newDoc);
			}
			// A non-identifying document still sits in the list but is not bound to this bundle.
			if (identifying) newDoc.SetBundle(this);
		}

		/// <summary>
		/// Removes the document from the bundle.
		/// </summary>
		/// <param name="doc">Document to remove.</param>
		public void Remove(SmclDocument doc) {
			lock (_Documents) _Documents.Remove(doc);
		}

		#region Saving & Transforming

		/// <summary>
		/// Saves the bundle into the file specified.
		/// </summary>
		/// <param name="filename">File or path to save the bundle to.</param>
		/// <remarks>
		/// <para>
		/// This method is equal to a call Save(filename, true).
		/// </para>
		/// </remarks>
		/// <seealso cref="Save(string, bool)"/>
		/// <seealso cref="Save(Stream, bool)"/>
		public void Save(string filename) {
			Save(filename, true);
		}

		/// <summary>
		/// Saves the bundle into the file specified.
		/// </summary>
		/// <param name="filename">File or path to save the bundle to.</param>
		/// <param name="performValidation">Indicates whether the resulting SMCL-envelope should be validated before saving. If validation fails an exception will be thrown.</param>
		/// <seealso cref="Save(Stream, bool)"/>
		/// <seealso cref="Save(XmlWriter, bool)"/>
		public void Save(string filename, bool performValidation) {
			// FileMode.Create truncates an existing file. FileShare.Read lets other readers open
			// it while it is written.
			using (var f = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read))	Save(f, performValidation);
		}

		/// <summary>
		/// Saves the bundle into the stream specified.
		/// </summary>
		/// <param name="w">Text stream to save the bundle to.</param>
		/// <param name="performValidation">Indicates whether the resulting SMCL-envelope should be validated before saving. If validation fails an exception will be thrown.</param>
		/// <seealso cref="Save(string)"/>
		/// <seealso cref="Save(XmlWriter, bool)"/>
		public void Save(Stream w, bool performValidation) {
			XmlWriter xw = SmclEnv.TuneWriter(new XmlTextWriter(w, Env.Encoding));
			xw.WriteComment(SmclException.FormatMessage("document header",
				System.Reflection.Assembly.GetExecutingAssembly().FullName, performValidation));
			Save(xw, performValidation);
			// The writer is flushed but not closed, so the caller's stream stays open.
			xw.Flush();
		}

		/// <summary>
		/// Saves the bundle into the writer specified.
		/// </summary>
		/// <param name="writer">A writer instance to use.</param>
		/// <param name="performValidation">Indicates whether the resulting SMCL-envelope should be validated before saving. If validation fails an exception will be thrown.</param>
		/// <seealso cref="Save(string)"/>
		/// <seealso cref="Save(Stream, bool)"/>
		public void Save(XmlWriter writer, bool performValidation) {
			writer.WriteStartElement("bundle", "urn:schemas-evnorio-ru:smcl-envelope");
			foreach (SmclDocument doc in Documents) doc.Save(writer, performValidation);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Saves the bundle to a memory buffer (byte array).
		/// </summary>
		/// <returns>A byte array filled with a text of the document serialized.</returns>
		public byte[] Save(bool performValidation) {
			var ms = new MemoryStream();
			Save(ms, performValidation);
			// Trims the capacity to the written length so GetBuffer returns exactly the bytes
			// written. For example, 1000 bytes in a 1024-byte buffer yield a 1000-byte array.
			ms.Capacity = (int) ms.Length;
			return ms.GetBuffer();
		}

		/// <summary>
		/// Explicitlly transforms the bundle.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Normally bundle is to be transformed by a call to its constructor. This routine transforms the bundle after the constructor has already been called.
		/// </para>
		/// </remarks>
		public SmclBundleTransform.Result Transform(SmclBundleTransform transform) {
			return transform.Transform(this);
		}

		#endregion Saving & Transforming

		/// <summary>
		/// Adds the first document, reads the rest up to the envelope's end tag, then consumes that
		/// tag.
		/// </summary>
		private void FirstDocRead_Callback(XmlTextReader reader, SmclDocument doc) {
			Add(doc);
			while (reader.IsStartElement()) Add(SmclDocument.Load(_Env, reader));
			reader.ReadEndElement();
		}
	}
}

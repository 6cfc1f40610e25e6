using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace Evnorio.Smcl {
	/// <summary>Maintains local cache for external resources</summary>
	public class UriCache : IDisposable, IEnumerable {
		/// <summary>Name of the registry key holding a list of cached resources (a subkey under SmclOptions.RegistryBase)</summary>
		public static string CacheIndexRegistryPath = "CacheIndex";
		/// <summary>Registry key holding a list of cached resources</summary>
		private static RegistryKey _CacheIndex;
		/// <summary>Caching strategy agent</summary>
		protected internal SmclResolver _Resolver;
		/// <summary>Memory cache for UriCacheEntry objects</summary>
		protected Hashtable _Entries = new Hashtable();


		public UriCache(SmclResolver resolver) {
			_Resolver = resolver;
			if(_CacheIndex == null) {
				// The index key is static and shared by all UriCache instances; the first instance
				// creates it.
				_CacheIndex = SmclOptions.RegistryBase.CreateSubKey(CacheIndexRegistryPath);
			}
		}


		#region IDispose, IEnumerable, Get[URI], Clear
		/// <summary>Retrieves a cache entry object for a given URI</summary>
		public UriCacheEntry this[Uri obj] {
			get {
				// Entries are keyed by the URI string, so equal URIs share one entry object per
				// cache.
				CreateUriEntryObject(obj.ToString());
				return (UriCacheEntry)_Entries[obj.ToString()];
			}
		}


		public void Clear() {
			foreach(UriCacheEntry ce in this)
				ce.Delete();
			ClearMemoryCache();
		}


		public void Dispose() {
			ClearMemoryCache();
		}


		public IEnumerator GetEnumerator() {
			// Every registry subkey is materialised into the memory cache before enumerating, so
			// enumeration also covers entries from earlier sessions.
			foreach(string objUri in _CacheIndex.GetSubKeyNames()) {
				CreateUriEntryObject(Uri.UnescapeDataString(objUri));
			}
			return _Entries.Values.GetEnumerator();
		}


		private void ClearMemoryCache() {
			// several UriCacheEntry objects could point to the same registry key
			foreach(DictionaryEntry de in _Entries)
				((UriCacheEntry)de.Value).Dispose();
			_Entries.Clear();
		}


		private void CreateUriEntryObject(string objUri) {
			if(_Entries[objUri] == null) {
				// A new entry validates itself on construction and may invalidate persisted
				// registry state. The key name is the escaped URI: Mono's registry splits names at '/'.
				_Entries[objUri] = new UriCacheEntry(this, new Uri(objUri), _CacheIndex.CreateSubKey(Uri.EscapeDataString(objUri)));
			}
		}
		#endregion
	}


	/// <summary>A proxy object holding a cache information unit</summary>
	public class UriCacheEntry : IDisposable {


		#region class _StreamWriter
		private class StreamWriterWithEvents : StreamWriter {
			public event EventHandler Disposed;
			public StreamWriterWithEvents(FileStream fstm, EventHandler disposed) : base(fstm, System.Text.Encoding.UTF8) {
				Disposed = disposed;
			}

			protected override void Dispose(bool disposing) {
				base.Dispose(disposing);
				// Raised after the base dispose, so the file is flushed and closed before its
				// timestamp is read.
				Disposed(this, new EventArgs());
			}
		}
		#endregion


		/// <summary>Cache manager (keeps this UriCacheEntry and knows abouts the caching strategy</summary>
		private UriCache _Cache;
		/// <summary>Date and time of last modification of the cached file.</summary>
		private DateTime _DateModified;
		/// <summary>Indicates if the cached file should be deleted once its cache entry is marked as invalid</summary>
		private bool _DeleteOnInvalidate;
		/// <summary>Path to the cached file</summary>
		private string _FileName;
		/// <summary>Resource that is being cached by this UriCacheEntry object</summary>
		private Uri _Obj;
		/// <summary>Reg key holding persistent data for this cache entry (provided by <see cref="UriCache"/> object).</summary>
		private RegistryKey _ObjKey;


		internal UriCacheEntry(UriCache cache, Uri obj, RegistryKey objKey) {
			_Cache = cache;
			_Obj = obj;
			_ObjKey = objKey;
			RefreshValues();
			if(!IsValid)
				Invalidate();
		}


		#region Dispose, IsValid, CatchUp, TextReader, Invalidate
		public void Dispose() {
			// In case complicated referencing is to be introduced in the future.
			_ObjKey.Dispose();
		}

		/// <summary>Date and time of last modification of the locally cached file</summary>
		public DateTime DateModified {
			get { return _DateModified; }
		}

		public string FileName {
			get { return _FileName; }
		}

		/// <summary>
		/// Checks the cache entry to be valid and complete
		/// </summary>
		public bool IsValid {
			get {
				bool valid = true;
				try {
					// A stored name different from the resolver's path is accepted only for files
					// owned by the cache (temporary files from Put).
					if(FileName == null || FileName == string.Empty
						|| !File.Exists(FileName)
						|| !DatesEqual(File.GetLastWriteTime(FileName), DateModified)
						|| (FileName != _Cache._Resolver.ResolveResHostToPath(_Obj)
						&& !_DeleteOnInvalidate)
						)
					{
						return false;
					}
					using(RegistryKey dependencies = _ObjKey.CreateSubKey("Dependencies")) {
						foreach(string dependOn in dependencies.GetValueNames()) {
							UriCacheEntry ce = _Cache[new Uri(dependOn)];
							// Each dependency must itself be valid and still carry the timestamp
							// recorded when the dependency was added; the check recurses, so a
							// cycle overflows the stack.
							valid &= ce.IsValid && DatesEqual(ce.DateModified, dependencies.GetValue(dependOn));
						}
					}
				}
				catch {
					// catching any exception here we're stating the cache entry is invalid and thus will retrieve the resource from
					// other sources
					valid = false;
				}
				return valid;
			}
		}

		/// <summary>Declare this UriCacheEntry as depending on another resource, so that when dependency discovers it is 
		/// invalidated, this UriCacheEntry is invalidated too, and dependency tracking can be rised even higher (the 
		/// resource depending on this one is also invalidated).</summary>
		/// <param name="dependOn">Uri of itnerest for this UriCacheEntry.</param>
		/// <remarks>One shoult take care to avoid dependency circles as they may cause deadlocks (although any resource
		/// that depends on itself indirectly is caught as invalid - circles cause nothing but crash with stack overflow).</remarks>
		public void AddDependency(Uri dependOn) {
			using(RegistryKey dependencies = _ObjKey.CreateSubKey("Dependencies")) {
				if(_Cache[dependOn].CatchUp()) {
					// The dependency's timestamp is snapshotted so a later change of the
					// dependency invalidates this entry.
					dependencies.SetValue(dependOn.ToString(), XmlConvert.ToString(_Cache[dependOn].DateModified, SmclNormFormats.DateTime));
				} else
					throw new ArgumentException("Doesn't exist in cache", "dependOn");
			}
		}

		/// <summary>Updates the cached file if the cache entry is invalid.</summary>
		/// <exception cref="SmclException">Depending on the caching strategy, one should
		/// expect that the cached resource is acquired using other methods or an acception is raised.</exception>
		public bool CatchUp() {
			if(!IsValid) {
				_FileName = _Cache._Resolver.ResolveResHostToPath(_Obj);
				// Only a null path reaches this flag, which is reset by Invalidate at once; a
				// resolved file is never owned and never deleted.
				_DeleteOnInvalidate = (_FileName == null);
				if(_FileName == null) {
					// Checking resource existance now, we might avoid dependency chain breakage while rechecking UriCacheEntry.IsValid
					// So that dependencies are updated to reflect valid resource state and further recheck of dependency validity
					// in UriCacheEntry.IsValid doesn't raise erroneous dependency invalidation
					Invalidate(); return false;
				}
				// Timestamps are compared within five seconds to tolerate file-system and
				// round-trip precision loss.
				_DateModified = File.GetLastWriteTime(FileName);
				PropagateValues();
			}
			return true;
		}

		public void Delete() {
			Invalidate();
			_ObjKey.DeleteSubKey("Dependencies", false);
		}

		public TextReader GetTextReader() {
			if(CatchUp())
				return new StreamReader(FileName, true);
			else
				return null;
		}

		public void Invalidate() {
			if(_DeleteOnInvalidate && FileName != null) {
				try {
					File.Delete(FileName);
				}
				catch {}
			}
			_FileName = null;
			_DeleteOnInvalidate = false;
			_DateModified = DateTime.MinValue;
			PropagateValues();
		}
		#endregion


		/// <summary>Puts a locally cached copy of the resource.</summary>
		/// <returns>A writer that will write to the cached file. The cached file is
		/// unlocked when <see cref="StreamWriter.Dispose"/> is called.</returns>
		/// <remarks>The returned resource will be deleted in <see cref="UriCacheEntry.Invalidate"/>
		/// method, the way <see cref="StreamWriter"/> is supposed to write data, with or without HTTPS
		/// support is no need to be taken care of.</remarks>
		public StreamWriter Put() {
			// Clears any previous file and dependencies first; the old file is deleted only if the
			// cache owned it.
			Delete();
			_FileName = Path.GetTempFileName();
			_DeleteOnInvalidate = true;
			// The file shares read access; its timestamp is recorded only when the writer is
			// disposed, so until then the entry reads as invalid.
			return new StreamWriterWithEvents(File.Open(FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read), new EventHandler(PutStream_Dispose));
		}

		/// <summary>Puts a locally cached copy of the resource.</summary>
		/// <param name="data">The string to be saved to cached copy.</param>
		public void Put(string data) {
			using(StreamWriter w = Put()) {
				w.Write(data);
			}
		}

		/// <summary>Compares two dates given in <see cref="DateTime"/> or string (as registry values will return this data type).</summary>
		private static bool DatesEqual(object v1, object v2) {
			DateTime dt1 = (v1 is DateTime) ? (DateTime) v1 : XmlConvert.ToDateTime(v1.ToString()),
				dt2 = (v2 is DateTime) ? (DateTime) v2 : XmlConvert.ToDateTime(v2.ToString());
			// Dates within five seconds count as equal; e.g. 10:00:00 and 10:00:04 match, 10:00:05
			// does not.
			return Math.Abs((dt1 - dt2).TotalSeconds) < 5;
		}
		/// <summary>Stores the properties of this UriCacheEntry object in the corresponding registry key.</summary>
		protected void PropagateValues() {
			WriteRegValue("file-name", FileName, string.Empty);
			_ObjKey.SetValue("delete-on-invalidate", XmlConvert.ToString(_DeleteOnInvalidate));
			WriteRegValue("date-modified", XmlConvert.ToString(DateModified, SmclNormFormats.DateTime), XmlConvert.ToString(DateTime.MinValue, SmclNormFormats.DateTime));
		}
		private void PutStream_Dispose(object sender, EventArgs e) {
			_DateModified = File.GetLastWriteTime(FileName);
			PropagateValues();
		}
		/// <summary>Reads the properties of this UriCacheEntry object from the corresponding registry key.</summary>
		protected void RefreshValues() {
			if(_ObjKey.GetValue("date-modified") != null)
				_DateModified = XmlConvert.ToDateTime((string) _ObjKey.GetValue("date-modified"));
			else
				_DateModified = DateTime.MinValue;
			_FileName = (string) _ObjKey.GetValue("file-name");
			_DeleteOnInvalidate = XmlConvert.ToBoolean((string) _ObjKey.GetValue("delete-on-invalidate", "false"));
		}
		protected void WriteRegValue(string valueName, string value, string defaultValue) {
			// Default values are deleted rather than stored, so a missing registry value reads
			// back as the default.
			if(value != null && value != defaultValue) _ObjKey.SetValue(valueName, value);
			else _ObjKey.DeleteValue(valueName, false);
		}
	}
}

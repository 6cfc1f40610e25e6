/*
 * Resolves "res" URIs to streams and leaves any other scheme or requested type to XmlUrlResolver.
 * A res URI is served, in order, from a valid URI cache entry, then from a file under the
 * directory mapped to its host in ResHosts, then from an embedded resource set named after the
 * host. ResolveResHostToPath builds that file path, and GetIODemands builds the file permissions
 * the lookup needs.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Resources;
using System.Security.Permissions;
using System.Xml;

namespace Evnorio.Smcl {
	public class SmclResolver : XmlUrlResolver {
		protected UriCache _UriCache;
		private NameValueCollection _ResHosts = new NameValueCollection();

		public SmclResolver() {
			_UriCache = new UriCache(this);
		}

		public SmclResolver (string formsPath) : this() {
			ResHosts["form"] = formsPath;
		}

		public NameValueCollection ResHosts {
			get {
				return _ResHosts;
			}
		}

		public UriCache UriCache {
			get { return _UriCache;}
		}

		public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn) {
			if (ofObjectToReturn == null) {
				ofObjectToReturn = typeof(Stream);
			}
			if (absoluteUri.Scheme == "res" &&
				typeof(Stream).IsAssignableFrom(ofObjectToReturn)) {
				string path = ResolveResHostToPath(absoluteUri);
				if (this.UriCache[absoluteUri].IsValid) {
					return new FileStream(this.UriCache[absoluteUri].FileName, FileMode.Open, FileAccess.Read);
				} else if (path != null) {
					return new FileStream(path, FileMode.Open, FileAccess.Read);
				} else {
					try {
						string localName = absoluteUri.LocalPath.Substring(1);
						// The resource named by the path without its leading slash must be a
						// StreamReader, and its underlying stream is returned.
						StreamReader result = (StreamReader)new ResourceManager(typeof(SmclResolver).Namespace +".Resources."+ absoluteUri.Host, typeof(SmclResolver).Assembly).GetObject(localName);
						if (result != null) {
							return result.BaseStream;
						} else {
							throw new UriFormatException(SmclException.FormatMessage("unknown res local name", absoluteUri.Host, absoluteUri.LocalPath));
						}
					} catch (MissingManifestResourceException) {
						// When no resource set exists for the host, the failure surfaces as a
						// UriFormatException.
						throw new UriFormatException(SmclException.FormatMessage("unknown res host", absoluteUri.Host));
					}
				}
			}
			return base.GetEntity(absoluteUri, role, ofObjectToReturn);
		}
		
		public FileIOPermission GetIODemands() {
			// Grants full access to the temp directory and read access to each mapped host
			// directory, a relative one taken under the application base directory as in ResolveResHostToPath.
			FileIOPermission p = new FileIOPermission(FileIOPermissionAccess.AllAccess, Path.GetTempPath());
			foreach (string host in ResHosts.AllKeys) {
				p.AddPathList(FileIOPermissionAccess.Read, new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResHosts[host])).FullName);
			}
			return p;
		}

		public string ResolveResHostToPath (Uri absoluteUri) {
			absoluteUri = new Uri(absoluteUri.ToString(), true);
			if (absoluteUri.Fragment == string.Empty) {
				string fileName = absoluteUri.LocalPath.Substring(1);
				string extraExt = string.Empty;
				string dirName = ResolveResHostToPath(absoluteUri.Host, out extraExt);
				if (dirName != null) {
					if (! Path.IsPathRooted(dirName)) {
						dirName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dirName);
					}
					dirName = new DirectoryInfo(dirName).FullName;
					if (Path.GetExtension(fileName) == string.Empty) {
						fileName = fileName + extraExt;
					}
					return Path.Combine(dirName, fileName);
				}
			}
			return null;
		}

		protected virtual string ResolveResHostToPath (string host, out string defaultExtension) {
			defaultExtension = string.Empty;
			switch (host) {
				// The "xml" host never maps to a directory, so its URIs fall through to embedded
				// resources unless they are cached.
				case "xml":
					return null;
				case "form":
					defaultExtension = ".xml";
					break;
			}
			return ResHosts[host];
		}

		public static bool IsSchemeOriginatorIndependent (string scheme) {
			return scheme == Uri.UriSchemeFtp || scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps;
		}
	} // SmclResolver
}

/*
 * Wraps the output of a bundle transform so callers can read it as a bundle, a byte stream, a text
 * reader or an XML reader, whichever form it was produced in. Concrete transforms implement
 * Transform and reach their environment through a ClientAgentBase, a MarshalByRefObject that may
 * sit behind a remoting proxy. When the agent is such a proxy, Env hands out a local copy of its
 * environment. That copy's resolver fetches entities through the agent as bytes, except web
 * schemes it can resolve itself. When the agent is local, its own Env is used directly.
 */
using System;
using System.IO;
using System.Xml;
using Evnorio.Smcl.DOM;

namespace Evnorio.Smcl.Operations {
	[Serializable]
	public abstract class SmclBundleTransform {
		/// <summary>
		/// A constructor sets just one of the three inputs, and the accessors below parse or
		/// serialize it on demand into the form the caller asks for.
		/// </summary>
		public class Result : MarshalByRefObject {
			readonly SmclEnv _Env;
			SmclBundle _InputBundle;
			readonly byte[] _InputBytes;
			readonly string _InputString;
			
			public Result (SmclEnv env, string input) {
				_Env = env;
				_InputString = input;
			}

			public Result (SmclEnv env, Stream input) {
				_Env = env;
				if (input is MemoryStream) {
					// Rewinding and shrinking the capacity to the length makes GetBuffer return an
					// array holding exactly the written bytes, with no unused tail.
					input.Position = 0;
					((MemoryStream)input).Capacity = (int)input.Length;
					_InputBytes = ((MemoryStream)input).GetBuffer();
				} else {
					// Other streams are read from their current position to the end, however few
					// bytes each read returns.
					_InputBytes = new BinaryReader(input).ReadBytes((int)(input.Length - input.Position));
				}
			}

			public Result (SmclBundle input) {
				_Env = input.Env;
				_InputBundle = input;
			}

			public SmclBundle Bundle {
				get {
					// The bundle is parsed once on first access and kept, so later reads return
					// the same object.
					if (_InputBundle == null) {
						_InputBundle = new SmclBundle(_Env, GetXmlReader());
					}
					return _InputBundle;
				}
			}

			/// <summary>
			/// Each call builds a fresh stream. String input is encoded with the environment's
			/// encoding and bundle input is serialized, and the stream is rewound before it is
			/// returned.
			/// </summary>
			public MemoryStream GetStream() {
				if (_InputBytes != null) {
					return new MemoryStream(_InputBytes);
				} else {
					MemoryStream ms = new MemoryStream(_InputString != null ? _InputString.Length*2 : 0);
					if (_InputString != null) {
						StreamWriter sr = new StreamWriter(ms, _Env.Encoding);
						sr.Write(_InputString);
						sr.Flush();
					} else {
						_InputBundle.Save(ms, false);
					}
					ms.Position = 0;
					return ms;
				}
			}

			public TextReader GetTextReader() {
				if (_InputString != null) {
					return new StringReader(_InputString);
				} else {
					// A byte-order mark in the bytes takes precedence; otherwise the environment's
					// encoding is used.
					return new StreamReader(GetStream(), _Env.Encoding, true);
				}
			}

			public XmlTextReader GetXmlReader() {
				return new XmlTextReader(GetTextReader());
			}
		} // Result

		private ClientAgentBase _ClientAgent;
		SmclEnv _SafeEnv;

		protected internal abstract Result Transform(SmclBundle source);

		protected SmclBundleTransform (SmclEnv env) {
		}

		protected SmclBundleTransform () {  }

		protected ClientAgentBase ClientAgent {
			get {
				return _ClientAgent;
			}
			set {
				_ClientAgent = value;
			}
		}

		public SmclEnv Env {
			get {
				// In the remoted case, one copy is built and cached. In the local case, the
				// agent's Env is returned live on each call and never cached, so later changes to
				// it show through.
				if (_SafeEnv == null) {
					if (System.Runtime.Remoting.RemotingServices.IsTransparentProxy(ClientAgent)) {
						_SafeEnv = new SmclEnv(ClientAgent.Env);
						_SafeEnv.XmlResolver = new XmlResolverProxy(ClientAgent);
					} else {
						return ClientAgent.Env;
					}
				}
				return _SafeEnv;
			}
			set {
				// Setting is accepted only when both the agent and the new value are local, and it
				// writes straight to the agent.
				if (System.Runtime.Remoting.RemotingServices.IsTransparentProxy(ClientAgent)) {
					throw new InvalidOperationException("Env cannot be set when ClientAgent is remoted");
				}
				if (System.Runtime.Remoting.RemotingServices.IsTransparentProxy(value)) {
					throw new ArgumentException("Should not be remoted", "value");
				}
				ClientAgent.Env = value;
			}
		}

		protected byte[] TransmitThis() {
			System.Reflection.AssemblyName an = new System.Reflection.AssemblyName();
			an.Name = System.Reflection.Assembly.GetAssembly(GetType()).GetName().Name;
			// Emits an assembly named like this type's assembly, containing one type derived from
			// this type. It is saved to a temporary file, returned as bytes and deleted.
			System.Reflection.Emit.AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(an, System.Reflection.Emit.AssemblyBuilderAccess.Save);
			System.Reflection.Emit.ModuleBuilder mb = ab.DefineDynamicModule(GetType().Name +".main");
			mb.DefineType(GetType().FullName +".Dynamic", 0, GetType());
			string n = Path.GetTempFileName();
			ab.Save(n);
			using (FileStream f = new FileStream(n, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose)) {
				return new BinaryReader(f).ReadBytes((int)f.Length);
			}
		}

		private class XmlResolverProxy : SmclResolver {
			ClientAgentBase _ClientAgent;

			internal XmlResolverProxy (ClientAgentBase clientAgent) {
				_ClientAgent = clientAgent;
			}

			/// <summary>
			/// Web schemes are resolved here by the base resolver. If that throws, or the scheme is
			/// anything else, the agent resolves the URI where it lives and the bytes come back
			/// wrapped in a MemoryStream. Only Stream, or an unspecified type, can be returned.
			/// </summary>
			public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn) {
				try {
					if (IsSchemeOriginatorIndependent(absoluteUri.Scheme)) {
						return base.GetEntity(absoluteUri, role, ofObjectToReturn);
					}
				} catch {}
				if (ofObjectToReturn == null || ofObjectToReturn == typeof(Stream)) {
					return new MemoryStream(_ClientAgent.GetEntityBytes(absoluteUri, role));
				}
				throw new ArgumentException("Only Stream is supported", "ofObjectToReturn");
			}
		} // XmlResolverProxy

		protected internal abstract class ClientAgentBase : MarshalByRefObject {
			SmclEnv _Env;

			public SmclEnv Env {
				get {
					return _Env;
				}
				set {
					_Env = value;
				}
			}

			/// <summary>
			/// Runs wherever the agent lives, using its Env resolver. It reads the whole entity
			/// into memory, so the stream must report its Length, and the stream is disposed
			/// afterwards.
			/// </summary>
			public byte[] GetEntityBytes(Uri absoluteUri, string role) {
				using (Stream s = (Stream)Env.XmlResolver.GetEntity(absoluteUri, role, typeof(Stream)))
					return new BinaryReader(s).ReadBytes((int)s.Length);
			}
		} // ClientAgentBase
	} // SmclBundleTransform
}

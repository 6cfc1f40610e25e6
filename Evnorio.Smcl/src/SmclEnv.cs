using System;
using System.Xml;
using System.Text;
using System.Globalization;
using System.Xml.Schema;
using System.IO;
using System.Security.Policy;
using System.Runtime.Remoting;      
using System.Runtime.Remoting.Activation;       

using Evnorio.Smcl.Debug;

namespace Evnorio.Smcl
{
	/// <summary>
	/// Describes the SMCL execution environment. A sort of server side logging is available
	/// through the <see cref="Log"/> property.
	/// </summary>
	/// <remarks>
	/// Can be referenced to from remote clients too. Next static property is 
	/// pre-configured to handle such as well as local system environments:
	/// <para><see cref="Default"/>Stores the current local environment for the appdomain
	/// the actual call is being made from</para>
	/// </remarks>
	public sealed class SmclEnv : MarshalByRefObject
	{
		/// <summary>
		/// Contains the current local environment for the appdomain the actual call is being made from.
		/// No uninitialzed calls to <see cref="Default"/> are allowed.
		/// </summary>
		public static SmclEnv Default = new SmclEnv();

		/// <summary>
		/// Contains the URI for the remote server to connect to by default
		/// </summary>
		public static Uri ServerUrl = null;

		/// <summary>
		/// Log the environment writes to.
		/// </summary>
		public ISmclLog Log;

		private Encoding _Encoding;
		private SmclResolver _XmlResolver;
		private XmlSchemaCollection _CommonSchemas;


		/// <summary>
		/// Instantiates a new local environment instance copying the parameters form the
		/// one specified.
		/// </summary>
		/// <param name="copyFrom">
		/// if specified as <c>null</c> then the parameters would be copied from the current
		/// <see cref="Default"/> environment.
		/// </param>
		public SmclEnv(SmclEnv copyFrom) : this()
		{
			// This check runs before the null substitution. A null copyFrom counts as local, and
			// the local Default is then copied.
			bool remote = RemotingServices.IsTransparentProxy(copyFrom);
			
			if (copyFrom==null) 
				copyFrom = SmclEnv.Default;

			Log = copyFrom.Log;
			Encoding = copyFrom.Encoding;
			
			// The resolver and schemas are local objects, so they are not copied from a remote
			// environment. The default resolver from this() stays in place.
			if(!remote) 
			{
				XmlResolver = copyFrom.XmlResolver;
				if(copyFrom._CommonSchemas!=null) 
				{
					// A new collection is used, so later additions do not leak into the source
					// environment.
					_CommonSchemas = new XmlSchemaCollection();
					_CommonSchemas.Add(copyFrom._CommonSchemas);
				}
			}			
		}

		/// <summary>
		/// Created a new instance of the class - this is a default constructor
		/// </summary>
		public SmclEnv()
		{
			// The resolver setter also clears _CommonSchemas, so every constructor starts with no
			// cached schemas.
			XmlResolver = new SmclResolver(); // Work for remoted instance as well
		}

		/// <summary>
		/// Allowes to set up all configuration properties at once.
		/// </summary>
		/// <param name="resolver">URI to resource mapping.</param>
		public SmclEnv
			(
				SmclResolver resolver,
				ISmclLog log
			) : this ()
		{
			// The field is set directly, skipping the setter. The schema cache was already cleared
			// by this().
			_XmlResolver = resolver;
			Log = log;
		}


		/// <summary>
		/// Text encoding to apply to any activities performed with this environment.
		/// Defauls to the ANSI code page of the current culture.
		/// </summary>
		public Encoding Encoding
		{
			set { _Encoding = value; }
			get 
			{
				if(_Encoding==null) 
					return Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);
				return _Encoding;
			}
		}

		/// <summary>
		/// XML tools (validation, transformation) may be directed to a resource external
		/// to the SMCL document. The mappings are performed by the supplied XmlResolver
		/// <see cref="System.Xml.XmlResolver.GetEntity"/> callbacks.
		/// </summary>
		public SmclResolver XmlResolver 
		{
			set 
			{
				_XmlResolver = value;
				// The cached schemas were loaded through the old resolver and must be reloaded
				// through the new one.
				_CommonSchemas = null;
			}
			get { return _XmlResolver; }
		}


		/// <summary>
		/// Creates the new schema collection extended with common SMCL schemas for the 
		/// correct envelope and document validation. Actually, the collection contains 
		/// pre-cached schemas, however the method always returns the new instance instead 
		/// of providing a singleton property, since the resulting collection may then
		/// be modified by user.
		/// </summary>
		/// <returns></returns>
		public XmlSchemaCollection NewSchemaCollection()
		{
			if (_CommonSchemas==null) 
			{
				_CommonSchemas = new XmlSchemaCollection();
				using (XmlTextReader norm = new XmlTextReader(OpenUri("res://xml/smcl-norm.xsd")))
				_CommonSchemas.Add
				(
					SmclNamespaces.Norm,
					norm
				);
                using (XmlTextReader envelope = new XmlTextReader(OpenUri("res://xml/smcl-envelope.xsd")))
                _CommonSchemas.Add
                    (
                    SmclNamespaces.Envelope,
                    envelope
                    );
            }
			// A new collection is returned each time, so callers can add schemas without changing
			// the shared cache.
			XmlSchemaCollection r = new XmlSchemaCollection();
			r.Add(_CommonSchemas);
			
			return r;
		}

		/// <summary>
		/// Just resolves URI using <see cref="XmlResolver"/> and ensures the
		/// stream is correctly aligned.
		/// </summary>
		public TextReader OpenUri(string uri)
		{
			return new StreamReader
			(
				(Stream)XmlResolver.GetEntity(new Uri(uri, true), null, typeof(Stream)),
				Encoding
			);
		}

        internal static XmlWriter TuneWriter(XmlTextWriter writer) 
        {
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 1;
            writer.IndentChar = '\t';
            writer.WriteStartDocument(); 
            return writer;
        }

		/// <summary>
		/// Creates a new remote environment object using the <see cref="ServerUrl"/>
		/// property as the remote server URI. 
		/// </summary>
		public static SmclEnv CreateRemote() 
		{
			return CreateRemote(ServerUrl, null);
		}

		/// <summary>
		/// Creates a remote environment for <see cref="ServerUrl"/> using the supplied <see cref="SmclEnv"/>
		/// parameters to copy from when performing initialization.
		/// </summary>
		/// <param name="copyFrom">
		/// For local instances - copies the specified settings, for remote - transmits them 
		/// through the remoting wire (worth writing serializer)
		/// </param>
		public static SmclEnv CreateRemote(Uri serverUrl, SmclEnv copyFrom) 
		{
			// The parameter name in this message does not match the real parameter name.
			if(serverUrl==null)
				throw new ArgumentException ("Server URL should be defined", "serveUrl");
			// Only a remote environment, or none, may be passed. Local settings cannot be sent to
			// the server this way.
			if(copyFrom!=null && !RemotingServices.IsTransparentProxy(copyFrom))
				throw new ArgumentException
					(
						"SmclEnv to copy settings from, should be remote", 
						"copyFrom"
					);
			// The UrlAttribute makes the remoting infrastructure activate the instance at the
			// server, passing copyFrom to the copying constructor there.
			return (SmclEnv)Activator.CreateInstance
				(typeof(SmclEnv),
					new Object[]{copyFrom}, 
					new Object[]{new UrlAttribute(serverUrl.ToString())}
				);
		}
	}

}

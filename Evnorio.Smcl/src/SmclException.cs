namespace Evnorio.Smcl
{
	using System;
	using System.Reflection;
	using System.Resources;
	using System.Security;
	using System.Security.Permissions;
	using System.Runtime.Serialization;


	/// <summary>
	/// SMCL runtime error. Create the exception by specifying the localized
	/// resource name (see embedded resource <c>Messages.en-US.resx</c> inside <see cref="Evnorio.Smcl"/> assembly)
	/// for further details.
	/// </summary>
	/// <remarks>
	/// Also you can access the pre-localized messages:
	/// <list type="number">
	///		<item><description>Method <see cref="FormatMessage"/></description></item>
	///		<item><description>By calling the <see cref="ResourceManager.GetObject(string)"/> method via <see cref="Resources"/> property</description></item>
	/// </list>
	/// The exception with unmatched number of variables in the message and the 
	/// supplied arguments is so sensitive that it would not be even posted inside
	/// the catch clause and would cause the SmclException constructor break.
	/// </remarks>
	[Serializable()]
	public class SmclException : Exception
	{
		[NonSerialized()]
		public static readonly ResourceManager Resources;
		public readonly string ResName;

		static SmclException() 
		{
			try
			{
				// If construction throws, Resources stays null and FormatMessage then fails with a
				// NullReferenceException.
				Resources = new ResourceManager
					("Evnorio.Smcl.Resources.Messages", typeof(SmclException).Assembly);
			}
			catch (System.Resources.MissingManifestResourceException) 
			{
			}
		}
		
		public SmclException(string resName, params object[] args) : this(null, resName, args) 
		{}
		public SmclException(Exception inner, string resName, params object[] args) : 
						base(FormatMessage(resName, args), inner) 
		{
			ResName = resName;
		}
		
		protected SmclException
		(
			SerializationInfo si, 
			StreamingContext context
		) : 
			base(si, context)
		{
			// The key must match the one written in GetObjectData, or deserialization throws.
			ResName = si.GetString("ResName");
		}		

		public override void GetObjectData
		(
			SerializationInfo info, 
			StreamingContext context
		)
		{
			base.GetObjectData (info, context);
			info.AddValue("ResName", ResName);
		}

		public static string FormatMessage(string resName, params object[] args) 
		{
			// Without arguments, the resource text is used raw, so braces in it are not treated as
			// placeholders. If the argument count does not match the placeholders, the constructor
			// itself throws FormatException.
			return	(args==null || args.Length==0) ? 
					Resources.GetString(resName) : 
					// That in turn could break such as culture-depended formatting
					string.Format(Resources.GetString(resName), args);
		}
	}

}

/*
 * Holds string parameters for layout converters and serializes them as prefixed entries, and also
 * keeps the registry that maps MIME types to converter types. SmclLayout.ConvertTo asks this
 * registry for a converter, and SmclHtmlConverter passes the parameters into its XSLT.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace Evnorio.Smcl.UI
{
	[Serializable]
	public abstract class SmclLayoutConverterParameters: StringDictionary, ISerializable
	{
		/// <summary>
		/// This prefix is added to each stored key, so the key lang is saved as item\lang. Entries
		/// without the prefix are ignored on restore.
		/// </summary>
		const string _CollectionMarker = "item\\";

		protected SmclLayoutConverterParameters(SerializationInfo info, StreamingContext context)
		{
			SerializationInfoEnumerator ie = info.GetEnumerator();
			while (ie.MoveNext())
			{
				SerializationEntry e = ie.Current;
				if (e.Name.StartsWith(_CollectionMarker))
				{
					this[e.Name.Substring(_CollectionMarker.Length)] = (string)e.Value;
				}
			}
		}

		protected SmclLayoutConverterParameters()
		{}

		#region Overridable methods
		public virtual void FillXsltArgumentList(XsltArgumentList args)
		{
			foreach (DictionaryEntry e in this)
			{
				// Keys that contain a colon are skipped, so only plain names become XSLT
				// parameters, all in the empty namespace.
				if (((string)e.Key).IndexOf(':') == -1)
					args.AddParam((string)e.Key, string.Empty, (string)e.Value);
			}
		}
		#endregion

		//
		// ISerializable Members
		//
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			foreach (DictionaryEntry e in this)
			{
				info.AddValue(_CollectionMarker+(string)e.Key, (string)e.Value);
			}
		}

	} // exported class SmclLayoutConverterParameters

	public sealed class SmclLayoutConverters
	{
		static Hashtable _MimeTypeMap;

		static SmclLayoutConverters()
		{
			_MimeTypeMap = new Hashtable();
			// Only text/html is registered at startup. Set adds or replaces an entry, and keys are
			// matched case-sensitively.
			Set("text/html", typeof(SmclHtmlConverter));
		}
		
		public static Type Get(string mimeType)
		{
			return (Type)_MimeTypeMap[mimeType];
		}

		public static void Set(string mimeType, Type value)
		{
			_MimeTypeMap[mimeType] = value;
		}

		public static ISmclLayoutConverter Create(Type converterType)
		{
			// An unregistered MIME type arrives here as null and throws. A registered type needs a
			// public parameterless constructor for Activator to create it.
			if (converterType != null)
				return (ISmclLayoutConverter)Activator.CreateInstance(converterType);
			else
				throw new ArgumentException("Unsupported media type", "mediaType");
		}
		
		public static ISmclLayoutConverter Create(string mimeType)
		{
			return Create(Get(mimeType));
		}
	}
}

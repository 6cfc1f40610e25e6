using System;
using System.Collections;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Evnorio.Smcl.SOM
{
	/// <summary>
	/// The node's facets, e.g. limitations inherited from the XSD schema.
	/// </summary>
	/// <remarks>
	/// The type gets an <see cref="System.Collections.Hashtable"/> mapping 
	/// the facet type name to the list of the facet values
	/// (as for &lt;enumeration &gt; and pattern). 
	/// Also implements string indexer <see cref="this[string]"/>
	/// and its overload <see cref="this[Type]"/>, which provides 
	/// wrapper over original hashtable, returning values in the string array manner.
	/// <seealso cref="SmclSimpleNodeType.Facets"/>
	/// </remarks>
	public class SmclNodeTypeFacets : DictionaryBase
	{
		protected internal SmclNodeTypeFacets(XmlSchemaObjectCollection facets)
		{
			foreach (XmlSchemaFacet f in facets)
			{
				// The key is the runtime class name of the facet, such as
				// XmlSchemaEnumerationFacet, so the indexer below accepts both that name and the
				// short form.
				string n = f.GetType().Name;
				// Values of repeated facets of one kind, such as several enumerations, accumulate
				// in schema order in a single list.
				if(InnerHashtable[n] == null) InnerHashtable[n] = new ArrayList();
				((ArrayList)InnerHashtable[n]).Add(f.Value);
			}
		}

		/// <summary>
		/// Returns all known facet values for the specified
		/// facet type in an array of at least zero length.
		/// </summary>
		public string[] this[Type facetType] { get { return this[facetType.Name]; } }	
		
		/// <summary>
		/// Returns all known facet values for the specified facet type in an 
		/// array of at least zero length.
		/// </summary>
		/// <remarks>
		/// For schema compatibility purposes we allow facet type names both
		/// with and without "XmlSchema" beginning
		/// </remarks>
		public string[] this[string facetTypeName]
		{ 
			get
			{
				// The exact name is tried first. A short name like "Enumeration" is then wrapped
				// to "XmlSchemaEnumerationFacet".
				ArrayList v = ((ArrayList)InnerHashtable[facetTypeName]);
				if(v==null)
					v = ((ArrayList)InnerHashtable["XmlSchema"+facetTypeName+"Facet"]);
				
				// An unknown facet gives an empty array, never null, so callers can iterate
				// without checking.
				if(v==null) return new string[]{};
				else return (string[])v.ToArray(typeof(string));
			}
		}
	}
}

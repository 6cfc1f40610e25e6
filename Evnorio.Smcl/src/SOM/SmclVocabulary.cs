using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Specialized; 	

namespace Evnorio.Smcl.SOM
{
	/// <summary>
	/// A vocabulary is a collection of <see cref="SmclVocabularyEntry">entries</see> 
	/// accessible through one or more <see cref="SmclVocabularyAccessor"/>.
	/// </summary>
	public class SmclVocabulary
	{
		private	SmclVocabularyEntry[] _Entries;
		private string _Name;
		/// <summary>
		/// This table is shared with every entry and maps a field name to its column position. The
		/// first entry to see a name fixes its column for all rows.
		/// </summary>
		private Hashtable _Fields=new Hashtable();
		/// <summary>
		/// Built indices are cached here by column position, so each one is built only once for the
		/// life of the vocabulary.
		/// </summary>
		private ListDictionary _Indices = new ListDictionary();

		/// <summary>
		/// This API is reserved to intern. Never use it new.
		/// </summary>
		protected internal SmclVocabulary(XmlElement vocElement, IdMapper xsdDefMap)
		{
			_Name = vocElement.GetAttribute("NAME");
			// Every child node is cast to XmlElement. A comment or text child between entries
			// would throw.
			_Entries = new SmclVocabularyEntry[vocElement.ChildNodes.Count];
			for (int i=0; i<vocElement.ChildNodes.Count; i++)
			{
				_Entries[i] = new SmclVocabularyEntry(_Fields, (XmlElement)vocElement.ChildNodes[i], xsdDefMap);
				// Column "#" stores the entry's position, which is the default sort key. For
				// example, the third entry gets 2.
				_Entries[i].SetFieldValue("#", i);
			}
		}

		/// <summary>
		/// Obtains the index of the vocabulary entries keyed by the values of the field.
		/// </summary>
		/// <remarks>
		/// Notice that the system caches all the index requests so
		/// the actual lookup and indexing occurs only once.
		/// </remarks>
		/// <param name="fieldName">field name as it appears on the attribute side i.e. &lt;atr NAME="..."/&gt; </param> 
		public Hashtable this[string fieldName] { get { return CreateIndex(fieldName); } }

		/// <summary>
		/// Vocabulary name is derived from the source XSD schema 
		/// as the <c>name="..."</c> attribute of the <c>voc</c> element.
		/// </summary>
		public string Name { get { return _Name; } }


		/// <summary>
		/// This API is reserved to intern. Never use it, use <see cref="this[string]"/>.
		/// </summary>
		private	Hashtable CreateIndex(string fieldName)
		{
			Hashtable vx = null;
			// An unknown field name returns null rather than throwing. The accessor constructor
			// depends on this to detect a bad lookup spec.
			if(_Fields[fieldName]!=null)
			{
				int fieldIndex = (int)_Fields[fieldName];
				if((vx=(Hashtable)_Indices[fieldIndex])==null)
				{
					vx = new Hashtable();
					foreach (SmclVocabularyEntry r in _Entries)
					{
						object k = r[fieldIndex];
						// Entries with a null value in this column are left out of the index, so
						// it can hold fewer keys than there are entries.
						if(k!=null) 
						{
							// Keys must be unique within a column. Two entries with the same value
							// make the whole index fail.
							if(!vx.ContainsKey(k)) vx[k] = r;
							else throw new SmclException("duplicate voc key", Name, fieldName, k);
						}
					}
				
					// The index is cached only after it builds in full. After a duplicate-key
					// failure, the next request rebuilds and throws again.
					_Indices[fieldIndex] = vx;	
				}
			}
			return vx;
		}


	}
}

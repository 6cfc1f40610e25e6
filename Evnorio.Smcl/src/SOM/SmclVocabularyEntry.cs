using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Evnorio.Smcl.SOM
{
	/// <summary>
	/// Live row of <see cref="SmclVocabulary"/> as the ArrayList's item 
	/// holding the data effectively.
	/// </summary>
	public class SmclVocabularyEntry : ArrayList
	{
		private Hashtable _Fields;
		private bool _Use;

		/// <summary>
		/// This API is reserved to intern. Never use it new.
		/// </summary>
		protected internal SmclVocabularyEntry(Hashtable fields, XmlElement entry, IdMapper xsdDefMap)
		{
			// This is the same table instance the vocabulary holds. Adding a field here shifts
			// column numbering for entries created later.
			_Fields = fields;
			// USE must be "true", "false", "1" or "0". A missing attribute reads as an empty
			// string, which makes XmlConvert throw.
			_Use = XmlConvert.ToBoolean(entry.GetAttribute("USE"));
			
			// Each DEFAULT is converted to the CLR type of the schema element whose id matches the
			// field. An id absent from the mapper causes a NullReferenceException. Only element
			// children are fields.
			foreach (XmlElement field in entry.SelectNodes("*"))
				SetFieldValue
					(
						field.GetAttribute("NAME"),
						SmclNormFormats.XsdToClsType(
							field.GetAttribute("DEFAULT"),
							((XmlSchemaElement)xsdDefMap[field.GetAttribute("id")]).SchemaType.Datatype.ValueType
						)
					);
		}

		/// <summary>
		/// Gains access to the field across resting entries. Equality criteria provides string
		/// comparison. Remember, that fields should represent the same data over different entries.
		/// </summary>
		/// <param name="fieldName">field name as it appears on the attribute side i.e. &lt;atr NAME="..."/&gt; 
		/// </param>
		/// <remarks>
		/// <para>Values represent the corresponding column data, XSD-annotated by the source XSD schema. 
		/// However they are CRL-converted to the native .NET runtime data types. 
		/// To operate vocabulary indeces you should ensure that those data types are
		/// known and (almost) comparable - the best practice would be to use System.IComparable parameter
		/// value form.
		/// </para>
		/// </remarks>
		public object this[string fieldName] { get { return this[(int)_Fields[fieldName]]; } }	

		/// <summary>
		/// Determines whether the value is supposed to be selected by default. The minimal field set
		/// within vocabs includes the "USE" flag, but may be many others within the particular
		/// XSD-conformant vocabulary.
		/// </summary>
		public bool Use { get { return _Use; } }

		/// <summary>
		/// Gets the sortinf comparer object. 
		/// </summary>
		/// <returns>
		/// The comparer object, initialized for internal purposes. 
		/// It is thread-safe all the time, since it doesn't depend on its internal state.
		/// </returns>
		public static IComparer GetComparer() 
		{ 
			return GetComparer("#");
		}

		/// <summary>
		/// Gets the sortinf comparer object extended with ORDER BY field name. 
		/// </summary>
		/// <param name="fieldName">Field name to sort by, defaults to vocabulary entry position</param>
		/// <returns>
		/// The comparer object, initialized for internal purposes. 
		/// It is thread-safe all the time, since it doesn't depend on its internal state.
		/// </returns>
		public static IComparer GetComparer(string fieldName) 
		{
			// A new comparer is created on every call. It keeps only the field name.
			return new FieldComparer(fieldName);
		}

		/// <summary>
		/// Initializes the value of the arbitrary field held by the array. If its name
		/// isn't recognized yet by the instance, than it is being added to the tail
		/// of the array, otherwise previous content is overwritten.
		/// </summary>
		/// <param name="name">field name </param>
		protected internal void SetFieldValue(string name, object value) 
		{
			// A new field is given the next free column, which equals the current field count. For
			// example, with 3 known fields it gets column 3.
			object i = _Fields[name];
			if(i ==null) 
				i = _Fields[name] = _Fields.Count;
			while(Count <= (int)i) Add(null);
			this[(int)i]=value;
		}

		/// <summary>
		/// Optional sorting comparer impl. doesn't hold an internal state - is thread-safe all the time.
		/// </summary>
		private sealed class FieldComparer : IComparer
		{
			private string _FieldName;

			public FieldComparer(string fieldName) 
			{
				_FieldName = fieldName;
			}

			public int Compare(object x, object y)
			{
				if (! (x is SmclVocabularyEntry && y is SmclVocabularyEntry)) 
					throw new ArgumentException("Expected SmclVocabularyEntry", "x,y");

				// The left value must implement IComparable. A null field value on the left
				// throws. The right value is passed as-is to CompareTo.
				return ((IComparable)((SmclVocabularyEntry)x)[_FieldName]).CompareTo
						  	 (((SmclVocabularyEntry)y)[_FieldName]);
			}

		}
	}
}

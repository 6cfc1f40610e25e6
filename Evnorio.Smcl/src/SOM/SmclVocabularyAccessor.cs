using System;
using System.Collections;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Evnorio.Smcl.SOM
{
	/// <summary>
	/// Connects together 2 field columns of a vocabulary the way an order between the pairs
	/// is explicitly determined. Implements a static method <see cref="FilterHashtableKeys(Hashtable,ICollection)"/>,
	/// which aids with operating the generic dictionary keys.
	/// </summary>
	/// <remarks>
	/// An accessor is a stateful object with <see cref="SortField"/> and <see cref="Index"/>
	/// properties definig the way it works internally.
	/// </remarks>
	public class SmclVocabularyAccessor
	{
		private readonly string _ValueField;
		private readonly string _TextField;
		private readonly SmclVocabulary _Vocabulary;

		private Hashtable _Index;
		private ArrayList _SortedIndex;
		private string _SortField;


		/// <summary>
		/// This API is reserved to intern. Never use it new.
		/// </summary>
		protected internal SmclVocabularyAccessor(SmclVocabulary voc, string valueField, string textField)
		{
			_Vocabulary = voc;
			_SortField = "#";
			_ValueField = valueField;
			_TextField   = textField;

			// The value index is built, or taken from the cache, here. The text index is requested
			// only to prove the field exists, and it also throws on duplicate text values.
			Hashtable index = voc[valueField];
			if(index==null || voc[textField]==null)
				throw new SmclException("bogus lookup spec", voc.Name, valueField, textField);
			// Assigning through the property validates the index and builds the sorted list. The
			// field must be set before any lookup.
			Index = index;
		}

		/// <summary>
		/// Translates the value to its text representation in a O(1) manner
		/// </summary>
		public object this[object key] 
		{ 
			get
			{
				// A missing key returns null. A null key makes Hashtable throw
				// ArgumentNullException.
				SmclVocabularyEntry i = (SmclVocabularyEntry)Index[key];
				if(i==null) return null;
				else return i[_TextField];
			}
		}
	
		/// <summary>
		/// <b>Warning:</b> updating this property restricts what you gain
		/// through <see cref="Values"/> and its consumers (e.g. GUI dropdowns),
		/// based upon the <c>key</c>s of the assigned <see cref="Index"/>.
		/// </summary>
		internal Hashtable Index
		{
			get { return _Index; }
			set 
			{ 
				_Index = value;
				// The field is assigned before the empty check. An empty index stays stored, with
				// a stale sorted list, after the throw.
				if(_Index.Count==0) 
					throw new SmclException("accessor index empty", Vocabulary.Name, ValueField);
				// This must follow the assignment, because the sorted list is rebuilt from _Index.
				UpdateSortedIndex();
			}
		}

		/// <summary>
		/// Returns the vocabulary field which is used to sort the data.
		/// </summary>
		/// <remarks>
		/// Defaults to "#", e.g. initial order - but you are totally free in this.
		/// </remarks>
		public string SortField 
		{
			set 
			{ 
				_SortField = value; 
				// The list is re-sorted at once. A field with null or non-comparable values throws
				// here.
				UpdateSortedIndex();
			}
			get { return _SortField; }
		}

		/// <summary>
		/// Returns the vocabulary field which holds data for display of items
		/// within GUI, like option descriptions.
		/// </summary>
		public string TextField { get { return _TextField; } }

		/// <summary>
		/// Returns the vocabulary field which holds numeric ids (mostly, it is unique) 
		/// </summary>
		public string ValueField { get { return _ValueField; } }
		
		/// <summary>
		/// Returns a collection view of all the vocabulery values (field) 
		/// detected by the accessor.
		/// </summary>
		public ICollection Values { get { return Index.Keys; } }

		/// <summary>
		/// Returns the vocabulary object this accessor adheres to.
		/// </summary>
		public SmclVocabulary Vocabulary { get { return _Vocabulary; } }


		/// <summary>
		/// Existential validator: returns true if the specified value exists within the accesor.
		/// </summary>
		public bool Exists(object val) { return Index.ContainsKey(val); }

		/// <summary>
		/// Removes the entries keyed with the element not included into the validKeys collection
		/// from the target hashtable by constructing the new one.
		/// </summary>
		/// <remarks>
		/// Works faster than removing th entry either in the loop or after some fixed key comparison.
		/// </remarks>
		public static Hashtable FilterHashtableKeys(Hashtable target, ICollection validKeys) 
		{
			ArrayList drops;
			return FilterHashtableKeys(target, validKeys, out drops);
		}

		/// <summary>
		/// Works as the previous one, except the droppedKeys contains the list of entries removed.
		/// </summary>
		public static Hashtable FilterHashtableKeys(Hashtable target, ICollection validKeys, out ArrayList droppedKeys) 
		{
			Hashtable r = new Hashtable();
			droppedKeys = new ArrayList();
			// Only keys listed in validKeys are kept. Target keys outside that list drop silently
			// and are not reported in droppedKeys.
			foreach(object i in validKeys) 
			{
				if(target.ContainsKey(i)) 
					r.Add(i, target[i]);
				else 
					droppedKeys.Add(i);
			}
			return r;
		}

		/// <summary>
		/// Performs basic filter on the target hashtable it returns copy for.
		/// </summary>
		/// <remarks>
		/// Works faster than removing th entry either in the loop or after some fixed key comparison.
		/// Thus comparison is performed using <see cref="object.GetType"/> of keys, 
		/// which requires <see cref="Type.IsAssignableFrom"/> operation per every
		/// entry key value.
		/// </remarks>
		/// <param name="target">initial hashtable to copy from</param>
		/// <param name="validType">type the keys should match</param>
		/// <returns></returns>
		public static Hashtable FilterHashtableKeys(Hashtable target, Type validType) 
		{
			Hashtable r = new Hashtable();
			foreach(DictionaryEntry e in target) 
				if(validType.IsAssignableFrom(e.Key.GetType()))
					r.Add(e.Key, e.Value);

			return r;
		}

		/// <summary>
		/// Returns value/text pairs, in sort order, of the entries which are either marked
		/// for use or whose text equals the specified default value.
		/// </summary>
		public ICollection GetUsableValues(IComparable defaultValue)
		{
			ArrayList r=new ArrayList();
			object valuetxt;
			// Iteration follows the current sort order, so the result is ordered by SortField.
			foreach(SmclVocabularyEntry i in _SortedIndex)
			{
				valuetxt = i[_TextField];
				// An entry not marked for use is still returned when its text equals the default,
				// so a current value stays selectable.
				if(valuetxt!=null && (i.Use || (defaultValue!=null && 
					valuetxt is IComparable && ValuesEqual(valuetxt, defaultValue))))
					r.Add(new DictionaryEntry(i[_ValueField], valuetxt));
			}
			return r;
		}
		#region Impl.

		/// <summary>
		/// This method MUST be called after any changes to <see cref="_SortField"/>
		/// or <see cref="_Index"/>! Calling it twice is safe however it MUST be called
		/// after the successful assignment of the new <see cref="_Index"/> or otherwise
		/// it will fail with NullPointerException.
		/// </summary>
		/// <seealso cref="SortField"/>
		private void UpdateSortedIndex()
		{
			// Sorting uses the entries of the index, so rows with a null value in the value field
			// are excluded.
			_SortedIndex = new ArrayList(_Index.Values);
			_SortedIndex.Sort(SmclVocabularyEntry.GetComparer(_SortField));
		}
		
		/// <summary>
		/// Universal comparer impl. using IComparable if possible. 
		/// It protects against possible unwanted exceptions.
		/// </summary>
		/// <seealso cref="ArgumentException"/>
		private static bool ValuesEqual(object arg1, object arg2)
		{
			if (arg1 == arg2) return true;
			try
			{
				// Comparing values of different types makes CompareTo throw ArgumentException.
				// This is treated as not equal.
				return arg1 is IComparable && (((IComparable)arg1).CompareTo(arg2) == 0);
			}
			catch (ArgumentException) { }
			return false;
		}

		#endregion

	}

}

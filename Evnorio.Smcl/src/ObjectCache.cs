using System;
using System.Collections;
using System.ComponentModel;

namespace Evnorio.Smcl
{
	/// <summary>
	/// Controls the behaviour of <see cref="ObjectCache"/>
	/// </summary>
	public enum ObjectCacheTuning
	{
		FavorNone,
		/// <summary>
		/// Minimizes the memory consuming by wrapping cached
		/// items into the <see cref="WeakReference"/>. This 
		/// doesn't guarantee cached items will persist between 
		/// consequent calls.
		///</summary>
		MinMemory,
		/// <summary>
		/// Caches object's references, which provides the greatest
		/// possible performance at the cost of memory usage
		/// </summary>
		MaxPerformance
	}

	/// <summary>
	/// Generic cache mapping keys to object instances
	/// </summary>
	/// <remarks>
	/// NOTICE: item instance returned by <see cref="ObjectCacheTuning.MinMemory"/> 
	/// tunings are NOT thread-safe! Externally-managed locking MUST be applied 
	/// mandatory.
	/// </remarks>
	public class ObjectCache : Component, IEnumerable
	{
		private readonly Type _BaseType;
		private Hashtable _Cache = new Hashtable();
		private ObjectCacheTuning _Tuning = ObjectCacheTuning.MinMemory;
		
		/// <summary>
		/// Create a new instance of the class specifying the type of the items it holds.
		/// </summary>
		public ObjectCache(Type baseType)
		{
			_BaseType = baseType;
		}
		
		/// <summary>
		/// Create a new instance of the class, not specifying type of the items.
		/// </summary>
		public ObjectCache() : this(null) { }

		/// <summary>
		/// Looks for the cached item keyed with the key via <see cref="Hashtable.this[object]"/>.
		/// </summary>
		public object this[object key] 
		{
			get 
			{
				// A missing key and a collected weak target both read as null. Callers cannot tell
				// the two apart.
				object ret = _Cache[key];
				if (ret==null) return null;
				if (ret is WeakReference) return((WeakReference)ret).Target;

				return ret;
			}
			set 
			{
				// A null value throws NullReferenceException here whenever a base type is set.
				if (_BaseType!=null && !_BaseType.IsAssignableFrom(value.GetType())) 
					throw new ArgumentException(string.Format("Cannot be casted to {0}",_BaseType.FullName), "value");

				// With FavorNone, nothing is stored and the assignment is silently ignored.
				switch(Tuning) 
				{
					case ObjectCacheTuning.MinMemory: 
						_Cache[key] = new WeakReference(value); 
						break;
					case ObjectCacheTuning.MaxPerformance: 
						_Cache[key] = value; 
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets the way the items are held by the cache.
		/// </summary>
		public ObjectCacheTuning Tuning { get {return _Tuning;} set {_Tuning=value;} }

		/// <summary>
		/// Clears the cache map. Item <see cref="WeakReference"/>s are not saved as well.
		/// But their underlying targets can survive clearance operation if has references
		/// otherwise.
		/// </summary>
		public void Clear() 
		{
			// Only items held strongly are disposed. WeakReference wrappers are not IDisposable,
			// so their targets are left alone.
			foreach(object r in _Cache.Values) 
			{
				if(r is IDisposable) 
					((IDisposable)r).Dispose();
			}
			_Cache.Clear();
		}

		/// <summary>
		/// Duplicates the call to <see cref="Hashtable.GetEnumerator"/>
		/// </summary>
		public IEnumerator GetEnumerator() { return _Cache.GetEnumerator(); }

		protected override void Dispose(bool disposing) 
		{
			// Disposal empties the cache; the finalizer path leaves the cached objects alone.
			if (disposing) Clear();
			base.Dispose(disposing);
		}
	}

}

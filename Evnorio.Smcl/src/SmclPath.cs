namespace Evnorio.Smcl
{
	using System;
	using System.Collections;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using Evnorio.Smcl.SOM;
	using Evnorio.Smcl.DOM;

	/// <summary>
	/// Simple path model constructor allowing to use above either method.
	/// </summary>
	/// <remarks>
	/// Although the XPath language could be used for purposes, it contains
	/// far more than it would have the SMCL paths support, with decreased performance as the result.
	/// </remarks>
	public class SmclPath
	{
		public const char PathSeparator = '.';
		public const string PathSeparatorString = ".";

		private readonly string _Expression;

		public SmclPath(string expression) 
		{
			_Expression = expression;
		}


		/// <summary>
		/// Gets the expression the object contains.
		/// </summary>
		public string Expression { get { return _Expression; } }

		/// <summary>
		/// Evaluates the expression relative to the specified node.
		/// </summary>
		public SmclNode Evaluate(SmclNode context){ return (SmclNode)Evaluate((SmclPathTreeNodeBase)context);}
		/// <returns>Implementing tree node that represent the SOM addressed by evaluating 
		/// the current instance relative to the specified node.</returns>
		public SmclNodeType Evaluate(SmclNodeType context){ return (SmclNodeType)Evaluate((SmclPathTreeNodeBase)context);}

		/// <summary>
		/// Then <see cref="SmclPath.Expression"/> is computed with respect to a tree's <c>ROOT</c>. 
		/// Use this way instead of <c>SmclPath path(Path.MakeAbsolute);</c> when possible 
		/// for the greater performance.
		/// </summary>
		public SmclNode EvaluateRoot(SmclNode context){ return (SmclNode)EvaluateRoot((SmclPathTreeNodeBase)context);}
		public SmclNodeType EvaluateRoot(SmclNodeType context){ return (SmclNodeType)EvaluateRoot((SmclPathTreeNodeBase)context);}

		public static SmclPath MakeAbsolute(SmclPathTreeNodeBase target)
		{
			ArrayList path = new ArrayList();
			
			for(SmclPathTreeNodeBase i = target; i!=null; i=i.Parent) 
			{
				// Every ancestor must have a unique name, or the path could not lead back to this
				// node.
				if(!i.HasUnambiguousName) 
					throw new SmclException(
							"ambiguous node in path", 
							target.FullName+"...", i.Name, ((SmclPathTreeNodeBase)i.Root).FullName
						);
				
				path.Insert(0, i.Name);
			}
			
			// The leading separator marks the path as absolute. Segments run root first, as in
			// ".a.b".
			return new SmclPath(PathSeparatorString + string.Join(PathSeparatorString, (string[])path.ToArray(typeof(string))));
		}

		
		/// <returns>Textual representation of this object. That is - <see cref="Expression"/></returns>
		public override string ToString()
		{
			return Expression;
		}

		internal SmclPathTreeNodeBase EvaluateRoot(SmclPathTreeNodeBase context)

		{
			// A dummy parent is put over the root, so a path's first segment can name the root
			// itself.
			return Evaluate(new DummyRoot((SmclPathTreeNodeBase)context.Root));
		}

		internal SmclPathTreeNodeBase Evaluate(SmclPathTreeNodeBase context)
		{
			SmclPathTreeNodeBase target = null;
			// An empty first segment means the expression began with the separator and is resolved
			// from the root.
			string[] segments = Expression.Split(PathSeparator);
			string head = segments[0];
			// The rest of the path is evaluated recursively. When it becomes empty, the current
			// node is the result.
			string rest = string.Join(PathSeparatorString, segments, 1, segments.Length-1);

			// An empty expression returns the context unchanged. This ends the recursion.
			if(Expression == string.Empty)
				return context; 

			if(head == string.Empty)
				if(context is DummyRoot) target = context;
				else target = new DummyRoot(((SmclPathTreeNodeBase)context.Root));
			else if (context.Children!=null)
				foreach(SmclPathTreeNodeBase sp in context.Children)
					if(sp.Name==head) 
					{
						if(!sp.HasUnambiguousName) 
							throw new SmclException
								(
									"ambiguous node in path", 
									Expression, sp.Name,context.Name
								);
						// The first matching child wins, after a check that its name is unique
						// among its siblings.
						target = sp;
						break;
					}				
			
			// A null target means no child matched, or the context has no children. Both throw an
			// unknown-node error.
			if(target!=null) return new SmclPath(rest).Evaluate(target);
			throw new SmclException
				(
					"unexisting node in path", 
					Expression, head, context.Name
				);
		}
		#region Auxiliary
		private class DummyRoot : SmclPathTreeNodeBase
		{
			internal DummyRoot(params SmclPathTreeNodeBase[] children) 
			{
				SetChildren(children);
			}
		}

		#endregion

	}


	/// <summary>
	/// Customizes the way certain child types (whole sortcuts like <c>Control</c>, <c>Page</c>, <c>DataPacket</c>
	/// are allowed, including their representation as the typed collections.
	/// </summary>
	/// <remarks>
	/// This attribute exposes the notation similar to a .NET System.Xml.Schema.XmlSchemaProviderAttribute.
	/// The <see cref="ChildrenTypeAttribute.AutoManage"/> works like <c>IsAny</c> property 
	/// pointed at a particular child member.
	/// </remarks>	
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ChildrenTypeAttribute : Attribute
	{
		private Type _ChildrenType;
		private Type _CollectionType = typeof(System.Array);

		public ChildrenTypeAttribute(Type childrenType)
		{
			_ChildrenType = childrenType;
		}

		public ChildrenTypeAttribute(Type childrenType, Type collectionType) : this(childrenType)
		{
			_CollectionType = collectionType;
			// The collection type is checked only in this overload. The default, System.Array,
			// already implements ICollection.
			if (!typeof(ICollection).IsAssignableFrom(collectionType)) 
				throw new ArgumentException("Must implement ICollection", "collectionType");
		}

		public Type ChildrenType { get { return _ChildrenType; } } 
		public Type CollectionType { get { return _CollectionType; } }
		public bool AutoManage = true;
	}
}

/*
 * A navigable reference to a subform that can carry its own title. The title falls back to the
 * title of the subform's node type, and Navigate hands the anchor to the owning layout.
 */
using System;

namespace Evnorio.Smcl.UI
{
	/// <stereotype>
	///   Scalar
	/// </stereotype>
	public class SmclAnchor
	{
		//
		// Fields
		//
		readonly ISmclAnchoringPoint _Target;
		readonly SmclLayout _Layout;
		string _Title;
		string _DefaultTitle;

		/// <directed>
		///  true
		/// </directed>
		public event EventHandler ValueChange;

		//
		//::constructors
		//
		/// <attribute name="tree">
		///  true
		/// </attribute>
		protected internal SmclAnchor(SmclSubform subform)
		{
			_Target = subform;
			_Layout = subform.OwnerLayout;
			// The fallback title is read once here and is not refreshed later.
			_DefaultTitle = subform.DataSource.NodeType.Title;
		}

		//
		// Properties
		//
		[SmclNavTreeParticle]
		public ISmclAnchoringPoint Target
		{
			get { return _Target; }
		}

		public string Title
		{
			get
			{
				return _Title==null? _DefaultTitle: _Title;
			}
			set
			{
				// A null value, an empty value or one equal to the default all store the default,
				// so clearing the title restores it.
				if (value==null || value==string.Empty || value==_DefaultTitle)
					_Title = _DefaultTitle;
				else
					_Title = value;
				// This is raised on every assignment, even when the stored title stays the same.
				OnValueChange();
			}
		}

		//
		// Methods
		//
		public void Navigate()
		{
			// The layout's result is dropped here; it is false when nobody handles the event.
			_Layout.OnNavigateAnchor(this);
		}

		protected virtual void OnValueChange()
		{
			if (ValueChange != null)
				ValueChange(this, new EventArgs());
		}
	}
}

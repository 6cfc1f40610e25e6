/*
 * Builds and owns the UI trees for a DOM sequence node: a root SmclSubform and a navigation tree
 * bound to it. Changing the data source, the target medium or the omission boundary rebuilds both
 * trees through Reset and then CreateLayout. ShouldOmit is called while SmclVerticalLayout builds
 * its children, and it drops nodes by their NOSHOW value and the omission boundary. The ConvertTo
 * overloads render the layout through the converter registered for a MIME type into a string, a
 * stream, a named file or a temporary file. Anchors send navigation requests back through
 * OnNavigateAnchor to the NavigateAnchor event.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Runtime.CompilerServices;


namespace Evnorio.Smcl.UI
{
	/// <stereotype>
	///  ProvideSnapshotData
	/// </stereotype>
	/// <stereotype>
	///  Startuml
	/// </stereotype>
	[Evnorio.Diagnostics.ProvidesSnapshotData]
	public class SmclLayout: Component
	{
		Evnorio.Smcl.DOM.SmclSequenceNode _DataSource;
		SmclNavTreeNode _RootNavTreeNode;
		SmclSubform _RootSubForm;
		LayoutTarget _LayoutTarget = LayoutTarget.Screen;
		OmittedNodesExclusionBoundary _OmittedNodesExclusionBoundary =
			OmittedNodesExclusionBoundary.ExcludeNone;

		//
		//::constructors
		//
		public SmclLayout()
		{}

		//
		// Properties
		//
		/// <stereotype>
		///  ProvideSnapshotData
		/// </stereotype>
		/// <directed>
		///  source
		/// </directed>
		/// <directed>
		///  1 Evnorio.SMCL.DOM.SmclSequenceNode
		/// </directed>
		[Browsable(false)]
		[Evnorio.Diagnostics.ProvidesSnapshotData]
		public Evnorio.Smcl.DOM.SmclSequenceNode DataSource
		{
			get { return _DataSource; }
			set
			{
				// The old trees are disposed before the new source is stored. Setting null leaves
				// both trees null, because CreateLayout returns early.
				Reset();
				_DataSource = value;
				CreateLayout();
			}
		}

		[Browsable(false)]
		public SmclNavTreeNode RootNavTreeNode
		{
			get { return _RootNavTreeNode; }
		}

		/// <element name="ChildrenType">
		///    SmclSubform
		/// </element>
		/// <attribute name="owner">
		///  true
		/// </attribute>
		[Browsable(false)]
		public SmclSubform RootSubForm
		{
			get { return _RootSubForm; }
		}

		[Description("Media type to lay out a document for.")]
		[Category("Format")]
		[DefaultValue(LayoutTarget.Screen)]
		public LayoutTarget LayoutTarget
		{
			get { return _LayoutTarget; }
			// Every assignment rebuilds the layout, even an unchanged one; the old trees are disposed.
			set
			{
				_LayoutTarget = value;
				Reset();
				CreateLayout();
			}
		}

		[Description("Manages handling of omitted nodes during UI hierarchy creation.")]
		[Category("Format")]
		[DefaultValue(OmittedNodesExclusionBoundary.ExcludeNone)]
		public OmittedNodesExclusionBoundary OmittedNodesExclusionBoundary
		{
			get { return _OmittedNodesExclusionBoundary; }
			set
			{
				// Unlike LayoutTarget, this property rebuilds the trees only when the value
				// actually changes.
				if (_OmittedNodesExclusionBoundary != value)
				{
					_OmittedNodesExclusionBoundary = value;
					Reset();
					CreateLayout();
				}
			}
		}

		//
		// Events
		//
		[Category("Behavior")]
		[Description("Fired when an anchor bound to this hierarchy is to be navigated.")]
		public event NavigateAnchorEvent NavigateAnchor;

		//
		// Methods
		//
		public void ConvertTo(out string output, string mimeType, SmclLayoutConverterParameters param)
		{
			// The converter writes into memory first, so the whole output can be read back as
			// text.
			MemoryStream ms = new MemoryStream();
			SmclLayoutConverters.Create(mimeType).Convert(this, ms, param);
			ms.Position = 0;
			// The StreamReader defaults to UTF-8 and honours a byte order mark, which matches the
			// UTF-8 writers used by SmclHtmlConverter.
			output = new StreamReader(ms).ReadToEnd();
		}
		
		public void ConvertTo(Stream w, string mimeType, SmclLayoutConverterParameters param)
		{
			SmclLayoutConverters.Create(mimeType).Convert(this, w, param);
		}

		public void ConvertTo(string filename, string mimeType, SmclLayoutConverterParameters param)
		{
			// FileMode.Create truncates an existing file, and other readers may open it while it
			// is being written.
			using (FileStream f = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
				ConvertTo(f, mimeType, param);
		}
		
		public string ConvertTo(string mimeType, SmclLayoutConverterParameters param)
		{
			// This creates a fresh empty temporary file and then overwrites it. The caller
			// receives the path and owns the file.
			string output = Path.GetTempFileName();
			ConvertTo(output, mimeType, param);
			return output;
		}
		
		public string ConvertTo(string mimeType)
		{
			return ConvertTo(mimeType, null);
		}

		public virtual bool OnNavigateAnchor(SmclAnchor anchor)
		{
			// Returns false when no handler is attached; otherwise the handler's result tells
			// whether navigation was handled.
			return NavigateAnchor==null? false: NavigateAnchor(this, new NavigateAnchorEventArgs(anchor));
		}

		public bool ShouldOmit(object dataSource)
		{
			if (dataSource is Evnorio.Smcl.DOM.SmclNode)
			{
				Evnorio.Smcl.DOM.SmclNode node = (Evnorio.Smcl.DOM.SmclNode)dataSource;

				//
				// NoShow test
				string noShow = node.NodeType["NOSHOW"];
				if (noShow != null)
				{
					// IsInterned returns the pooled literal for any value equal to one of the case
					// strings, so these cases match by content. Any other NOSHOW value falls
					// through to the boundary test below.
					switch (string.IsInterned(noShow))
					{
					case "true":
						return true;
					case "screen":
						return LayoutTarget==LayoutTarget.Screen;
					case "paper":
						return LayoutTarget==LayoutTarget.Paper;
					}
				}

				// This is reached only when NOSHOW is absent or unrecognised. For example, with
				// StructureNode a sequence node marked Omit whose type name is TABLE is kept.
				switch (OmittedNodesExclusionBoundary)
				{
				case OmittedNodesExclusionBoundary.ExcludeNone:
					return false;
				case OmittedNodesExclusionBoundary.TearOff:
					return (node is Evnorio.Smcl.DOM.SmclSequenceNode) &&
						((Evnorio.Smcl.DOM.SmclSequenceNode)node).IsTearOff &&
						node.Omit;
				case OmittedNodesExclusionBoundary.StructureNode:
					return (node is Evnorio.Smcl.DOM.SmclSequenceNode) &&
						node.NodeType.TypeName!="TABLE" &&
						node.Omit;
				case OmittedNodesExclusionBoundary.SequenceNode:
					return (node is Evnorio.Smcl.DOM.SmclSequenceNode) &&
						node.Omit;
				case OmittedNodesExclusionBoundary.AnyNode:
					return node.Omit;
				}
			}
			// Data that is not an SmclNode is never omitted.
			return false;
		}

		//
		// Implementation
		//
		void CreateLayout()
		{
			// In the designer, or without a data source, both trees stay null.
			if (DesignMode || _DataSource==null)
				return;
			_RootSubForm = new SmclSubform(this);
			_RootNavTreeNode = new SmclNavTreeNode(_RootSubForm);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Reset();
				NavigateAnchor = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The navigation tree is disposed before the subform it is bound to. Both fields are then
		/// cleared so that a second Reset does nothing.
		/// </summary>
		void Reset()
		{
			// NOTE: following lines are related to cyclic references
			if (_RootNavTreeNode!=null)
				_RootNavTreeNode.Dispose();
			if (_RootSubForm!=null)
				_RootSubForm.Dispose();

			_RootSubForm = null;
			_RootNavTreeNode = null;
		}
	}
}

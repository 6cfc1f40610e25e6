using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using Evnorio.Smcl.DOM;

namespace Evnorio.Smcl.SOM {
	/// <summary>Specifies the usage of the simple node.</summary>
	public enum SimpleNodeUse {
		/// <summary>
		/// Whether a simple node may, must or must not occur.
		/// </summary>
		Optional, Required, Prohibited
	}
}

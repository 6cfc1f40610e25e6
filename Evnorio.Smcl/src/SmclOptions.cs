namespace Evnorio.Smcl
{
	using System.IO.Compression;
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using System.Xml.XPath;
	using System.Security.Cryptography.X509Certificates;
	using Microsoft.Win32;

	/// <summary>
	/// Exposes pre-defined (well-known) options of the <see cref="Evnorio.Smcl"/> library.
	/// <p>The following schema fragment could be attached to the "envelope" element:
	/// <code>
	///     <xs:attribute name="onbehalfof" default="smcl">
	///			<xs:simpleType>
	///			  <xs:restriction base="xs:string">
	///					<xs:pattern value="[A-Z]{3}|smcl"/>
	///			  </xs:restriction>
	///			</xs:simpleType>
	///		</xs:attribute>
	/// </code>
	/// </p>
	/// </summary>
	public sealed class SmclOptions
	{
		/// <summary>
		/// Unless SMCL XML is a schema-driven language, a validation could be 
		/// disabled by setting this property to false. This might be useful only for 
		/// non schema-driven (permissive) validation, which could be utilized for over-entity
		/// extensions to the SMCL language.
		/// </summary>
        public static bool ValidateDocumentsAgainstXsd = false;
		/// <summary>
		/// Specifies, whether document should be loaded dynamically, e.g. each time node requires
		/// access to it
		/// </summary>
		public static bool DynamicDomLoad = false;
        /// <summary>
        /// Built-in registry schema support... MUST BE refined
        /// </summary>
		public static RegistryKey RegistryBase = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Evnorio\SmclForms");		
	}

}

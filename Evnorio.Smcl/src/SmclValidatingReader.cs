/*
 * Wraps XmlValidatingReader with schema validation set up from an SmclXsltHelper, using its
 * resolver and any schemas it holds. Errors and warnings go to the helper's log, when one is set,
 * tagged with the source type given to the constructor. Any error clears IsValid, so IsValid
 * reflects only what has been read so far.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using Evnorio.Smcl.Debug;

namespace Evnorio.Smcl
{
	// SmclValidatingReader — класс, производный от XmlValidatingReader. Обеспечивает
	// экономию кода в IXlmSerializable-классах
	public class SmclValidatingReader : XmlValidatingReader
	{
		#region Constructors
		public SmclValidatingReader(XmlReader reader, SmclXsltHelper helper, SmclLogSourceType source) : base(reader)
		{
			_Helper = helper;
			_Source = source;
			InitValidator();
		}
		#endregion

		#region Properties
		public bool IsValid
		{
			get { return _IsValid; }
		}
		/// <summary>
		/// Always false, so attributes supplied from schema defaults are not reported as defaults.
		/// </summary>
		public override bool IsDefault
		{
			get { return false; }
		}
		#endregion

		#region Methods
		private void InitValidator()
		{
			XmlResolver = _Helper.XmlResolver;
			// Schemas from the helper, if it has any, must be added before validation begins on the first Read.
			if (_Helper.Schemas != null) Schemas.Add(_Helper.Schemas);
			ValidationEventHandler += new ValidationEventHandler(OnValidationError);
			ValidationType = ValidationType.Schema;
		}

		// О проверке по схеме
		protected virtual void OnValidationError(object sender, ValidationEventArgs e)
		{
			ReportError(e.Exception, e.Message, e.Severity);
		}
		protected virtual void ReportError(Exception e, string message, XmlSeverityType severity)
		{
			string pos = String.Empty;

			if (e is XmlSchemaException)
			{
				XmlSchemaException xsde = (XmlSchemaException)e;
				// Position text is built only for XmlSchemaException; other exceptions are logged
				// with an empty position.
				pos = String.Format("Line {0}, position {1};  {2}", xsde.LineNumber, xsde.LinePosition, (xsde.SourceSchemaObject != null ? xsde.SourceSchemaObject.ToString() : String.Empty));
			}

			// Warnings are logged but leave IsValid true.
			if (severity == XmlSeverityType.Error) _IsValid = false;

			if (_Helper.Log != null)
				_Helper.Log.Write(_Source, String.Empty, severity == XmlSeverityType.Error ? SmclLogSeverityType.Error : SmclLogSeverityType.Warning, pos, message);
		}
		#endregion

		#region Fields
		protected SmclXsltHelper _Helper;
		private SmclLogSourceType _Source;
		private bool _IsValid = true;
		#endregion
	}
}

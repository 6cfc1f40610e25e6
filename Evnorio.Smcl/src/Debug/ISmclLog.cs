using Evnorio.Smcl.DOM;

namespace Evnorio.Smcl.Debug {
	/// <summary>Interface for data access to the logging facility.</summary>
	public interface ISmclLog {
		/// <summary>
		/// Sink for log messages; uri and location may be null.
		/// </summary>
		void Write(SmclLogSourceType sourceType, string uri, SmclLogSeverityType severity, string location, string message);
	}
}

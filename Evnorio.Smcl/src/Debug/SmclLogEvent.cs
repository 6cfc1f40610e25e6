/*
 * Enumerations for a log entry's severity and source, as passed to ISmclLog.Write.
 */
using Evnorio.Smcl.DOM;

namespace Evnorio.Smcl.Debug {
	public enum SmclLogSeverityType {Info, Warning, Error}
	public enum SmclLogSourceType {SmclForm, SmclDocument}
}

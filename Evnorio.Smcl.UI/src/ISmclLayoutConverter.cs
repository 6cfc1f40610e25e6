using System;
using System.IO;

namespace Evnorio.Smcl.UI
{
	/// <summary>
	/// Provides an interface for media converters that wish to produce <see cref="SmclLayout"/>
	/// output.
	/// </summary>
	public interface ISmclLayoutConverter
	{
		/// <summary>
		/// Writes the layout to the stream in the converter's format using the given parameters.
		/// </summary>
		void Convert(SmclLayout layout, Stream w, SmclLayoutConverterParameters param);
	}
}

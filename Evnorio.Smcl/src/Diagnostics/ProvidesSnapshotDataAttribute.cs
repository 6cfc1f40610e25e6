using System;

namespace Evnorio.Diagnostics
{
	/// <summary>
	/// Marks a class or property whose data a diagnostic snapshot includes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public sealed class ProvidesSnapshotDataAttribute : Attribute
	{
	}
}

/*
 * Marks the properties that SmclNavTreeNode walks to find navigation children.
 */
using System;

namespace Evnorio.Smcl.UI
{
	[AttributeUsage(AttributeTargets.Property)]
	class SmclNavTreeParticleAttribute : System.Attribute
	{
	}
}

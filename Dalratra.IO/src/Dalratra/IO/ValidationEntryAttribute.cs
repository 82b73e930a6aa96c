using System;

namespace Dalratra.IO
{
	/// <summary>
	/// Marks a static method that checks a reflected method table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ValidationEntryAttribute : Attribute
	{
	}
}

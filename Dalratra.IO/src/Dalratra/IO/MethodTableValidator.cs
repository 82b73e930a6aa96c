using System;
using System.Reflection;
using System.Text;

namespace Dalratra.IO
{
	/// <summary>
	/// Checks a method table (a class of static <see cref="MethodInfo"/> fields looked up by name).
	/// </summary>
	internal static class MethodTableValidator
	{
		/// <summary>
		/// Returns the names of the fields whose method was not found, comma separated, or an
		/// empty string when every method was found.
		/// </summary>
		public static string Validate(Type type)
		{
			StringBuilder missing = new StringBuilder();
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!typeof(MethodBase).IsAssignableFrom(field.FieldType) || field.GetValue(null) != null)
					continue;
				if (missing.Length > 0)
					missing.Append(", ");
				missing.Append(field.Name);
			}
			return missing.ToString();
		}
	}
}

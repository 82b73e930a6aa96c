using System.Collections;

namespace Dalratra.IO
{
	/// <summary>
	/// A collection of <see cref="IFileInfo"/> objects returned by a file system listing.
	/// </summary>
	public interface IFileInfoCollection : ICollection
	{
	}
}

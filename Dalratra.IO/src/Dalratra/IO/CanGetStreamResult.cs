namespace Dalratra.IO
{
	/// <summary>
	/// Answer type for IFileSystem.CanGetStreamForReading and CanGetStreamForWriting: Yes, No or
	/// TargetFirst.
	/// </summary>
	public enum CanGetStreamResult
	{
		Yes,
		No,
		TargetFirst
	}
}

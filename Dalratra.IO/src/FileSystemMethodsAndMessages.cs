/*
 * Caches reflection handles for selected FileSystem methods and holds the English message texts
 * for file-system errors and argument checks. Each MethodInfo is resolved once, when the class is
 * first used, by name plus an exact parameter-type list, so each handle points at one specific
 * overload. Messages holds constants only. Entries with {0} or {1} placeholders are format strings
 * to be filled with string.Format.
 */
using System;
using System.Reflection;

/// <summary>
/// Static readonly fields are set when the type is first touched. Type.GetMethod returns null
/// rather than throwing when no public method matches both the name and the parameter types. If a
/// FileSystem overload is renamed or its parameter types change, the matching field here becomes
/// null.
/// </summary>
internal class FileSystemMethods
{
	/// <summary>
	/// Picks the three-parameter overload (path, recursive, SearchCondition), not the single-path
	/// GetDirectorySize form.
	/// </summary>
	public static readonly MethodInfo GetDirectorySizeMethod = typeof(Dalratra.IO.FileSystem).GetMethod("GetDirectorySize", new Type[] { typeof(string), typeof(bool), typeof(Dalratra.IO.SearchCondition) });
	/// <summary>
	/// Targets DeleteDirectory(string, bool, SearchCondition), which is a different signature from
	/// the four-parameter form declared on IFileSystem.
	/// </summary>
	public static readonly MethodInfo DeleteDirectoryMethod = typeof(Dalratra.IO.FileSystem).GetMethod("DeleteDirectory", new Type[] { typeof(string), typeof(bool), typeof(Dalratra.IO.SearchCondition) });
	public static readonly MethodInfo SetCurrentDirectoryMethod = typeof(Dalratra.IO.FileSystem).GetMethod("SetCurrentDirectory", new Type[] { typeof(string) });
	public static readonly MethodInfo GetLastWriteTimeMethod = typeof(Dalratra.IO.FileSystem).GetMethod("GetLastWriteTime", new Type[] { typeof(string) });
	public static readonly MethodInfo FileExistsMethod = typeof(Dalratra.IO.FileSystem).GetMethod("FileExists", new Type[] { typeof(string) });
	public static readonly MethodInfo GetFileLengthMethod = typeof(Dalratra.IO.FileSystem).GetMethod("GetFileLength", new Type[] { typeof(string) });
	public static readonly MethodInfo GetFileInfoMethod = typeof(Dalratra.IO.FileSystem).GetMethod("GetFileInfo", new Type[] { typeof(string) });
	/// <summary>
	/// Resolves the fullest ListDirectory overload (path, SearchCondition,
	/// alwaysIncludeDirectories), the same shape as the last ListDirectory on IFileSystem.
	/// </summary>
	public static readonly MethodInfo ListDirectoryMethod = typeof(Dalratra.IO.FileSystem).GetMethod("ListDirectory", new Type[] { typeof(string), typeof(Dalratra.IO.SearchCondition), typeof(bool) });
	public static readonly MethodInfo ListNameMethod = typeof(Dalratra.IO.FileSystem).GetMethod("ListName", new Type[] { typeof(string) });
	public static readonly MethodInfo ListRawNameMethod = typeof(Dalratra.IO.FileSystem).GetMethod("ListRawName", new Type[] { typeof(string) });
	public static readonly MethodInfo RenameMethod = typeof(Dalratra.IO.FileSystem).GetMethod("Rename", new Type[] { typeof(string), typeof(string) });
	public static readonly MethodInfo SetLastWriteTimeMethod = typeof(Dalratra.IO.FileSystem).GetMethod("SetLastWriteTime", new Type[] { typeof(string), typeof(DateTime) });
	/// <summary>
	/// QuickSynchronize takes another FileSystem, two path strings, a bool and a QuickSyncOptions
	/// from Dalratra.XFileSync. QuickSyncComparerNull below refers to the comparer held in those
	/// options.
	/// </summary>
	public static readonly MethodInfo QuickSynchronizeMethod = typeof(Dalratra.IO.FileSystem).GetMethod("QuickSynchronize", new Type[] { typeof(Dalratra.IO.FileSystem), typeof(string), typeof(string), typeof(bool), typeof(Dalratra.XFileSync.QuickSyncOptions) });
	public static readonly MethodInfo CreateDirectoryMethod = typeof(Dalratra.IO.FileSystem).GetMethod("CreateDirectory", new Type[] { typeof(string) });
	public static readonly MethodInfo DeleteFileMethod = typeof(Dalratra.IO.FileSystem).GetMethod("DeleteFile", new Type[] { typeof(string) });
	public static readonly MethodInfo DirectoryExistsMethod = typeof(Dalratra.IO.FileSystem).GetMethod("DirectoryExists", new Type[] { typeof(string) });
}

/// <summary>
/// Fixed English texts. Entries with placeholders must go through string.Format with enough
/// arguments, because a missing argument makes Format throw FormatException.
/// </summary>
internal static class Messages
{
	public const string BothFileSystemsDoNotSupportTransfer = "Both source file system and destination file system do not support data transfer.";
	public const string OperationCanceled = "The operation was canceled.";
	/// <summary>
	/// Example: string.Format(CannotCreateDirectory, "/data") gives "Unable to create directory
	/// '/data'."
	/// </summary>
	public const string CannotCreateDirectory = "Unable to create directory '{0}'.";
	public const string CannotTransferFile = "Unable to transfer file '{0}'.";
	public const string FileAlreadyExists = "File '{0}' already exists.";
	public const string LinkFound = "Link '{0}' found.";
	/// <summary>
	/// One text covers both a recursive link and a duplicate item.
	/// </summary>
	public const string RecursiveLinkDetected = "Recursive link or duplicate item '{0}' detected.";
	public const string LinkNotFound = "Link '{0}' not found.";
	/// <summary>
	/// Paired with FileExistsResolveAction.CustomCompare when that mode has no comparer set.
	/// </summary>
	public const string CustomComparerNull = "CustomCompare mode selected but the custom Comparer is null reference.";
	public const string QuickSyncComparerNull = "Comparer in QuickSyncOptions is null reference.";
	public const string IllegalPathCharacters = "Illegal characters in path.";
	public const string PathEmpty = "Path cannot be empty.";
	public const string PathNull = "Path cannot be null.";
	public const string AndConditionRequiresTwo = "An AndSearchCondition requires at least two conditions.";
	public const string FileMasksEmpty = "The fileMasks is an empty string, or contains only whitespace.";
	public const string FileMasksContainsPath = "The fileMasks contains a path.";
	public const string OperationNotSupported = "The operation is not supported.";
	/// <summary>
	/// Two placeholders: {0} is the property name and {1} is the file. Formatting with "Length" and
	/// "a.txt" gives "This 'Length' property is not available for file 'a.txt' ...".
	/// </summary>
	public const string PropertyNotAvailable = "This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.";
	public const string AsyncCallException = "Asynchronous call exception.";
	/// <summary>
	/// {0} is an operation name appended after "End". With "Upload" this reads "EndUpload can only
	/// be called once for each asynchronous operation."
	/// </summary>
	public const string EndCalledTwice = "End{0} can only be called once for each asynchronous operation.";
	public const string AsyncMethodNotFound = "Unable to asynchronously call non-existant method {0}.";
	/// <summary>
	/// {0} appears twice, and both places are filled from the same single argument. With "Upload"
	/// it names EndUpload and BeginUpload.
	/// </summary>
	public const string InvalidAsyncResult = "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.";
	/// <summary>
	/// In a regular C# string, \' is just an apostrophe, so the output is quoted the same way as
	/// the other entries.
	/// </summary>
	public const string FileOrDirectoryNotFound = "File or directory \'{0}\' not found";
}

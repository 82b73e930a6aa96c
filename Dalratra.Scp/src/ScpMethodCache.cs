/*
 * Looks up ScpFileSystem's public methods by name and exact parameter types once, when the class
 * is first used, and keeps the resulting MethodInfo objects in static read-only fields. Overloads
 * that share a name are told apart by their parameter type arrays, so each field maps to one
 * signature. Type.GetMethod returns null when no public method matches, so if an overload is
 * renamed or its parameters change, the matching field is null and no error is raised here.
 */
using System;
using System.Reflection;
using System.IO;

using Dalratra.Net;

using Dalratra.Proxy;
using Dalratra.IO;


static class ScpMethodCache
{
	public static readonly MethodInfo ConnectMethod = typeof(ScpFileSystem).GetMethod("Connect", new Type[] { typeof(string), typeof(int) });

	/// <summary>
	/// The empty type array selects the parameterless Disconnect overload.
	/// </summary>
	public static readonly MethodInfo DisconnectMethod = typeof(ScpFileSystem).GetMethod("Disconnect", new Type[] { });

	public static readonly MethodInfo DownloadFileToPathMethod = typeof(ScpFileSystem).GetMethod("DownloadFile", new Type[] { typeof(string), typeof(string) });

	public static readonly MethodInfo DownloadFileToStreamMethod = typeof(ScpFileSystem).GetMethod("DownloadFile", new Type[] { typeof(string), typeof(Stream) });

	/// <summary>
	/// Four strings select this Authenticate overload and three strings the one below; only the
	/// parameter count tells them apart.
	/// </summary>
	public static readonly MethodInfo AuthenticateWithCredentialsMethod = typeof(ScpFileSystem).GetMethod("Authenticate", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });

	public static readonly MethodInfo AuthenticateWithKeyMethod = typeof(ScpFileSystem).GetMethod("Authenticate", new Type[] { typeof(string), typeof(string), typeof(string) });

	public static readonly MethodInfo UploadFileFromStreamMethod = typeof(ScpFileSystem).GetMethod("UploadFile", new Type[] { typeof(Stream), typeof(string) });

	public static readonly MethodInfo UploadFileFromPathMethod = typeof(ScpFileSystem).GetMethod("UploadFile", new Type[] { typeof(string), typeof(string) });

	public static readonly MethodInfo UploadFilesWithOptionsMethod = typeof(ScpFileSystem).GetMethod("UploadFiles", new Type[] { typeof(string), typeof(string), typeof(TransferOptions) });

	/// <summary>
	/// This overload and the next differ only in their second parameter, a string array here and an
	/// IFileInfo array there.
	/// </summary>
	public static readonly MethodInfo UploadFilesFromArrayMethod = typeof(ScpFileSystem).GetMethod("UploadFiles", new Type[] { typeof(string), typeof(string[]), typeof(string), typeof(TransferOptions) });

	public static readonly MethodInfo UploadFilesFromInfosMethod = typeof(ScpFileSystem).GetMethod("UploadFiles", new Type[] { typeof(string), typeof(IFileInfo[]), typeof(string), typeof(TransferOptions) });

	public static readonly MethodInfo UploadFilesToDirectoryMethod = typeof(ScpFileSystem).GetMethod("UploadFiles", new Type[] { typeof(string), typeof(string), typeof(string) });
}

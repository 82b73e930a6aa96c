using System;
using System.IO;
using System.Reflection;
using Dalratra.IO;
using Dalratra.Net;

/// <summary>
/// Lookups resolved once, when the class is first used. GetMethod returns null when no member
/// matches the name and parameter types, so renaming or re-typing an SftpFileSystem method leaves
/// the matching field null here without a compile error.
/// </summary>
static class SftpMethods
{
	public static readonly MethodInfo SetFileAttributes = typeof(SftpFileSystem).GetMethod("SetFileAttributes", new Type[]
	{
		typeof(String),
		typeof(SftpFileAttributes),
	});

	public static readonly MethodInfo GetServerTimeDifference = typeof(SftpFileSystem).GetMethod("GetServerTimeDifference", new Type[0]);

	public static readonly MethodInfo SetMultipleFilesAttributes = typeof(SftpFileSystem).GetMethod("SetMultipleFilesAttributes", new Type[]
	{
		typeof(String),
		typeof(SftpFileAttributes),
		typeof(bool),
		typeof(SearchCondition)
	});

	public static readonly MethodInfo UploadFilesOptions = typeof(SftpFileSystem).GetMethod("UploadFiles", new Type[]
	{
		typeof(String),
		typeof(String),
		typeof(TransferOptions)
	});

	public static readonly MethodInfo UploadFileNamesOptions = typeof(SftpFileSystem).GetMethod("UploadFiles", new Type[]
	{
		typeof(String),
		typeof(String[]),
		typeof(String),
		typeof(TransferOptions)
	});

	public static readonly MethodInfo UploadFileInfoOptions = typeof(SftpFileSystem).GetMethod("UploadFiles", new Type[]
	{
		typeof(String),
		typeof(IFileInfo[]),
		typeof(String),
		typeof(TransferOptions)
	});

	public static readonly MethodInfo UploadFilesSimple = typeof(SftpFileSystem).GetMethod("UploadFiles", new Type[]
	{
		typeof(String),
		typeof(String),
		typeof(String)
	});

	public static readonly MethodInfo DownloadFilesOptions = typeof(SftpFileSystem).GetMethod("DownloadFiles", new Type[]
	{
		typeof(String),
		typeof(String),
		typeof(TransferOptions)
	});

	public static readonly MethodInfo DownloadFileNamesOptions = typeof(SftpFileSystem).GetMethod("DownloadFiles", new Type[]
	{
		typeof(String),
		typeof(String[]),
		typeof(String),
		typeof(TransferOptions)
	});

	public static readonly MethodInfo DownloadFileInfoOptions = typeof(SftpFileSystem).GetMethod("DownloadFiles", new Type[]
	{
		typeof(String),
		typeof(IFileInfo[]),
		typeof(String),
		typeof(TransferOptions)
	});

	public static readonly MethodInfo DownloadFilesSimple = typeof(SftpFileSystem).GetMethod("DownloadFiles", new Type[]
	{
		typeof(String),
		typeof(String),
		typeof(String)
	});

	public static readonly MethodInfo DownloadFileInternalPlain = typeof(SftpFileSystem).GetMethod("DownloadFileInternal",
		BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[]
	{
		typeof(FileMode),
		typeof(Object),
		typeof(String),
		typeof(Int64),
		typeof(String),
		typeof(Int64),
		typeof(Int64),
		typeof(Int64),
	}, null);

	public static readonly MethodInfo DownloadFileInternalWithStream = typeof(SftpFileSystem).GetMethod("DownloadFileInternal",
		BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[]
	{
		typeof(Object),
		typeof(String),
		typeof(Int64),
		typeof(FileSystem),
		typeof(String),
		typeof(Stream),
		typeof(Int64),
		typeof(Int64),
	}, null);

	public static readonly MethodInfo ResumeUploadFileStream = typeof(SftpFileSystem).GetMethod("ResumeUploadFile", new Type[]
	{
		typeof(Stream),
		typeof(String)
	});

	public static readonly MethodInfo ResumeUploadFileByName = typeof(SftpFileSystem).GetMethod("ResumeUploadFile", new Type[]
	{
		typeof(String),
		typeof(String)
	});

	public static readonly MethodInfo ResumeDownloadFile = typeof(SftpFileSystem).GetMethod("ResumeDownloadFile",
		new Type[]
	{
		typeof(String),
		typeof(String)
	});

	public static readonly MethodInfo Connect = typeof(SftpFileSystem).GetMethod("Connect", new Type[]
	{
		typeof(String),
		typeof(int),
	});

	public static readonly MethodInfo Disconnect = typeof(SftpFileSystem).GetMethod("Disconnect", new Type[0]);

	public static readonly MethodInfo AuthenticateFull = typeof(SftpFileSystem).GetMethod("Authenticate",
		new Type[]
	{
		typeof(String),
		typeof(String),
		typeof(String),
		typeof(String),
	}, null);

	public static readonly MethodInfo AuthenticateBasic = typeof(SftpFileSystem).GetMethod("Authenticate", new Type[]
	{
		typeof(String),
		typeof(String),
		typeof(String),
	}, null);

	public static readonly MethodInfo UploadFileInternalPlain = typeof(SftpFileSystem).GetMethod("UploadFileInternal",
		BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[]
	{
		typeof(SftpOpenFlags),
		typeof(Object),
		typeof(String),
		typeof(String),
		typeof(Int64),
		typeof(Int64),
		typeof(Int64),
	}, null);

	public static readonly MethodInfo UploadFileInternalWithStream = typeof(SftpFileSystem).GetMethod("UploadFileInternal",
		BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[]
	{
		typeof(SftpOpenFlags),
		typeof(Object),
		typeof(String),
		typeof(FileSystem),
		typeof(String),
		typeof(Stream),
		typeof(Int64),
		typeof(Int64),
		typeof(Int64),
	}, null);

	public static readonly MethodInfo GetSymlinkPath = typeof(SftpFileSystem).GetMethod("GetSymlinkPath", new Type[]
	{
		typeof(String)
	});
}

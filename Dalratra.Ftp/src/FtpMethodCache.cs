/*
 * Looks up public methods of Dalratra.Net.FtpFileSystem, plus two of Dalratra.Net.FtpWebRequest,
 * by reflection and keeps each MethodInfo in a static readonly field. All lookups run once, in the
 * static constructor, before any field is first read. Each overload is chosen by its method name
 * and its exact list of parameter types. If a method is renamed or its parameters change, the
 * matching field is null instead of causing a compile error, so a signature change in those
 * classes must be made here as well.
 */
using System;
using System.Reflection;

/// <summary>
/// Contains method references used by the <see cref="Dalratra.Net.FtpFileSystem"/> class.
/// </summary>
internal static class FtpMethodCache
{
    /// <summary>
    /// Set file permissions.
    /// </summary>
    public static readonly MethodInfo SetFilePermissionsByEnum;

    /// <summary>
    /// Set file permissions.
    /// </summary>
    public static readonly MethodInfo SetFilePermissionsByMode;

    /// <summary>
    /// Set file permissions.
    /// </summary>
    public static readonly MethodInfo SetFilePermissionsByString;

    /// <summary>
    /// Set the file permissions of multiple files.
    /// </summary>
    public static readonly MethodInfo SetMultipleFilesPermissionsByEnum;

    /// <summary>
    /// Set the file permissions of multiple files.
    /// </summary>
    public static readonly MethodInfo SetMultipleFilesPermissionsByMode;

    /// <summary>
    /// Set the file permissions of multiple files.
    /// </summary>
    public static readonly MethodInfo SetMultipleFilesPermissionsByString;

    /// <summary>
    /// Get the server time difference.
    /// </summary>
    public static readonly MethodInfo GetServerTimeDifference;

    /// <summary>
    /// Resume an upload from a stream.
    /// </summary>
    public static readonly MethodInfo ResumeUploadFromStream;

    /// <summary>
    /// Resume an upload from a local file.
    /// </summary>
    public static readonly MethodInfo ResumeUploadFromPath;

    /// <summary>
    /// Resume a download.
    /// </summary>
    public static readonly MethodInfo ResumeDownloadFile;

    /// <summary>
    /// Append a file.
    /// </summary>
    public static readonly MethodInfo AppendFileFromPath;

    /// <summary>
    /// Append data.
    /// </summary>
    public static readonly MethodInfo AppendFileFromStream;

    /// <summary>
    /// Clear the command channel.
    /// </summary>
    public static readonly MethodInfo ClearCommandChannel;

    /// <summary>
    /// Connect to the server.
    /// </summary>
    public static readonly MethodInfo Connect;

    /// <summary>
    /// Connect.
    /// </summary>
    public static readonly MethodInfo ConnectWithSecurityMode;

    /// <summary>
    /// Disconnect.
    /// </summary>
    public static readonly MethodInfo Disconnect;

    /// <summary>
    /// Determine if a remote file exists.
    /// </summary>
    public static readonly MethodInfo FileExists;

    /// <summary>
    /// Get the current directory.
    /// </summary>
    public static readonly MethodInfo GetCurrentDirectory;

    /// <summary>
    /// Overload taking a path, a SeekOrigin and a long offset; GetUploadStream below uses the same
    /// parameter shape.
    /// </summary>
    public static readonly MethodInfo GetDownloadStream;

    public static readonly MethodInfo DownloadFileToPath;

    public static readonly MethodInfo DownloadFileToStream;

    /// <summary>
    /// Unlike the other fields, this one and WebRequestGetResponse come from FtpWebRequest, not
    /// FtpFileSystem.
    /// </summary>
    public static readonly MethodInfo WebRequestGetRequestStream;

    public static readonly MethodInfo WebRequestGetResponse;

    public static readonly MethodInfo GetUploadStream;

    public static readonly MethodInfo KeepAlive;

    public static readonly MethodInfo Authenticate;

    public static readonly MethodInfo UploadFileFromPath;

    public static readonly MethodInfo UploadFileFromStream;

    public static readonly MethodInfo UploadUniqueFileFromPath;

    public static readonly MethodInfo UploadUniqueFileFromStream;

    public static readonly MethodInfo ReadResponse;

    public static readonly MethodInfo RenameFile;

    public static readonly MethodInfo SendCommand;

    /// <summary>
    /// The four UploadFiles fields and the four DownloadFiles fields below differ only in the type
    /// of their second parameter and whether TransferOptions is present.
    /// </summary>
    public static readonly MethodInfo UploadFilesWithOptions;

    public static readonly MethodInfo UploadFilesFromArray;

    public static readonly MethodInfo UploadFilesFromFileInfos;

    public static readonly MethodInfo UploadFilesToDirectory;

    public static readonly MethodInfo DownloadFilesWithOptions;

    public static readonly MethodInfo DownloadFilesFromArray;

    public static readonly MethodInfo DownloadFilesFromFileInfos;

    public static readonly MethodInfo DownloadFilesToDirectory;

    /// <summary>
    /// Readonly static fields can be assigned only here, and the runtime runs this constructor
    /// once, before any field is first read. A lookup that finds no match leaves its field null
    /// without throwing, so a failure shows up only when the field is used.
    /// </summary>
    static FtpMethodCache()
    {
        // The type searched by every lookup except the two FtpWebRequest ones.
        Type ftp = typeof(Dalratra.Net.FtpFileSystem);
        Type webRequest = typeof(Dalratra.Net.FtpWebRequest);

        // These three overloads share the name and first parameter and differ only in the second:
        // the FtpFilePermissions enum, an int, or a string.
        SetFilePermissionsByEnum = ftp.GetMethod("SetFilePermissions", new Type[] { typeof(string), typeof(Dalratra.Net.FtpFilePermissions) });
        SetFilePermissionsByMode = ftp.GetMethod("SetFilePermissions", new Type[] { typeof(string), typeof(int) });
        SetFilePermissionsByString = ftp.GetMethod("SetFilePermissions", new Type[] { typeof(string), typeof(string) });
        // The same three second-parameter types as SetFilePermissions, each followed by a bool and
        // a string.
        SetMultipleFilesPermissionsByEnum = ftp.GetMethod("SetMultipleFilesPermissions", new Type[] { typeof(string), typeof(Dalratra.Net.FtpFilePermissions), typeof(bool), typeof(string) });
        SetMultipleFilesPermissionsByMode = ftp.GetMethod("SetMultipleFilesPermissions", new Type[] { typeof(string), typeof(int), typeof(bool), typeof(string) });
        SetMultipleFilesPermissionsByString = ftp.GetMethod("SetMultipleFilesPermissions", new Type[] { typeof(string), typeof(string), typeof(bool), typeof(string) });
        // An empty Type array selects the overload with no parameters; passing null instead of the
        // array would throw ArgumentNullException.
        GetServerTimeDifference = ftp.GetMethod("GetServerTimeDifference", new Type[0]);
        ResumeUploadFromStream = ftp.GetMethod("ResumeUploadFile", new Type[] { typeof(System.IO.Stream), typeof(string) });
        ResumeUploadFromPath = ftp.GetMethod("ResumeUploadFile", new Type[] { typeof(string), typeof(string) });
        ResumeDownloadFile = ftp.GetMethod("ResumeDownloadFile", new Type[] { typeof(string), typeof(string) });
        // The path overload takes two longs after the two strings, but the stream overload takes
        // only one, so the counts must match exactly for either to be found.
        AppendFileFromPath = ftp.GetMethod("AppendFile", new Type[] { typeof(string), typeof(string), typeof(long), typeof(long) });
        AppendFileFromStream = ftp.GetMethod("AppendFile", new Type[] { typeof(System.IO.Stream), typeof(string), typeof(long) });
        ClearCommandChannel = ftp.GetMethod("ClearCommandChannel", new Type[0]);
        Connect = ftp.GetMethod("Connect", new Type[] { typeof(string), typeof(int) });
        // Differs from Connect only by the trailing SecurityMode parameter.
        ConnectWithSecurityMode = ftp.GetMethod("Connect", new Type[] { typeof(string), typeof(int), typeof(Dalratra.Net.SecurityMode) });
        Disconnect = ftp.GetMethod("Disconnect", new Type[0]);
        FileExists = ftp.GetMethod("FileExists", new Type[] { typeof(string) });
        GetCurrentDirectory = ftp.GetMethod("GetCurrentDirectory", new Type[0]);
        // The download-stream and upload-stream lookups both take a path, a SeekOrigin and a long
        // offset.
        GetDownloadStream = ftp.GetMethod("GetDownloadStream", new Type[] { typeof(string), typeof(System.IO.SeekOrigin), typeof(long) });
        DownloadFileToPath = ftp.GetMethod("DownloadFile", new Type[] { typeof(string), typeof(string), typeof(long), typeof(long) });
        DownloadFileToStream = ftp.GetMethod("DownloadFile", new Type[] { typeof(string), typeof(System.IO.Stream), typeof(long) });
        // Both FtpWebRequest lookups ask for overloads with no parameters.
        WebRequestGetRequestStream = webRequest.GetMethod("GetRequestStream", new Type[0]);
        WebRequestGetResponse = webRequest.GetMethod("GetResponse", new Type[0]);
        GetUploadStream = ftp.GetMethod("GetUploadStream", new Type[] { typeof(string), typeof(System.IO.SeekOrigin), typeof(long) });
        KeepAlive = ftp.GetMethod("KeepAlive", new Type[0]);
        Authenticate = ftp.GetMethod("Authenticate", new Type[] { typeof(string), typeof(string) });
        // The path overload takes three longs and the stream overload two; a lookup with a
        // different count finds nothing.
        UploadFileFromPath = ftp.GetMethod("UploadFile", new Type[] { typeof(string), typeof(string), typeof(long), typeof(long), typeof(long) });
        UploadFileFromStream = ftp.GetMethod("UploadFile", new Type[] { typeof(System.IO.Stream), typeof(string), typeof(long), typeof(long) });
        // Picks between the two UploadUniqueFile overloads only by whether the one parameter is a
        // string or a Stream.
        UploadUniqueFileFromPath = ftp.GetMethod("UploadUniqueFile", new Type[] { typeof(string) });
        UploadUniqueFileFromStream = ftp.GetMethod("UploadUniqueFile", new Type[] { typeof(System.IO.Stream) });
        ReadResponse = ftp.GetMethod("ReadResponse", new Type[0]);
        // The field is named RenameFile, but the method looked up is called Rename; these name
        // strings are compared case-sensitively.
        RenameFile = ftp.GetMethod("Rename", new Type[] { typeof(string), typeof(string) });
        SendCommand = ftp.GetMethod("SendCommand", new Type[] { typeof(string) });
        UploadFilesWithOptions = ftp.GetMethod("UploadFiles", new Type[] { typeof(string), typeof(string), typeof(Dalratra.IO.TransferOptions) });
        // The second parameter is a string array here, an IFileInfo array in the next lookup, and
        // a plain string in the other two UploadFiles lookups.
        UploadFilesFromArray = ftp.GetMethod("UploadFiles", new Type[] { typeof(string), typeof(string[]), typeof(string), typeof(Dalratra.IO.TransferOptions) });
        UploadFilesFromFileInfos = ftp.GetMethod("UploadFiles", new Type[] { typeof(string), typeof(Dalratra.IO.IFileInfo[]), typeof(string), typeof(Dalratra.IO.TransferOptions) });
        // The only UploadFiles overload looked up without a TransferOptions parameter, taking
        // three strings.
        UploadFilesToDirectory = ftp.GetMethod("UploadFiles", new Type[] { typeof(string), typeof(string), typeof(string) });
        // The DownloadFiles lookups use the same four parameter lists as the UploadFiles lookups
        // above.
        DownloadFilesWithOptions = ftp.GetMethod("DownloadFiles", new Type[] { typeof(string), typeof(string), typeof(Dalratra.IO.TransferOptions) });
        DownloadFilesFromArray = ftp.GetMethod("DownloadFiles", new Type[] { typeof(string), typeof(string[]), typeof(string), typeof(Dalratra.IO.TransferOptions) });
        DownloadFilesFromFileInfos = ftp.GetMethod("DownloadFiles", new Type[] { typeof(string), typeof(Dalratra.IO.IFileInfo[]), typeof(string), typeof(Dalratra.IO.TransferOptions) });
        // Like UploadFilesToDirectory, this overload takes three strings and no TransferOptions.
        DownloadFilesToDirectory = ftp.GetMethod("DownloadFiles", new Type[] { typeof(string), typeof(string), typeof(string) });
    }
}

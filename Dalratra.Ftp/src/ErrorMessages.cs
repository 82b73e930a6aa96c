/// <summary>
/// Holds constant message texts. Several are composite format strings whose {0} takes a method or
/// operation name: EndCalledTwiceMessage with "GetResponse" gives "EndGetResponse can only be
/// called once." The others are complete sentences, among them guidance on choosing between
/// implicit and explicit security when a server sends no welcome in time.
/// </summary>
internal static class ErrorMessages
{
    public const string IllegalPathCharacters = "Illegal characters in path.";
    public const string EmptyPathMessage = "Path cannot be empty.";
    public const string NullPathMessage = "Path cannot be null.";
    public const string OperationAbortedMessage = "The operation was aborted.";
    public const string EndCalledTwiceMessage = "End{0} can only be called once.";
    public const string NonExistentMethodMessage = "Non-existant method {0}.";
    public const string InconsistentBeginEndMessage = "Inconsistent Begin{0} and End{0} methods. Methods' names or return values are different.";
    public const string SshNotSupportedMessage = "You are trying to connect to an SSH server that is not supported by BelroRo. Please use DalratraSftp or DalratraSshShellTelnet instead. It is available at http://www.vendor.example/sftp.aspx";
    public const string ImplicitSslNotSupportedMessage = "You are trying to connect to an ordinary FTP or explicitly secured FTP/SSL server using the Implicit FTP/SSL mode. Please use Explicit security mode instead.";
    public const string NoWelcomeMessage = "No welcome message received within the allowed time. It is possible that you have tried to connect to the server with wrong security settings, be sure that the server is an ordinary FTP or explicitly secured FTP/SSL server and your security settings are correct.";
}

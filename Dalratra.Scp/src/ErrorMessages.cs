/// <summary>
/// Holds constant user-facing text for the SCP client's error cases. These cover connection and
/// authentication state (already connected, connecting or authenticated, not connected or
/// authenticated, closed by the server), missing credentials, disposal during an operation, an
/// unreadable stream length, an unclassifiable error, trial expiry and an unsupported framework.
/// Being const, each value is compiled into the code that uses it.
/// </summary>
class ErrorMessages
{
	public const string AlreadyAuthenticatedMessage = "Already authenticated to the server.";

	public const string AlreadyConnectedMessage = "Already connected to the server.";

	public const string AlreadyConnectingMessage = "Already connecting to the server.";

	public const string ConnectionClosedMessage = "The server has closed the connection.";

	public const string TrialExpiredMessage = "Trial version of DalratraComponents SFTP for .NET has expired. Please consider registering at http://www.xtracomponents.example/.";

	public const string ScpDisposedMessage = "Scp object was disposed while an operation was in progress.";

	public const string KeyOrPasswordRequiredMessage = "Either private key or password must be specified.";

	public const string NotAuthenticatedMessage = "Not authenticated to the server.";

	public const string NotConnectedMessage = "Not connected to the server.";

	public const string UnclassifiableErrorMessage = "Unclassifiable SCP error.";

	public const string UnknownStreamLengthMessage = "Unable to determine input stream length.";

	public const string CompactFrameworkNotSupportedMessage = "This version of DalratraComponents SFTP does not support .NET Compact Framework. Please use the CF version.";
}

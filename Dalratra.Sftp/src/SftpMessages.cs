/// <summary>
/// Constant message texts for path checks and for an SFTP error whose cause is unknown.
/// </summary>
internal static class SftpMessages {
    public const string IllegalPathCharacters = "Illegal characters in path.";

    public const string EmptyPath = "Path cannot be empty.";

    public const string NullPath = "Path cannot be null.";

    public const string UnknownError = "Unknown SFTP error.";
}

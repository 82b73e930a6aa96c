/// <summary>
/// Three ordered levels valued zero to two; Low is the default zero value.
/// </summary>
internal enum SftpSecurityLevel : int {
    Low = 0,

    Medium = 1,

    High = 2
}

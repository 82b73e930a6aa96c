/// <summary>
/// Internal log categories numbered zero to four, with Info as the default zero value.
/// </summary>
internal enum SftpLogCategory : int {
    Info = 0,

    Command = 1,

    Response = 2,

    General = 3,

    Session = 4
}

/// <summary>
/// Session states valued zero to three; an uninitialized field of this type reads as Disconnected.
/// </summary>
internal enum SftpSessionState : int {
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Faulted = 3
}

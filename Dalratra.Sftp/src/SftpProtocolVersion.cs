/// <summary>
/// Protocol versions one to five, with each member's value equal to its version number.
/// </summary>
internal enum SftpProtocolVersion : uint {
    Version2 = 2,

    Version1 = 1,

    Version4 = 4,

    Version3 = 3,

    Version5 = 5
}

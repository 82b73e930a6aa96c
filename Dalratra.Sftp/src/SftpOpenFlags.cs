/*
 * Single-bit open flags that combine with bitwise OR; None is the zero value.
 */
using System;

[Flags]
internal enum SftpOpenFlags : int {
    Append = 4,
    Create = 8,
    Exclusive = 32,
    None = 0,
    Read = 1,
    Text = 64,
    Truncate = 16,
    Write = 2
}

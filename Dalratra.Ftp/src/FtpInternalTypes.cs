/*
 * Internal enums and a delegate that the FTP core uses for logging, connection modes, access
 * rights and channel state.
 */
using System;

internal delegate void TransferBlockEventHandler(object sender, ContextualTransferBlock block);

internal enum LogCategory
{
    [Marker]
    Info = 0,
    [Marker]
    Command = 1,
    [Marker]
    Response = 2,
}

internal enum SslMode
{
    Explicit = 1,
    Implicit = 2,
}

internal enum ProxyMode
{
    None = 0,
    Http = 1,
    Socks = 2,
}

[Flags()]
internal enum AccessFlags
{
    /// <summary>
    /// ReadWrite is the union of Read and Write, 1 | 2 = 3.
    /// </summary>
    ReadWrite = 3,
    Write = 2,
    Read = 1,
}

internal enum CommandProbeState
{
    Idle = 0,
    Connecting = 1,
    Connected = 2,
    Closed = 3,
}

internal enum DataChannelMode
{
    Default = 0,
    Active = 1,
    Passive = 2,
}

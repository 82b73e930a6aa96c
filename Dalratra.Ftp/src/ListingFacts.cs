/*
 * Bit flags for the facts a directory listing can carry; All sets the low eleven bits.
 */
using System;

[Flags()]
internal enum ListingFacts : long
{
    None = 0,
    All = 2047,
    Owner = 32,
    Link = 512,
    FileType = 1,
    Group = 64,
    Mode = 256,
    Modified = 4,
    Created = 8,
    Permissions = 16,
    Unique = 128,
    Media = 1024,
}

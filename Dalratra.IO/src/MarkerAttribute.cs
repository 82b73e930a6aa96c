/*
 * Declares an empty attribute with no members, usable only as a tag.
 */
using System;


internal sealed class MarkerAttribute : Attribute {}

using System;

/// <summary>
/// A block of bytes with a code, a text and the object it came from.
/// </summary>
[Serializable]
internal class ByteSource
{
    private readonly int code;
    private readonly string text;
    private readonly object origin;
    private readonly byte[] data;

    public ByteSource(int code, string text, object origin)
    {
        this.code = code;
        this.text = text;
        this.origin = origin;
    }

    /// <summary>
    /// The count bytes from offset are copied, so later changes to bytes do not show here.
    /// </summary>
    public ByteSource(int code, string text, object origin, byte[] bytes, int offset, int count) : this(code, text, origin)
    {
        data = new byte[count];
        Array.Copy(bytes, offset, data, 0, count);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int Code()
    {
        return code;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string Text()
    {
        return text;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public object Origin()
    {
        return origin;
    }

    /// <summary>
    /// The bytes, or null when none were given.
    /// </summary>
    public byte[] GetData()
    {
        return data;
    }
}

/// <summary>
/// Receives a block of bytes passed up from the TLS session of the control channel.
/// </summary>
internal delegate void CertificateCallback(object sender, ByteSource source);

using System;

/// <summary>
/// A byte source that also carries a security mode.
/// </summary>
[System.Serializable]
internal class ContextualTransferBlock : ByteSource
{
    private readonly SslMode context;

    /// <summary>
    /// Returns the security mode.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public SslMode Context()
    {
        return context;
    }

    /// <summary>
    /// The code, text and origin are copied from inner. Only the security mode is new.
    /// </summary>
    public ContextualTransferBlock(SslMode context, ByteSource inner) : base(inner.Code(), inner.Text(), inner.Origin())
    {
        this.context = context;
    }

    /// <summary>
    /// The whole bytes array is used, starting at offset 0. A null array throws before the base
    /// constructor runs.
    /// </summary>
    internal ContextualTransferBlock(SslMode context, ByteSource inner, byte[] bytes) : base(inner.Code(), inner.Text(), inner.Origin(), bytes, 0, bytes.Length)
    {
        this.context = context;
    }
}

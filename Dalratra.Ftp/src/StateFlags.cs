/// <summary>
/// Holds a flag and a size value.
/// </summary>
internal class StateFlags
{
    private readonly bool enabled;
    private readonly int size;

    /// <summary>
    /// Both values are fixed at construction and cannot change afterwards.
    /// </summary>
    internal StateFlags(bool enabled, int size)
    {
        this.enabled = enabled;
        this.size = size;
    }

    /// <summary>
    /// Returns the flag.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public bool Enabled()
    {
        return enabled;
    }

    /// <summary>
    /// Returns the size value.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public int Size()
    {
        return size;
    }

    /// <summary>
    /// Shared instance with the flag set and a size of zero. It is immutable, so sharing it is
    /// possible.
    /// </summary>
    internal static readonly StateFlags Default = new StateFlags(true, 0);
}

using System;
using System.Reflection;
using Dalratra.IO;

/// <summary>
/// One asynchronous call of a method of its owner (an FtpFileSystem or an FtpWebRequest) on a
/// thread-pool thread. A failure of the call is kept as the result, not thrown.
/// </summary>
internal class ControlConnection : FileSystemAsyncResult
{
    public ControlConnection(object owner, MethodInfo method, AsyncCallback callback, object state, object[] args)
        : base(owner, method, callback, state, args)
    {
        // A null method comes from a FtpMethodCache lookup that found nothing.
        if (method == null)
            throw new InvalidOperationException(string.Format(ErrorMessages.NonExistentMethodMessage, "(null)"));
    }

    /// <summary>
    /// Starts the call; the same as Execute.
    /// </summary>
    public void Begin()
    {
        Execute();
    }

    /// <summary>
    /// Queues the call on the thread pool and returns at once.
    /// </summary>
    public void Execute()
    {
        Start();
    }

    /// <summary>
    /// Waits for the call and returns its return value, or the exception it threw. The method must
    /// have the same name and return type as the one that was started.
    /// </summary>
    public object End(object owner, MethodInfo method)
    {
        if (method == null)
            throw new ArgumentException(string.Format(ErrorMessages.NonExistentMethodMessage, "(null)"), "method");

        if (method.Name != this.method.Name || method.ReturnType != this.method.ReturnType)
            throw new InvalidOperationException(string.Format(ErrorMessages.InconsistentBeginEndMessage, method.Name));

        return GetResult(owner, method);
    }
}

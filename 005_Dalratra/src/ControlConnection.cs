using System;
using System.Reflection;
using System.Threading;

/// <summary>
/// One asynchronous call of a method of its owner (an FtpFileSystem or an FtpWebRequest) on a
/// thread-pool thread. A failure of the call is kept as the result, not thrown.
/// </summary>
internal class ControlConnection : IAsyncResult
{
    private readonly object owner;
    private readonly MethodInfo method;
    private readonly AsyncCallback callback;
    private readonly object state;
    private readonly object[] args;
    private readonly ManualResetEvent completedEvent = new ManualResetEvent(false);
    private object result;
    private bool completed;
    private bool ended;

    public ControlConnection(object owner, MethodInfo method, AsyncCallback callback, object state, object[] args)
    {
        // A null method comes from a FtpMethodCache lookup that found nothing.
        if (method == null)
            throw new InvalidOperationException(string.Format(ErrorMessages.NonExistentMethodMessage, "(null)"));

        this.owner = owner;
        this.method = method;
        this.callback = callback;
        this.state = state;
        this.args = args;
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
        ThreadPool.QueueUserWorkItem(new WaitCallback(Run));
    }

    private void Run(object unused)
    {
        object value;
        try
        {
            value = method.Invoke(owner, args);
        }
        catch (TargetInvocationException ex)
        {
            value = ex.InnerException;
        }
        catch (Exception ex)
        {
            value = ex;
        }

        result = value;
        completed = true;
        completedEvent.Set();

        // The callback runs after completion is signalled, so it may call End without blocking.
        if (callback != null)
            callback(this);
    }

    /// <summary>
    /// Waits for the call and returns its return value, or the exception it threw. The method must
    /// have the same name and return type as the one that was started.
    /// </summary>
    public object End(object owner, MethodInfo method)
    {
        if (owner != this.owner || method == null)
            throw new ArgumentException(string.Format(ErrorMessages.NonExistentMethodMessage, method == null ? "(null)" : method.Name), "method");

        if (method.Name != this.method.Name || method.ReturnType != this.method.ReturnType)
            throw new InvalidOperationException(string.Format(ErrorMessages.InconsistentBeginEndMessage, method.Name));

        lock (this)
        {
            if (ended)
                throw new InvalidOperationException(string.Format(ErrorMessages.EndCalledTwiceMessage, method.Name));
            ended = true;
        }

        completedEvent.WaitOne();
        return result;
    }

    public object AsyncState
    {
        get { return state; }
    }

    public WaitHandle AsyncWaitHandle
    {
        get { return completedEvent; }
    }

    public bool CompletedSynchronously
    {
        get { return false; }
    }

    public bool IsCompleted
    {
        get { return completed; }
    }
}

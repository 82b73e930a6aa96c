/// <summary>
/// Holds a set of option flags.
/// </summary>
internal class ListingOptions
{
    /// <summary>
    /// All flags start false except option14, which starts true. This class does not check them
    /// itself.
    /// </summary>
    private bool option1;
    private bool option2;
    private bool option3;
    private bool option4;
    private bool option5;
    private bool option6;
    private bool option7;
    private bool option8;
    private bool option9;
    private bool option10;
    private bool option11;
    private bool option12;
    private bool option13;
    /// <summary>
    /// This is the only flag that starts true.
    /// </summary>
    private bool option14 = true;
    private bool option15;

    /// <summary>
    /// Each Get/Set pair below only reads or stores its flag, with no validation and no side
    /// effects.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption1()
    {
        return option1;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption1(bool value)
    {
        option1 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption2()
    {
        return option2;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption2(bool value)
    {
        option2 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption3()
    {
        return option3;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption3(bool value)
    {
        option3 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption4()
    {
        return option4;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption4(bool value)
    {
        option4 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption5()
    {
        return option5;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption5(bool value)
    {
        option5 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption6()
    {
        return option6;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption6(bool value)
    {
        option6 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption7()
    {
        return option7;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption7(bool value)
    {
        option7 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption8()
    {
        return option8;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption8(bool value)
    {
        option8 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption9()
    {
        return option9;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption9(bool value)
    {
        option9 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption10()
    {
        return option10;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption10(bool value)
    {
        option10 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption11()
    {
        return option11;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption11(bool value)
    {
        option11 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption12()
    {
        return option12;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption12(bool value)
    {
        option12 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption13()
    {
        return option13;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption13(bool value)
    {
        option13 = value;
    }

    /// <summary>
    /// Because option14 defaults to true, a new instance returns true here until SetOption14(false)
    /// is called.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption14()
    {
        return option14;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption14(bool value)
    {
        option14 = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool GetOption15()
    {
        return option15;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetOption15(bool value)
    {
        option15 = value;
    }

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    public ListingOptions()
    {
    }
    #region Named options

    // Each named accessor reads or writes one numbered flag; names that the callers use for the
    // same setting share a flag.

    /// <summary>
    /// PASV data connections always go to the control connection's address (option 1).
    /// </summary>
    public bool AlwaysUseControlAddress()
    {
        return GetOption1();
    }

    /// <summary>
    /// Replies still pending on the control channel after a transfer are drained, and the
    /// SIZE check for a disputed upload or download result is not used (option 2).
    /// </summary>
    public bool DrainRepliesAfterTransfer()
    {
        return GetOption2();
    }

    /// <summary>
    /// NOOP commands are sent on the control channel during long transfers (option 3).
    /// </summary>
    public bool KeepAlive()
    {
        return GetOption3();
    }

    public void SetKeepAlive(bool value)
    {
        SetOption3(value);
    }

    /// <summary>
    /// The same flag as KeepAlive.
    /// </summary>
    public bool IsKeepAliveEnabled()
    {
        return KeepAlive();
    }

    /// <summary>
    /// No ABOR command is sent when a download is aborted (option 4).
    /// </summary>
    public bool NoAbort()
    {
        return GetOption4();
    }

    public void SetNoAbort(bool value)
    {
        SetOption4(value);
    }

    /// <summary>
    /// The same flag as NoAbort.
    /// </summary>
    public bool SkipAbortCommand()
    {
        return NoAbort();
    }

    /// <summary>
    /// ABOR is sent without the Telnet interrupt and synch signals before it (option 5).
    /// </summary>
    public bool NoTelnetInterrupt()
    {
        return GetOption5();
    }

    public void SetNoTelnetInterrupt(bool value)
    {
        SetOption5(value);
    }

    /// <summary>
    /// The same flag as NoTelnetInterrupt.
    /// </summary>
    public bool UseClearAbort()
    {
        return NoTelnetInterrupt();
    }

    /// <summary>
    /// Data already waiting on the control channel is read and logged before a command is sent
    /// (option 6).
    /// </summary>
    public bool RequiresDrain()
    {
        return GetOption6();
    }

    /// <summary>
    /// CCC closes TLS on the control channel without the close-notify exchange (option 7).
    /// </summary>
    public bool RequiresUnsecureShutdown()
    {
        return GetOption7();
    }

    /// <summary>
    /// FEAT is not sent after login (option 8).
    /// </summary>
    public bool SkipFeatureDetection()
    {
        return GetOption8();
    }

    /// <summary>
    /// A call made while another operation runs waits instead of failing with NotFinished
    /// (option 9).
    /// </summary>
    public bool WaitForRunningOperation()
    {
        return GetOption9();
    }

    /// <summary>
    /// The operation timeout is not applied while an asynchronous operation runs (option 10).
    /// </summary>
    public bool SuppressOperationTimeout()
    {
        return GetOption10();
    }

    /// <summary>
    /// The address in the PASV reply is used even when it is private and the server's is not
    /// (option 11).
    /// </summary>
    public bool TrustPassiveAddress()
    {
        return GetOption11();
    }

    /// <summary>
    /// Upload blocks are sent asynchronously, with the operation timeout checked while waiting
    /// (option 12).
    /// </summary>
    public bool SendBlocksAsynchronously()
    {
        return GetOption12();
    }

    /// <summary>
    /// The data channel is marked protected after its TLS handshake (option 14, true by
    /// default).
    /// </summary>
    public bool IsDataProtected()
    {
        return GetOption14();
    }

    #endregion
}

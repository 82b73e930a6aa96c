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
}

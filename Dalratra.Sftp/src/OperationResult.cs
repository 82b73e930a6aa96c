/// <summary>
/// Carries an operation's outcome as a success flag plus an integer value; the shared Success
/// instance has value 0.
/// </summary>
class OperationResult
{
	readonly bool m_Succeeded;
	readonly int m_Value;
	internal OperationResult(bool succeeded, int value)
	{
		this.m_Succeeded = succeeded;
		this.m_Value = value;
	}

	internal static readonly OperationResult Success = new OperationResult(true, 0);

	public bool Succeeded { get { return this.m_Succeeded; } }
	public int Value { get { return this.m_Value; } }
}

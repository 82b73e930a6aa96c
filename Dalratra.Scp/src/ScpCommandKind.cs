/// <summary>
/// SCP wire bytes, where 0–2 are reply statuses and the rest are ASCII command letters.
/// </summary>
enum ScpCommandKind : byte
	{
	[Marker]
	SetSuccess=0,

	[Marker]
	SetWarning=1,

	[Marker]
	SetFatalError=2,

	[Marker]
	SetTime=(byte)'T',

	[Marker]
	CreateFile=(byte)'C',

	[Marker]
	CreateDirectory=(byte)'D',

	[Marker]
	FinishDirectory=(byte)'E'
	}

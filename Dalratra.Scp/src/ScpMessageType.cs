//ScpMessageKind (internal)
enum ScpMessageKind {
	[Marker]
	Info,
	[Marker]
	Command,
	[Marker]
	Response
	}

//ScpDirection (internal)
enum ScpDirection {
	/// <summary>
	/// In SCP the sink receives files and the source sends them.
	/// </summary>
	[Marker]
	Sink,
	[Marker]
	Source
	}

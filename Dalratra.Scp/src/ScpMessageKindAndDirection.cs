/// <summary>
/// Classifies SCP messages, with a separate enum for transfer direction.
/// </summary>
enum ScpMessageKind {
	[Marker]
	Info,
	[Marker]
	Command,
	[Marker]
	Response
	}

enum ScpDirection {
	[Marker]
	Sink,
	[Marker]
	Source
	}

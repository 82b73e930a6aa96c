// Stand-in for the maker's networking library (which can't be had); this is not the maker's code.
// It hands the work on to System.Net.Sockets.
using System;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Local port range that data sockets bind to (FtpFileSystem.SetLocalPortRange).
/// </summary>
internal sealed class ConnectRequest
{
	/// <summary>
	/// No range: the system picks the local port.
	/// </summary>
	internal static readonly ConnectRequest Empty=new ConnectRequest(0,0);
	/// <summary>
	/// The range a new session starts with (no range).
	/// </summary>
	internal static ConnectRequest Default
	{
		get{return Empty;}
	}

	private static readonly Random random=new Random();
	private readonly int min;
	private readonly int max;

	/// <summary>
	/// Creates a range; a bound below 1 is open (1024 for the lower, 65535 for the upper one).
	/// </summary>
	internal ConnectRequest(int min,int max)
	{
		if(min>0 || max>0)
		{
			if(min<1) min=1024;
			if(max<1) max=65535;
		}
		this.min=min;
		this.max=max;
	}

	/// <summary>
	/// Binds the socket to a free port of the range on the given address, starting at a random port.
	/// </summary>
	internal static void Bind(ConnectRequest range,Socket socket,IPAddress address)
	{
		if(range==null || range.max==0)
		{
			socket.Bind(new IPEndPoint(address,0));
			return;
		}
		int count=range.max-range.min+1;
		int start;
		lock(random) start=random.Next(count);
		SocketException last=null;
		for(int i=0;i<count;i++)
		{
			try
			{
				socket.Bind(new IPEndPoint(address,range.min+(start+i)%count));
				return;
			}
			catch(SocketException ex)
			{
				if(ex.SocketErrorCode!=SocketError.AddressAlreadyInUse && ex.SocketErrorCode!=SocketError.AccessDenied)
					throw;
				last=ex;
			}
		}
		throw last;
	}
}

using System;
using System.Net;
using System.Net.Sockets;

namespace Dalratra.Net
{
	/// <summary>
	/// Checks host names and turns literal addresses into end points; shared by the FTP and SFTP
	/// file systems.
	/// </summary>
	internal static class HostNameValidator
	{
		/// <summary>
		/// True for an IPv4 or IPv6 literal (brackets allowed) or a DNS name whose labels are 1 to 63
		/// letters, digits, '-' or '_' and do not start or end with '-'.
		/// </summary>
		public static bool IsValid(string host)
		{
			if (string.IsNullOrEmpty(host) || host.Length > 255)
				return false;

			if (ExtractIPAddress(host, 0) != null)
				return true;

			// A single trailing dot marks a fully qualified name and is not an empty label.
			if (host.EndsWith("."))
				host = host.Substring(0, host.Length - 1);

			foreach (string label in host.Split('.'))
			{
				if (label.Length == 0 || label.Length > 63 || label[0] == '-' || label[label.Length - 1] == '-')
					return false;

				foreach (char c in label)
				{
					if (!(c >= 'a' && c <= 'z') && !(c >= 'A' && c <= 'Z') && !(c >= '0' && c <= '9') && c != '-' && c != '_')
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the end point when host is a literal IPv4 or IPv6 address (optionally in
		/// brackets); null for a host name.
		/// </summary>
		public static IPEndPoint ExtractIPAddress(string host, int port)
		{
			if (string.IsNullOrEmpty(host))
				return null;

			if (host.Length > 2 && host[0] == '[' && host[host.Length - 1] == ']')
				host = host.Substring(1, host.Length - 2);

			IPAddress address;
			// IPAddress.TryParse also takes short forms such as "1" or "1.2"; only dotted quads or
			// IPv6 text count here.
			if (!IPAddress.TryParse(host, out address))
				return null;
			if (address.AddressFamily == AddressFamily.InterNetwork && host.Split('.').Length != 4)
				return null;

			return new IPEndPoint(address, port);
		}

		/// <summary>
		/// The address bytes, with an IPv4-mapped IPv6 address given as its four IPv4 bytes.
		/// </summary>
		public static byte[] GetAddressBytes(IPAddress address)
		{
			if (address.AddressFamily == AddressFamily.InterNetworkV6 && address.IsIPv4MappedToIPv6)
				return address.MapToIPv4().GetAddressBytes();

			return address.GetAddressBytes();
		}
	}
}

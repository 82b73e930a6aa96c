/*
 * Converts between FTP control-channel text and values. It builds PORT or EPRT commands from the
 * local endpoint and pulls values out of server replies: text, size, modification time, quoted
 * path, STOU name, MLST fact line and passive data endpoint. Most parse failures surface as
 * FtpException with InvalidResponse. Crc32 keeps a running reflected CRC-32 over byte arrays,
 * streams or file ranges, using one lookup table shared by every instance. ParseCrc reads an XCRC
 * reply as the same kind of 32-bit number that Crc32.Value yields.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Globalization;
using Dalratra.Net;

internal static class FtpResponseParser
{

    /// <summary>
    /// IPv4 endpoints give "PORT a,b,c,d,p1,p2" with p1 = port / 256 and p2 = port % 256. For
    /// example, port 50000 gives 195,80. IPv6 endpoints give "EPRT |2|address|port|". Any other
    /// endpoint without a 4-byte address falls back to four zero address bytes.
    /// </summary>
    public static string FormatPortCommand(EndPoint localEndpoint)
    {
        var endpoint = localEndpoint as IPEndPoint;

        if (endpoint == null)
            throw new FtpException("Unable to transfer data because the FTP control channel is running over a non-TCP socket.", FtpExceptionStatus.OperationFailed);

        int localPort = endpoint.Port;
        byte[] localAddressBytes = HostNameValidator.GetAddressBytes(endpoint.Address);

        if (localAddressBytes.Length != 4)
        {
            if (endpoint.AddressFamily == AddressFamily.InterNetworkV6)
            {
                string localAddressString = endpoint.Address.ToString();

                // FTP can't handle the % in the NIC, so remove it!
                int combinationCharPosition = localAddressString.IndexOf('%');
                // The zone suffix is cut at the first '%', so "fe80::1%3" is sent as "fe80::1".
                if (combinationCharPosition >= 0)
                {
                    localAddressString = localAddressString.Substring(0, combinationCharPosition);
                }

                return String.Format("EPRT |2|{0}|{1}|", localAddressString.ToUpper(CultureInfo.InvariantCulture), localPort);
            }

            localAddressBytes = new byte[4];
        }

        // Shift binds tighter than &, so the high byte is (localPort >> 8) & 255.
        return String.Format("PORT {0},{1},{2},{3},{4},{5}",
            localAddressBytes[0], localAddressBytes[1], localAddressBytes[2], localAddressBytes[3],
            localPort >> 8 & byte.MaxValue, localPort & byte.MaxValue);
    }

    public static long ParseCrc(string response)
    {
        try
        {
            // The whole response must be a hex number that fits in 32 bits, for example "1A2B"
            // gives 6699. Any format or overflow error becomes an FtpException naming XCRC.
            return Convert.ToUInt32(response, 16);
        }
        catch
        {
            throw new FtpException(string.Format("Unable to parse server response to {0} command.", "XCRC"), FtpExceptionStatus.InvalidResponse);
        }
    }

    /// <summary>
    /// Returns the text of the first response line without the numeric code.
    /// </summary>
    public static string GetResponseText(string response)
    {
        string s = response;
        // A reply without CR or LF is rejected. The first line is assumed to hold a three-digit
        // code plus one separator, so "213 1024\r\n" gives Substring(4, 4) = "1024". A first line
        // shorter than four characters makes Substring throw ArgumentOutOfRangeException rather
        // than FtpException.
        int endPos = s.IndexOfAny(new char[] { '\n', '\r' });
        if (endPos < 0)
        {
            throw new FtpException(string.Format("Invalid FTP response ({0}).", "C"), FtpExceptionStatus.InvalidResponse);
        }
        else
        {
            return response.Substring(4, endPos - 4).Trim();
        }
    }

    /// <summary>
    /// Parses the server response in order to obtain the file size.
    /// </summary>
    public static long ParseSize(string response)
    {
        long value;
        try
        {
            // Errors from GetResponseText are caught here too, so they are reported as a SIZE
            // failure.
            value = long.Parse(GetResponseText(response));
        }
        catch
        {
            throw new FtpException(string.Format("Unable to parse server response to {0} command.", "SIZE"), FtpExceptionStatus.InvalidResponse);
        }

        return value;
    }

    /// <summary>
    /// Converts the server response to a DateTime value, representing the last modification time of a file.
    /// </summary>
    public static DateTime ParseModifiedTime(string response)
    {
        string s = GetResponseText(response);

        // Accepted lengths are 14 (YYYYMMDDhhmmss) and 16 to 18 (a separator plus one to three
        // fraction digits). Length 15 would be a separator with no digits, so it is rejected. The
        // character at index 14 is not checked.
        if (s.Length < 14)
            throw new FtpException(string.Format("Unable to parse server response to {0} command.", "MDTM"), FtpExceptionStatus.InvalidResponse);

        if (s.Length > 18)
            throw new FtpException(string.Format("Unable to parse server response to {0} command.", "MDTM"), FtpExceptionStatus.InvalidResponse);

        if (s.Length == 15)
            throw new FtpException(string.Format("Unable to parse server response to {0} command.", "MDTM"), FtpExceptionStatus.InvalidResponse);

        if (s.Length == 14)
        {
            s += ".0";
        }

        // Padding turns the fraction into milliseconds, for example ".5" becomes ".500", which is
        // 500 ms. A 14-character value first gets ".0" and ends as ".000".
        s = s.PadRight(18, '0');

        DateTime value;

        try
        {
            // Out-of-range fields such as month 13 make the DateTime constructor throw, and that
            // is reported as an MDTM failure. The result has DateTimeKind.Unspecified.
            value = new DateTime(int.Parse(s.Substring(0, 4)), int.Parse(s.Substring(4, 2)), int.Parse(s.Substring(6, 2)), int.Parse(s.Substring(8, 2)), int.Parse(s.Substring(10, 2)), int.Parse(s.Substring(12, 2)), int.Parse(s.Substring(15, 3)));
        }
        catch
        {
            throw new FtpException(string.Format("Unable to parse server response to {0} command.", "MDTM"), FtpExceptionStatus.InvalidResponse);
        }

        return value;
    }

    /// <summary>
    /// Returns the first line of an MLST response that does not start with the 250 code.
    /// </summary>
    public static string ParseMlstResponse(string response)
    {
        response = response.Replace("\r", "");
        // The whole response is lowercased, so the returned fact line, including the file name, is
        // lowercase.
        string[] lines = response.ToLower().Split(new char[] { '\n' });

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            // If every line starts with "250", a trailing newline still leaves a final empty
            // element. That element is returned as "" instead of throwing.
            if (!line.StartsWith("250"))
            {
                return line;
            }
        }

        throw new FtpException(string.Format("Unable to parse server response to {0} command.", "MLST"), FtpExceptionStatus.InvalidResponse);
    }

    /// <summary>
    /// Parses the server response by returning the UPLOADED pathname.
    /// </summary>
    public static string ParseStouPath(string response)
    {
        // Works on the response exactly as given, without GetResponseText. A "FILE:" prefix wins.
        // Otherwise the name is the text after the last " for ", or else after the last space,
        // with dots and spaces trimmed from both ends. For example, "... for upload.txt." gives
        // "upload.txt".
        string str;
        str = response;
        int pos = -1;
        if (str.StartsWith("FILE:"))
        {
            return str.Substring(5).Trim();
        }

        pos = str.LastIndexOf(" for ");
        if (pos > 0)
        {
            pos += 5;
        }
        else
        {
            pos = str.LastIndexOf(" ");
            if (pos > 0)
            {
                pos++;
            }
        }

        // A response with no space, or whose only space is at index 0, cannot yield a name and
        // throws.
        if (pos > 0)
        {
            string fname = str.Substring(pos);
            fname = fname.Trim(new char[] { '.', ' ' });
            return fname;
        }

        throw new FtpException(string.Format("Unable to parse server response to {0} command.", "STOU"), FtpExceptionStatus.InvalidResponse);
    }


    /// <summary>
    /// Parses the quoted path from the server response.
    /// </summary>
    public static string ParseQuotedPath(string response)
    {
        // The path lies between the first and last double quote, and doubled quotes inside
        // collapse to one. For example, "/a ""b"" c" created gives /a "b" c. If there is no quote
        // or only one, end - start is at most 0 and null is returned.
        response = GetResponseText(response);

        int i;
        i = response.Length;
        if (i < 2)
        {
            return null;
        }

        int start = response.IndexOf('\"');
        int end = response.LastIndexOf('\"');

        if ((end - start) <= 0)
        {
            return null;
        }

        return response.Substring(start + 1, end - start - 1).Replace("\"\"", "\"");
    }

    /// <summary>
    /// Determines the data endpoint from a PASV or EPSV response.
    /// </summary>
    /// <param name="controlEndpoint">The remote endpoint of the control connection.</param>
    /// <param name="command">The command that was sent.</param>
    /// <param name="rawResponse">The server response to the command.</param>
    /// <returns>The IP endpoint the remote server generated</returns>
    public static IPEndPoint ParsePassiveEndPoint(EndPoint controlEndpoint, string command, string rawResponse)
    {
        IPEndPoint passiveEndpoint = null;

        string response = GetResponseText(rawResponse);

        if (command == "PASV")
        {
            // Rebuilds the text from digits, dots (commas become dots) and single spaces only.
            // Letters and brackets are dropped and leading or repeated spaces are skipped, so the
            // six numbers end up as one dot-separated token.
            string test = "";
            int index = 0;

            while (index < response.Length)
            {
                char c = response[index];
                index++;

                if (c == ' ' && (test.Length == 0 || test[test.Length - 1] == ' '))
                {
                    continue;
                }

                if (c >= '0' && c <= '9')
                {
                    test += c;
                }
                else if (c == '.' || c == ',')
                {
                    test += '.';
                }
                else if (c == ' ')
                {
                    test += ' ';
                }
            }

            string[] candidates = test.Trim(' ', '.').Split(' ');

            for (int i = 0; i < candidates.Length; i++)
            {
                string candidate = candidates[i].Trim(' ', '.');

                // Six numbers from 0 to 255 joined by five dots span 11 characters (1.1.1.1.1.1)
                // to 23 characters (all three-digit).
                if (candidate.Length < 11 || candidate.Length > 23)
                    continue;

                string[] ipaddr = candidate.Split('.');
                if (ipaddr.Length != 6)
                    continue;

                try
                {
                    ushort cPort;
                    uint ip;

                    // The first octet goes into the lowest byte, the layout the IPAddress long
                    // constructor takes. The port is the fifth number times 256 plus the sixth.
                    ip = (uint)byte.Parse(ipaddr[0]) | ((uint)byte.Parse(ipaddr[1]) << 8) | ((uint)byte.Parse(ipaddr[2]) << 16) | ((uint)byte.Parse(ipaddr[3]) << 24);
                    cPort = (ushort)((byte.Parse(ipaddr[4]) << 8) + byte.Parse(ipaddr[5]));

                    // Data connections go to the host of the control connection; the announced address is used only when that host is unknown.
                    IPEndPoint controlEP = controlEndpoint as IPEndPoint;
                    if (controlEP != null)
                        passiveEndpoint = new IPEndPoint(controlEP.Address, cPort);
                    else
                        passiveEndpoint = new IPEndPoint(ip, cPort);
                }
                catch
                {
                }

                // The first six-part candidate always ends the search. If one of its numbers
                // exceeds 255, byte.Parse fails, the endpoint stays null, and null is returned
                // instead of an exception.
                return passiveEndpoint;
            }
        }
        else
        {
            // Expects the EPSV form "(|||port|)". For "(|||50000|)", finish is the index of "|)"
            // and start is the last "||" before it, so the text between is "50000". The address
            // always comes from the control connection.
            int finish = response.LastIndexOf("|)");
            if (finish >= 0)
            {
                int start = response.LastIndexOf("||", finish);
                if (start >= 0)
                {
                    int length = finish - start - 2;
                    if (length > 0)
                    {
                        string portText = response.Substring(start + 2, length);

                        try
                        {
                            ushort port = ushort.Parse(portText);
                            IPEndPoint serverEP = controlEndpoint as IPEndPoint;

                            if (serverEP == null)
                                throw new FtpException("Unable to transfer data because the FTP control channel is running over a non-TCP socket.", FtpExceptionStatus.OperationFailed);

                            passiveEndpoint = new IPEndPoint(serverEP.Address, port);
                        }
                        catch (FtpException)
                        {
                            // Rethrown so the non-TCP error is not swallowed. Other failures, such
                            // as a port above 65535, leave the endpoint null.
                            throw;
                        }
                        catch
                        {
                        }

                        // A port that does not parse falls through to the error below.
                        if (passiveEndpoint != null)
                            return passiveEndpoint;
                    }
                }
            }
        }

        throw new FtpException(
            string.Format("Unable to parse server response to {0} command.", command),
            FtpExceptionStatus.InvalidResponse);
    }

    /// <summary>
    /// Removes the response codes and surrounding white space from every line of the response.
    /// </summary>
    public static string StripResponseCodes(FtpResponse response)
    {
        Regex re;
        if (response.RawResponse == null)
        {
            return null;
        }
        // Multiline makes ^ and $ apply to every line. The pattern's alternatives are leading
        // spaces, the reply code followed by '-' or a space at a line start, and trailing spaces,
        // tabs and carriage returns. The second format argument is empty, so "-{1}" is just "-".
        re = new Regex(string.Format(
            CultureInfo.InvariantCulture, @"(?:^\x20*|(?:^{0}(?:-{1}| )|[ \t\r]*$))", response.Code, ""), RegexOptions.Multiline);
        return re.Replace(response.RawResponse, "");
    }
}

/// <summary>
/// Uses the reflected polynomial 0xEDB88320 with the register preset to all ones and a complemented
/// output. This is the common CRC-32, whose value for the ASCII text "123456789" is 0xCBF43926.
/// </summary>
internal class Crc32
{
    private uint _crc = 0xFFFFFFFF;

    private static uint[] _crcTable = null;


    static void InitTable()
    {
        if (_crcTable == null)
        {
            uint[] table = new uint[byte.MaxValue + 1];

            // Each of the 256 entries is its byte value shifted right eight times, XORed with the
            // polynomial whenever the bit shifted out was 1.
            for (uint value = 0; (value < (byte.MaxValue + 1)); value++)
            {
                uint crc = value;

                for (int i = 0; i < 8; i++)
                {
                    uint lsb = (crc & 0x01);
                    crc = (crc >> 1);

                    if (lsb == 0)
                    {
                        continue;
                    }
                    crc = (crc ^ 0xEDB88320); // polynome
                }

                table[value] = crc;
            }
            // Published only once filled, so a concurrent first use never sees a half-built table.
            _crcTable = table;
        }

    }

    public Crc32()
    {
        InitTable();
        // Reset restores the all-ones preset, so one instance can checksum several inputs in turn.
        Reset();
    }

    public void Update(byte[] value)
    {
        UpdateRange(value, 0, value.Length);
    }

    public void UpdateFromStream(Stream value)
    {
        byte[] data = new byte[1024];
        int i;

        for (; ;)
        {
            i = value.Read(data, 0, data.Length);

            if (i == 0)
            {
                break;
            }

            UpdateRange(data, 0, i);
        }
    }

    /// <summary>
    /// Reads at most count bytes in chunks of up to 1024 and stops early at end of stream. For
    /// example, count 2500 reads 1024, 1024 and then 452. A count of zero or less reads nothing.
    /// </summary>
    public void UpdateFromStreamLength(Stream value, long count)
    {
        byte[] data = new byte[1024];
        int i;

        for (; ; )
        {
            if (count <= 0)
            {
                break;
            }
            i = (int)Math.Min(count, (long)data.Length);
            i = value.Read(data, 0, i);

            if (i == 0)
            {
                break;
            }

            UpdateRange(data, 0, i);
            count -= i;
        }

    }

    public void UpdateRange(byte[] value, int offset, int count)
    {
        for (int c = 0; c < count; c++)
        {
            // One table step per byte: the low register byte XORed with the input byte picks an
            // entry, which is XORed with the register shifted right by eight. The offset advances
            // as it goes.
            _crc = ((_crc >> 8)
                        ^ _crcTable[value[offset++] ^ (_crc & 0xff)]);
        }

    }


    public void UpdateFromFile(string filename)
    {
        using (Stream s = File.OpenRead(filename))
        {
            UpdateFromStream(s);
        }
    }


    public void UpdateFromFileRange(string filename, long offset, long length)
    {
        using (Stream s = File.OpenRead(filename))
        {
            // The checksum starts at this file offset and covers up to length bytes, fewer if the
            // file ends first.
            s.Position = offset;
            UpdateFromStreamLength(s, length);
        }
    }
    public void Reset()
    {
        _crc = 0xFFFFFFFF;
    }

    public long Value
    {
        // The getter complements the register. The setter stores the complement of the low 32
        // bits, so setting a previous CRC and then updating with more bytes continues that
        // checksum.
        get { return ~_crc; }
        set { _crc = ~(uint)value; }
    }
}

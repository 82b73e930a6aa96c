/*
 * Holds one FTP server reply: its code, the code's hundreds digit (CodeClass), the text and,
 * optionally, the raw line. ParseResponse fills it from a received line and clears the raw text.
 * SetRawResponse can then replace the text and store the raw line. RawResponse rebuilds "code
 * text\r\n" when no raw line is stored.
 */
using System;

namespace Dalratra.Net
{
	[Serializable]
	public class FtpResponse
	{
		int code;
		internal int CodeClass;
		string infoText;
		string rawResponse;

		internal FtpResponse() { }

		internal FtpResponse(int code, string infoText, string rawResponse)
		{
			// Only codes 100 to 599 are accepted. CodeClass is the hundreds digit, so 226 gives 2.
			if (code < 100 || code >= 600)
			{
				throw new ArgumentOutOfRangeException("code", code, "Argument is out of range of valid values.");
			}

			this.code = code;
			this.CodeClass = code / 100;
			this.infoText = infoText;
			this.rawResponse = rawResponse;
		}

		internal FtpResponse Clone()
		{
			// Passes 200 only to pass the constructor's range check, then copies the real code.
			// This means a response cleared by Reset (code 0) can still be cloned.
			FtpResponse response = new FtpResponse(200, infoText, rawResponse);
			response.code = this.code;
			response.CodeClass = code / 100;
			return response;
		}

		internal void Reset()
		{
			code = 0;
			CodeClass = 0;
			infoText = null;
			rawResponse = null;
		}

		/// <summary>
		/// The first three characters must form the code, and the text runs from index 4 up to
		/// bufferSize, trimmed. For example, "230 Logged in" with bufferSize 13 gives code 230 and
		/// text "Logged in". Any parse or substring failure becomes an FtpException with status
		/// InvalidResponse.
		/// </summary>
		internal void ParseResponse(string buffer, int bufferSize)
		{
			try
			{
				code = int.Parse(buffer.Substring(0, 3));
				CodeClass = code / 100;
				infoText = buffer.Substring(4, bufferSize - 4).Trim();
				rawResponse = null;
			}
			catch
			{
				throw new FtpException("Invalid FTP code.", FtpExceptionStatus.InvalidResponse);
			}
			if (code < 100 || code >= 600)
			{
				throw new FtpException(string.Format("Invalid FTP response ({0}).", code), FtpExceptionStatus.InvalidResponse);
			}
		}

		internal void SetRawResponse(string buffer, int bufferSize)
		{
			// The text starts at offset bufferSize + 4 and stops two characters before the end of
			// the buffer.
			this.infoText = buffer.Substring(bufferSize + 4, buffer.Length - bufferSize - 6);
			this.rawResponse = buffer;
		}

		public int Code
		{
			get { return code; }
		}

		public string InfoText
		{
			get { return infoText; }
		}

		public string RawResponse
		{
			get
			{
				// Built once from the code and text, then cached until Reset or ParseResponse
				// clears it.
				if (rawResponse == null)
				{
					rawResponse = string.Format("{0} {1}\r\n", code, infoText);
				}
				return rawResponse;
			}
		}
	}
}

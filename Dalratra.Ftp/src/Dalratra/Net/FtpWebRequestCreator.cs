/*
 * Public factory whose Create builds a new FtpWebRequest for the URI; a null URI throws.
 */
using System;
using System.Net;

namespace Dalratra.Net
{
    public class FtpWebRequestCreator : System.Net.IWebRequestCreate
    {
        public FtpWebRequestCreator()
            : base()
        {
        }
        public System.Net.WebRequest Create(Uri uri)
        {
            return new FtpWebRequest(uri);
        }
    }
}

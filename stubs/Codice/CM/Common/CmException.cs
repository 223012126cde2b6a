// Stand-in for the Codice model: an error of the server, with the key of its message.
using System;

namespace Codice.CM.Common
{
    public class CmException : Exception
    {
        public string KeyMessage { get { return mKeyMessage; } }

        public CmException(string keyMessage, string message)
            : base(message)
        {
            mKeyMessage = keyMessage;
        }

        readonly string mKeyMessage;
    }
}

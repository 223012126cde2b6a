// Stand-in for the Codice client connection layer: the UI it asks for credentials when a server needs them.
using Codice.CM.Common;

namespace Codice.Client.Common.Connection.AskCredentialsToUser
{
    public interface IGui
    {
        DialogData AskUserForCredentials(string servername, SEIDWorkingMode seidWorkingMode);
    }

    public class DialogData
    {
        public readonly bool Result;
        public readonly Credentials Credentials;
        public readonly SEIDWorkingMode Mode;

        public static DialogData Success(Credentials credentials)
        {
            return new DialogData(true, credentials, credentials.Mode);
        }

        public static DialogData Failure(SEIDWorkingMode mode)
        {
            return new DialogData(false, null, mode);
        }

        DialogData(bool result, Credentials credentials, SEIDWorkingMode mode)
        {
            Result = result;
            Credentials = credentials;
            Mode = mode;
        }
    }
}

// Stand-in for the Codice client encryption service: who it asks for a server's missing encryption password.
namespace Codice.Client.Common.Encryption
{
    public static class ClientEncryptionServiceProvider
    {
        public interface IEncryptioPasswordProvider
        {
            string GetEncryptionEncryptedPassword(string server);
        }
    }
}

// Stand-in for PlasticGui: the data of the encryption password dialog and its validation.
using Codice.Utils;

namespace PlasticGui
{
    public class EncryptionConfigurationDialogData
    {
        public readonly string EncryptedPassword;
        public bool Result;

        public EncryptionConfigurationDialogData(string encryptedPassword)
        {
            EncryptedPassword = encryptedPassword;
        }
    }

    public static class EncryptionConfigurationDialogValidation
    {
        public static void AsyncValidation(
            EncryptionConfigurationDialogData data,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            bool isEmpty = string.IsNullOrEmpty(
                CryptoServices.GetDecryptedPassword(data.EncryptedPassword));

            if (isEmpty)
            {
                progressControls.ShowError(EMPTY_PASSWORD_ERROR);
                return;
            }

            closer.CloseDialog();
        }

        const string EMPTY_PASSWORD_ERROR = "The encryption password cannot be empty.";
    }
}

// Stand-in for PlasticGui's user accounts: the servers the user signed in to, kept in accounts.conf in the client config folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Home
{
    public class UserAccount
    {
        public enum Type
        {
            OnPremise,
            Cloud,
            PlasticEnterprise = OnPremise,
            Enterprise = OnPremise,
            PlasticCloud = Cloud
        }

        public string Server { get; set; }
        public string UserName { get; set; }
        public string EncryptedPassword { get; set; }
        public SEIDWorkingMode WorkingMode { get; set; }
        public Type AccountType { get; set; }
        public string Proxy { get; set; }
        public List<ServerProfile> Profiles { get; set; } = new List<ServerProfile>();

        public override bool Equals(object obj)
        {
            UserAccount other = obj as UserAccount;
            return other != null && other.Server == Server && other.UserName == UserName;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Server, UserName);
        }
    }

    public static class UserAccounts
    {
        public static List<UserAccount> Load()
        {
            string path = GetAccountsFile();

            if (!File.Exists(path))
                return new List<UserAccount>();

            return JsonSerializer.Deserialize<List<UserAccount>>(File.ReadAllText(path));
        }

        public static void SaveAccount(
            string server, string user, string password, SEIDWorkingMode workingMode,
            Action<string> onAccountCreated, Action<string> onError, string proxy)
        {
            Run(() => Store(null, server, user, password, workingMode, UserAccount.Type.OnPremise, proxy),
                user, onAccountCreated, onError);
        }

        public static void EditAccount(
            UserAccount accountToEdit,
            string server, string user, string password, SEIDWorkingMode workingMode,
            Action<string> onError, string proxy)
        {
            Run(() => Store(accountToEdit, server, user, password, workingMode, accountToEdit.AccountType, proxy),
                user, null, onError);
        }

        public static void SaveAccountWithFirstAvailableServerInThreadWaiter(
            string user, string password, SEIDWorkingMode workingMode,
            List<string> cloudOrganizations, string authProviderName,
            IPlasticWebRestApi restApi, IAuthenticationProgressControls progressControls,
            Action<string> onAccountCreated, Action<string> onError)
        {
            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    if (cloudOrganizations.Count == 0)
                        throw new InvalidOperationException(string.Format(NO_ORGANIZATIONS, user));

                    Store(null, cloudOrganizations[0] + CLOUD_SUFFIX, user, password,
                        workingMode, UserAccount.Type.Cloud, string.Empty);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        onError(waiter.Exception.Message);
                        return;
                    }

                    onAccountCreated(user);
                });
        }

        public static void SaveServerProfile(UserAccount account, string server)
        {
            if (account == null)
                return;

            ProfilesConfig.SaveProfile(new ServerProfile(server, account.UserName, account.WorkingMode));

            if (account.Profiles.Exists(profile => profile.Server == server))
                return;

            List<UserAccount> accounts = Load();
            UserAccount stored = accounts.Find(a => a.Equals(account));

            if (stored == null)
                return;

            ServerProfile newProfile = new ServerProfile(server, account.UserName, account.WorkingMode);
            stored.Profiles.Add(newProfile);
            account.Profiles.Add(newProfile);
            Write(accounts);
        }

        public static void DeleteAccount(UserAccount account, List<UserAccount> memoryAccounts)
        {
            memoryAccounts.Remove(account);

            List<UserAccount> accounts = Load();
            accounts.Remove(account);
            Write(accounts);
        }

        public static UserAccount FindNearestAccount(UserAccount account, List<UserAccount> accounts)
        {
            return accounts.Find(a => a.AccountType == account.AccountType) ?? accounts.FirstOrDefault();
        }

        static void Run(Action store, string user, Action<string> onAccountCreated, Action<string> onError)
        {
            try
            {
                store();
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex.Message);
                return;
            }

            onAccountCreated?.Invoke(user);
        }

        static void Store(
            UserAccount replaced, string server, string user, string password,
            SEIDWorkingMode workingMode, UserAccount.Type type, string proxy)
        {
            List<UserAccount> accounts = Load();
            accounts.RemoveAll(a => a.Server == server && a.UserName == user ||
                replaced != null && a.Server == replaced.Server && a.UserName == replaced.UserName);

            accounts.Add(new UserAccount
            {
                Server = server,
                UserName = user,
                EncryptedPassword = CryptoServices.GetEncryptedPassword(password ?? string.Empty),
                WorkingMode = workingMode,
                AccountType = type,
                Proxy = proxy
            });

            Write(accounts);
        }

        static void Write(List<UserAccount> accounts)
        {
            string path = GetAccountsFile();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(accounts));
        }

        static string GetAccountsFile()
        {
            return Path.Combine(ClientConfigFolder.Get(), ACCOUNTS_FILE);
        }

        const string ACCOUNTS_FILE = "accounts.conf";
        const string CLOUD_SUFFIX = "@cloud";
        const string NO_ORGANIZATIONS = "The user '{0}' belongs to no cloud organization.";
    }
}

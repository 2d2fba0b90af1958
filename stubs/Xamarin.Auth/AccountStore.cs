// Stand-in for Xamarin.Auth (not served by NuGet here): Account and an AccountStore kept in one
// JSON file in the app data folder, for the members Meltezo.App calls.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username)
        {
            Username = username;
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Accounts by service id; an account saved again under its user name replaces the old one.
    /// </summary>
    public class AccountStore
    {
        private static readonly object Sync = new object();

        private static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "accounts.json");

        public static AccountStore Create() => new AccountStore();

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (Sync) return Load().TryGetValue(serviceId, out var accounts) ? accounts : new List<Account>();
        }

        public void Save(Account account, string serviceId) => Change(serviceId, accounts =>
        {
            accounts.RemoveAll(x => x.Username == account.Username);
            accounts.Add(account);
        });

        public void Delete(Account account, string serviceId) =>
            Change(serviceId, accounts => accounts.RemoveAll(x => x.Username == account.Username));

        private static Dictionary<string, List<Account>> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, List<Account>>>(File.ReadAllText(FilePath))
            : new Dictionary<string, List<Account>>();

        private static void Change(string serviceId, System.Action<List<Account>> change)
        {
            lock (Sync)
            {
                var services = Load();
                if (!services.TryGetValue(serviceId, out var accounts)) services[serviceId] = accounts = new List<Account>();
                change(accounts);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(services));
            }
        }
    }
}

/*
 * Keeps Xamarin.Auth accounts as one JSON list per service id in the platform secure storage.
 * Saving reads the list, replaces the account and writes the whole list back. A one-time migration
 * merges accounts from another source into it, guarded by a per-service flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Essentials;


namespace FenneTor
{
    public class SecureStorageAccountStore
    {
        public static async Task SaveAsync(Account account, string serviceId)
        {
            var accounts = await FindAccountsForServiceAsync(serviceId);
            // Username is the identity: saving the same user twice replaces the entry, and the new
            // one moves to the end.
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);

            var serializedAccounts = JsonConvert.SerializeObject(accounts);
            await SecureStorage.SetAsync(serviceId, serializedAccounts);
        }

        public static async Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            var serializedAccounts = await SecureStorage.GetAsync(serviceId);

            List<Account> accounts;
            // A missing entry comes back as null, and Json.NET throws on null input. Both absent
            // data and malformed JSON therefore end as an empty list, which the next save
            // overwrites.
            try
            {
                accounts = JsonConvert.DeserializeObject<List<Account>>(serializedAccounts);
            }
            catch
            {
                accounts = new List<Account>();
            }
            return accounts;
        }

        public static async Task MigrateAllAccountsAsync(string serviceId, IEnumerable<Account> accountStoreAccounts)
        {
            var migratedToSecureStore = await SecureStorage.GetAsync("XamarinAuthAccountStoreMigrated" + serviceId);
            if (migratedToSecureStore == "1")
            {
                return;
            }

            var existing = await FindAccountsForServiceAsync(serviceId);
            foreach (var account in accountStoreAccounts)
            {
                // Stored entries win: an incoming account whose username is already present is
                // skipped.
                if (!existing.Any(a => a.Username == account.Username))
                {
                    existing.Add(account);
                }
            }

            var serializedAccounts = JsonConvert.SerializeObject(existing);
            await SecureStorage.SetAsync(serviceId, serializedAccounts);

            // The migration flag is set only after the copy is stored, so a failed copy is tried
            // again.
            await SecureStorage.SetAsync("XamarinAuthAccountStoreMigrated" + serviceId, "1");
        }
    }
}

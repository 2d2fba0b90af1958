/*
 * Keeps one account per service id in the Xamarin.Auth AccountStore, with the token held as a
 * named property of that account, and mirrors it in a cached AccountInfo. Saving first deletes
 * every account stored for the service id, so at most one remains. Clearing deletes them all and
 * sets the cached value to null.
 */
using System.Linq;
using Meltezo.Common;
using Meltezo.Common.Extensions;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace Meltezo.App.Services
{
    public class DefaultAuthAccountService : IAccountService
    {
        private readonly CachedValue<AccountInfo> _currentAccountInfo;

        readonly string _serviceId;
        readonly string _tokenKeyName;

        public DefaultAuthAccountService(string serviceId, string tokenKeyName)
        {
            this._serviceId = serviceId;
            this._tokenKeyName = tokenKeyName;

            // GetAccount is the source the cached value is built from; Save and Clear assign Value
            // directly so the cache matches what they wrote to the store.
            _currentAccountInfo = new CachedValue<AccountInfo>(GetAccount);
        }
        #region IAccountService impl

        public void SaveAccountToken(string email, string token)
        {
            var store = AccountStore.Create();

            var accounts = store.FindAccountsForService(_serviceId);
            foreach (var account in accounts)
            {
                store.Delete(account, _serviceId);
            }

            var authAccount = new Account(email);
            authAccount.Properties.Add(_tokenKeyName, token);
            store.Save(authAccount, _serviceId);


            _currentAccountInfo.Value = new AccountInfo(email, token);
        }

        AccountInfo GetAccount()
        {
            var store = AccountStore.Create();
            var accounts = store.FindAccountsForService(_serviceId).ToArray();

            // If several accounts exist for the service id, only the first is used; when there are
            // none the result is null, which IsAuthenticated reports as logged out.
            if (accounts.Any())
            {
                var account = accounts.First();
                return new AccountInfo(account.Username, account.Properties[_tokenKeyName]);
            }

            return null;
        }

        public AccountInfo GetCurrentAccount()
        {
            return _currentAccountInfo.Value;
        }

        public void ClearAccount()
        {
            var store = AccountStore.Create();

            var accounts = store.FindAccountsForService(_serviceId);
            foreach (var account in accounts)
            {
                store.Delete(account, _serviceId);
            }

            _currentAccountInfo.Value = null;
        }

        public bool IsAuthenticated()
        {
            return _currentAccountInfo.Value != null;
        }

        #endregion //IAccountService impl
    }
}

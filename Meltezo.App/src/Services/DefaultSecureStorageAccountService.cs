/*
 * Stores the signed-in email and token as two entries in Xamarin.Essentials SecureStorage and
 * exposes them as a cached AccountInfo. The asynchronous storage reads and writes run through
 * RunAsSync, so the synchronous IAccountService members can return their results directly.
 */
using System.Threading.Tasks;
using Meltezo.Common;
using Meltezo.Common.Extensions;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace Meltezo.App.Services
{
    public class DefaultSecureStorageAccountService : IAccountService
    {
        private readonly CachedValue<AccountInfo> _currentAccountInfo;

        readonly string _tokenKeyName;
        readonly string _usernameKeyName;

        public DefaultSecureStorageAccountService(string tokenKeyName, string usernameKeyName)
        {
            _tokenKeyName = tokenKeyName;
            _usernameKeyName = usernameKeyName;

            _currentAccountInfo = new CachedValue<AccountInfo>(() =>
            {
                // The cache gets its value from GetAccount, run through RunAsSync so the factory
                // returns an AccountInfo rather than a task.
                return GetAccount().RunAsSync();
            });
        }

        #region IAccountService impl

        public void SaveAccountToken(string email, string token)
        {
            SecureStorage.SetAsync(_usernameKeyName, email).RunAsSync();
            SecureStorage.SetAsync(_tokenKeyName, token).RunAsSync();

            _currentAccountInfo.Value = new AccountInfo(email, token);
        }

        async Task<AccountInfo> GetAccount()
        {
            var email = await SecureStorage.GetAsync(_usernameKeyName).ConfigureAwait(false);
            var token = await SecureStorage.GetAsync(_tokenKeyName).ConfigureAwait(false);

            // An account exists only when both entries are present and non-empty; a stored email
            // without a token, or a token without an email, reads as logged out.
            return email.IsNullOrEmpty() || token.IsNullOrEmpty() ? null : new AccountInfo(email, token);
        }

        public AccountInfo GetCurrentAccount()
        {
            return _currentAccountInfo.Value;
        }

        public void ClearAccount()
        {
            SecureStorage.Remove(_usernameKeyName);
            SecureStorage.Remove(_tokenKeyName);

            _currentAccountInfo.Value = null;
        }

        public bool IsAuthenticated()
        {
            return _currentAccountInfo.Value != null;
        }

        #endregion //IAccountService impl
    }
}

/*
 * Immutable pair of email and bearer token that the account services cache and the API call
 * service reads.
 */
namespace Meltezo.App.Services
{
    public class AccountInfo
    {
        public string Email { get; private set; }

        public string Token { get; private set; }

        public AccountInfo(string email = null, string token = null)
        {
            this.Email = email;
            this.Token = token;
        }
    }
}

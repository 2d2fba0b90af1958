namespace Meltezo.App.Services
{
    /// <summary>
    /// The logged-in account and its token; null when nobody is logged in.
    /// </summary>
    public interface IAccountService
    {
        void SaveAccountToken(string email, string token);

        AccountInfo GetCurrentAccount();

        void ClearAccount();

        bool IsAuthenticated();
    }
}

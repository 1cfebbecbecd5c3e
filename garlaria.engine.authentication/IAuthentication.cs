/*
 * Contract for the current session: read-only credentials, restoring from settings, logging in by
 * provider id or user object, logging out and fetching per-provider secrets.
 */
using System.Threading.Tasks;
using garlaria.engine.api.auth;
using garlaria.engine.api.users;

namespace garlaria.engine.authentication
{
    public interface IAuthentication
    {
        bool IsLoggedIn { get; }

        string UserName { get; }
        string Avatar { get; }
        string Token { get; }

        void LoadCredentialsFromSettings();
        Task<bool> Login(string provider, string id);
        bool Login(User user);
        void Logout();
        Task<Secrets> GetProviderSecret(string provider);
    }
}

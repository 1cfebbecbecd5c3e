/*
 * Holds the current user's name, avatar and token, copies the token onto the API client, and saves
 * all three through the settings adapter. LoadCredentialsFromSettings restores a saved session.
 * Both Login overloads store, save and announce a user. Logout clears the session and announces
 * it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pathoschild.Http.Client;
using garlaria.engine.api;
using garlaria.engine.api.auth;
using garlaria.engine.api.users;
using garlaria.engine.data.settings;
using garlaria.engine.messaging;

namespace garlaria.engine.authentication
{
    public class Authentication : IAuthentication
    {
        private readonly IApi _api;
        private readonly IMessageBus _messageBus;
        private readonly IApplicationSettingsAdapter _adapter;
        /// <summary>
        /// Per-provider cache filled by GetProviderSecret; Logout does not clear it.
        /// </summary>
        private Dictionary<string, Secrets> _secrets = new Dictionary<string, Secrets>();

        public Authentication(IApi api, IMessageBus messageBus, IApplicationSettingsAdapter adapter)
        {
            _api = api;
            _messageBus = messageBus;
            _adapter = adapter;
        }

        public void LoadCredentialsFromSettings()
        {
            var settingsData = _adapter.Get();
            UserName = settingsData.UserName;
            Avatar = settingsData.Avatar;
            Token = settingsData.Token;
            // Copies the token to the API client so later requests carry the restored session.
            _api.Token = settingsData.Token;
        }

        /// <summary>
        /// Only the token decides this; name and avatar are not checked.
        /// </summary>
        public bool IsLoggedIn => Token != null;

        public string UserName { get; private set; }
        public string Avatar { get; private set; }
        public string Token { get; private set; }

        public async Task<Secrets> GetProviderSecret(string provider)
        {
            // The first request for a provider goes to the API; later requests, even after logout,
            // return the cached object.
            if (!_secrets.ContainsKey(provider))
            {
                var secrets = await _api.GetSecrets(provider);
                _secrets[provider] = secrets;
            }

            return _secrets[provider];
        }

        public async Task<bool> Login(string provider, string id)
        {
            try
            {
                var user = await _api.GetUserByProvider(provider, id);
                return Login(user);
            }
            catch (ApiException e)
            {
                // A 404 means no user is linked to this provider id, which callers receive as
                // NoAccountException; any other API failure returns false, and non-API exceptions
                // propagate.
                if (e.Response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new NoAccountException();
                }

                return false;
            }
        }

        public bool Login(User user)
        {
            UserName = user.UserName;
            Avatar = user.Avatar;
            Token = user.Token;
            _api.Token = user.Token;
            SaveSettings(user.UserName, user.Avatar, user.Token);
            // Sent last, after memory and saved settings hold the new credentials; skipped when no
            // bus was supplied.
            _messageBus?.SendMessage(new LoginEventArgs(user));

            return true;
        }

        public void Logout()
        {
            // Checked before clearing, since IsLoggedIn turns false once Token is null; clearing
            // and saving still run when already logged out.
            if (IsLoggedIn)
            {
                _messageBus?.SendMessage(new LogoutEventArgs());
            }

            Avatar = UserName = Token = null;
            _api.Token = "";
            SaveSettings(null, null, null);
        }

        private void SaveSettings(string username, string avatar, string token)
        {
            // Reads the whole settings object and overwrites only these three fields, so other
            // stored settings keep their values.
            var settingsData = _adapter.Get();
            settingsData.UserName = username;
            settingsData.Avatar = avatar;
            settingsData.Token = token;
            _adapter.Save(settingsData);
        }
    }
}

using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FenneTor.Model;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using Xamarin.Forms;

namespace FenneTor
{
    /// <summary>
    /// Azure AD B2C sign-in through MSAL. The user details come from the last token result; the
    /// server profile (AuthUser) is set by the login page once it is loaded.
    /// </summary>
    public class AuthenticationProvider
    {
        private IPublicClientApplication publicClientApp;
        private AuthenticationResult authResult;

        public CultureInfo MobileCurrentCulture { get; set; }
        public bool SignedInState { get; set; }
        public string Email { get; private set; }
        public string UserName { get; set; }
        public string UserToken { get; private set; }
        public bool UserActivated { get; private set; }
        public AuthUser AuthUser { get; set; }
        public object ParentWindow { get; set; }

        /// <summary>
        /// Bearer token for the REST API; null while nobody is signed in.
        /// </summary>
        public string AccessToken
        {
            get
            {
                return authResult?.AccessToken;
            }
        }

        public AuthenticationProvider()
        {
            var builder = PublicClientApplicationBuilder.Create(Constants.ClientId)
                                                        .WithB2CAuthority(Constants.Authority);
            // A registered factory (the sign-in stand-in) answers MSAL's requests instead of the network.
            var httpClientFactory = DependencyService.Get<IMsalHttpClientFactory>();
            if (httpClientFactory != null)
            {
                builder = builder.WithHttpClientFactory(httpClientFactory);
            }
            publicClientApp = builder.Build();
        }

        /// <summary>
        /// Interactive sign-in. Returns false when it fails or is cancelled; never throws.
        /// </summary>
        public async Task<bool> SignInAsync()
        {
            try
            {
                var builder = publicClientApp.AcquireTokenInteractive(Constants.Scopes)
                                             .WithParentActivityOrWindow(ParentWindow);
                var webUi = DependencyService.Get<ICustomWebUi>();
                if (webUi != null)
                {
                    builder = builder.WithCustomWebUi(webUi);
                }
                UpdateUserInfo(await builder.ExecuteAsync());
            }
            catch (Exception)
            {
                SignedInState = false;
            }
            return SignedInState;
        }

        /// <summary>
        /// Renews the token of the account that signed in last; SignedInState tells the outcome.
        /// </summary>
        public async Task LoginSilentAsync()
        {
            try
            {
                var accounts = await publicClientApp.GetAccountsAsync();
                UpdateUserInfo(await publicClientApp.AcquireTokenSilent(Constants.Scopes, authResult?.Account ?? accounts.FirstOrDefault()).ExecuteAsync());
            }
            catch (Exception)
            {
                SignedInState = false;
            }
        }

        public async Task<bool> Logout()
        {
            try
            {
                foreach (var account in await publicClientApp.GetAccountsAsync())
                {
                    await publicClientApp.RemoveAsync(account);
                }
                authResult = null;
                SignedInState = false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void UpdateUserInfo(AuthenticationResult result)
        {
            authResult = result;
            Email = result.ClaimsPrincipal.FindFirst("emails")?.Value;
            UserName = result.ClaimsPrincipal.FindFirst("name")?.Value;
            UserToken = result.UniqueId;
            UserActivated = string.Equals(result.ClaimsPrincipal.FindFirst("extension_UserActivated")?.Value, "true", StringComparison.OrdinalIgnoreCase);
            SignedInState = true;
        }
    }
}

// Stand-in for the Azure AD B2C sign-in page: MSAL's custom web UI, shown as a modal Xamarin.Forms page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client.Extensibility;
using Xamarin.Forms;

namespace SignIn
{
    internal class SignInPage : ICustomWebUi
    {
        const string InvalidCredentials = "AADB2C90225: The username or password provided in the request are invalid.";

        private readonly List<Account> _accounts;
        private readonly TokenEndpoint _tokenEndpoint;

        public SignInPage(List<Account> accounts, TokenEndpoint tokenEndpoint)
        {
            _accounts = accounts;
            _tokenEndpoint = tokenEndpoint;
        }

        public Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            var done = new TaskCompletionSource<Uri>();
            Device.BeginInvokeOnMainThread(() =>
            {
                var email = new Entry { StyleId = "email", Placeholder = "Email Address", Keyboard = Keyboard.Email };
                var password = new Entry { StyleId = "password", Placeholder = "Password", IsPassword = true };
                var signIn = new Button { Text = "Sign in" };
                var cancel = new Button { Text = "Cancel" };
                var page = new ContentPage { Title = "Sign in", Content = new StackLayout { Children = { email, password, signIn, cancel } } };
                var application = Application.Current;
                Uri answer = null;
                EventHandler<ModalPoppedEventArgs> popped = null;
                popped = (sender, e) =>
                {
                    if (e.Modal != page)
                        return;
                    application.ModalPopped -= popped;
                    if (answer == null)
                        done.TrySetException(new OperationCanceledException());
                    else
                        done.TrySetResult(answer);
                };
                application.ModalPopped += popped;
                signIn.Clicked += (sender, e) =>
                {
                    if (answer != null)
                        return;
                    answer = Answer(authorizationUri, redirectUri, email.Text, password.Text);
                    application.MainPage.Navigation.PopModalAsync();
                };
                cancel.Clicked += (sender, e) =>
                {
                    if (answer == null)
                        application.MainPage.Navigation.PopModalAsync();
                };
                application.MainPage.Navigation.PushModalAsync(page);
            });
            return done.Task;
        }

        private Uri Answer(Uri authorizationUri, Uri redirectUri, string email, string password)
        {
            var request = SignInService.ParseQuery(authorizationUri.Query);
            var state = Uri.EscapeDataString(request.GetValueOrDefault("state", ""));
            var account = _accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase) && a.Password == password);
            if (account == null)
                return new Uri(redirectUri.AbsoluteUri + "?error=access_denied&error_description=" + Uri.EscapeDataString(InvalidCredentials) + "&state=" + state);
            var code = SignInService.Base64Url(RandomNumberGenerator.GetBytes(32));
            _tokenEndpoint.Codes[code] = new Grant { Account = account, Policy = SignInService.TenantAndPolicy(authorizationUri)[1], CodeChallenge = request["code_challenge"], RedirectUri = request["redirect_uri"] };
            return new Uri(redirectUri.AbsoluteUri + "?code=" + code + "&state=" + state);
        }
    }
}

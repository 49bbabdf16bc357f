// Stand-in for the Azure AD B2C token endpoint: MSAL's HttpClient answers POST {authority}/oauth2/v2.0/token in-process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SignIn
{
    internal class TokenEndpoint : HttpMessageHandler, IMsalHttpClientFactory
    {
        internal readonly ConcurrentDictionary<string, Grant> Codes = new ConcurrentDictionary<string, Grant>();
        private readonly ConcurrentDictionary<string, Grant> _refreshTokens = new ConcurrentDictionary<string, Grant>();
        private readonly HttpClient _client;

        public TokenEndpoint()
        {
            _client = new HttpClient(this);
        }

        public HttpClient GetHttpClient() => _client;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref SignInService._inFlight);
            try
            {
                if (request.Method != HttpMethod.Post || !request.RequestUri.AbsolutePath.EndsWith("/oauth2/v2.0/token", StringComparison.OrdinalIgnoreCase))
                    return new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request };
                var form = SignInService.ParseQuery(await request.Content.ReadAsStringAsync());
                Grant grant = null;
                switch (form.GetValueOrDefault("grant_type"))
                {
                    case "authorization_code":
                        if (Codes.TryRemove(form.GetValueOrDefault("code", ""), out var issued) && issued.RedirectUri == form.GetValueOrDefault("redirect_uri")
                            && issued.CodeChallenge == SignInService.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(form.GetValueOrDefault("code_verifier", "")))))
                            grant = issued;
                        break;
                    case "refresh_token":
                        _refreshTokens.TryGetValue(form.GetValueOrDefault("refresh_token", ""), out grant);
                        break;
                }
                if (grant == null)
                    return Json(request, HttpStatusCode.BadRequest, new JObject { ["error"] = "invalid_grant", ["error_description"] = "AADB2C90080: The provided grant is invalid or has expired." });
                return Json(request, HttpStatusCode.OK, Issue(request.RequestUri, form.GetValueOrDefault("client_id", ""), form.GetValueOrDefault("scope", ""), grant));
            }
            finally
            {
                Interlocked.Decrement(ref SignInService._inFlight);
            }
        }

        private JObject Issue(Uri tokenUri, string clientId, string scope, Grant grant)
        {
            var account = grant.Account;
            var tenantId = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(SignInService.TenantAndPolicy(tokenUri)[0].ToLowerInvariant()))).ToString();
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new JObject
            {
                ["emails"] = new JArray(account.Email),
                ["name"] = account.Name,
                ["oid"] = account.Oid,
                ["sub"] = account.Oid,
                ["given_name"] = account.GivenName,
                ["family_name"] = account.FamilyName,
                ["extension_UserActivated"] = account.Activated,
                ["iss"] = "https://" + tokenUri.Host + "/" + tenantId + "/v2.0/",
                ["aud"] = clientId,
                ["exp"] = now + 3600,
                ["iat"] = now,
                ["nbf"] = now,
                ["tfp"] = grant.Policy,
            };
            var jwt = Base64Url(new JObject { ["alg"] = "none", ["typ"] = "JWT" }) + "." + Base64Url(claims) + ".";
            var refreshToken = SignInService.Base64Url(RandomNumberGenerator.GetBytes(32));
            _refreshTokens[refreshToken] = grant;
            var reserved = new[] { "openid", "profile", "offline_access" };
            return new JObject
            {
                ["token_type"] = "Bearer",
                ["access_token"] = jwt,
                ["refresh_token"] = refreshToken,
                ["expires_in"] = 3600,
                ["id_token"] = jwt,
                ["client_info"] = Base64Url(new JObject { ["uid"] = account.Oid + "-" + grant.Policy.ToLowerInvariant(), ["utid"] = tenantId }),
                ["scope"] = string.Join(" ", scope.Split(' ').Where(s => s.Length > 0 && !reserved.Contains(s))),
            };
        }

        private static string Base64Url(JObject json) => SignInService.Base64Url(Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));

        private static HttpResponseMessage Json(HttpRequestMessage request, HttpStatusCode status, JObject body) =>
            new HttpResponseMessage(status) { RequestMessage = request, Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json") };
    }
}

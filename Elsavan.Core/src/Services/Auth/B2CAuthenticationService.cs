/*
 * Signs users in and out of an Azure AD B2C tenant through MSAL and turns each token result into a
 * UserContext. The constructor builds one public client application, and every method shares its
 * token cache. Sign-in tries a silent token first and falls back to an interactive browser flow
 * when MSAL signals that user interaction is needed. Password reset and profile editing run
 * interactive flows against their own policy authorities, and each result passes through
 * UpdateUserInfo, which decodes the ID token payload into user claims.
 */
using Microsoft.Identity.Client;
using Elsavan.Core.Contracts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading.Tasks;

namespace Elsavan.Core.Services.Auth
{
    public class B2CAuthenticationService : IAuthenticationService
    {
        private IPropertyManager _helper;
        public IPublicClientApplication PCA = null;
        public Object ParentActivityOrWindow { get; set; }

        public B2CAuthenticationService(IPropertyManager helper)
        {
            _helper = helper;
            // The redirect URI is derived from the client ID, and the iOS keychain group selects
            // where the token cache is kept on that platform.
            PCA = PublicClientApplicationBuilder.Create(B2CConstants.ClientID)
                .WithB2CAuthority(B2CConstants.AuthoritySignInSignUp)
                .WithIosKeychainSecurityGroup(B2CConstants.IOSKeyChainGroup)
                .WithRedirectUri($"msal{B2CConstants.ClientID}://auth")
                .Build();
        }

        public async Task<UserContext> SignInAsync()
        {
            UserContext newContext = null;
            try
            {
                // Only MsalUiRequiredException triggers the interactive fallback; any other
                // failure propagates to the caller.
                newContext = await AcquireToken();
            }
            catch (MsalUiRequiredException)
            {
                newContext = await SignInInteractively();
            }

            return newContext;
        }

        private async Task<UserContext> AcquireToken()
        {
            var accounts = await PCA.GetAccountsAsync();
            // This looks up the cached account for the sign-up/sign-in policy; GetAccountByPolicy
            // returns null when no cached account matches.
            var ar = await PCA.AcquireTokenSilent(B2CConstants.Scopes, GetAccountByPolicy(accounts, B2CConstants.PolicySignUpSignIn))
                .WithB2CAuthority(B2CConstants.AuthoritySignInSignUp)
                .ExecuteAsync();

            return UpdateUserInfo(ar);
        }

        public async Task<UserContext> ResetPasswordAsync()
        {
            // This uses the system browser rather than an embedded view and passes no cached
            // account.
            var ar = await PCA.AcquireTokenInteractive(B2CConstants.Scopes)
                .WithPrompt(Prompt.NoPrompt)
                .WithAuthority(B2CConstants.AuthorityPasswordReset, true)
                .WithParentActivityOrWindow(ParentActivityOrWindow)
                .WithUseEmbeddedWebView(false)
                .ExecuteAsync();

            return UpdateUserInfo(ar);
        }

        public async Task<UserContext> EditProfileAsync()
        {
            var accounts = await PCA.GetAccountsAsync();

            // Unlike the other interactive calls, this one leaves the web-view choice at MSAL's
            // default.
            var ar = await PCA.AcquireTokenInteractive(B2CConstants.Scopes)
                .WithAccount(GetAccountByPolicy(accounts, B2CConstants.PolicyEditProfile))
                .WithPrompt(Prompt.NoPrompt)
                .WithAuthority(B2CConstants.AuthorityEditProfile, true)
                .WithParentActivityOrWindow(ParentActivityOrWindow)
                .ExecuteAsync();

            return UpdateUserInfo(ar);
        }

        private async Task<UserContext> SignInInteractively()
        {
            string lang = _helper.GetProperty("LanguageKey");

            // Falls back to en-US when no language is stored; the value reaches B2C as the
            // ui_locales query parameter, which picks the language of the sign-in page.
            if (string.IsNullOrEmpty(lang))
            {
                lang = "en-US";
            }

            var accounts = await PCA.GetAccountsAsync();
            var ar = await PCA.AcquireTokenInteractive(B2CConstants.Scopes)
                .WithAccount(GetAccountByPolicy(accounts, B2CConstants.PolicySignUpSignIn))
                .WithParentActivityOrWindow(ParentActivityOrWindow)
                .WithUseEmbeddedWebView(false)
                .WithExtraQueryParameters("&ui_locales=" + lang)
                .ExecuteAsync();

            return UpdateUserInfo(ar);
        }

        public async Task<UserContext> SignOutAsync()
        {
            var accounts = await PCA.GetAccountsAsync();

            // Removes one account at a time and re-reads the cache after each removal, repeating
            // until the cache lists no accounts.
            while (accounts.Any())
            {
                await PCA.RemoveAsync(accounts.FirstOrDefault());

                accounts = await PCA.GetAccountsAsync();
            }

            return new UserContext { IsLoggedOn = false };
        }

        /// <summary>
        /// Filters all accounts by policy name such that only accounts by that policy is returned
        /// Account.HomeAccountIdentifier.ObjectId = <objectIdOfTheUser>.<tenantId>
        /// </summary>
        /// <param name="accounts"></param>
        /// <param name="policy"></param>
        /// <returns></returns>
        private IAccount GetAccountByPolicy(IEnumerable<IAccount> accounts, string policy)
        {
            foreach (var account in accounts)
            {
                // The part of the object ID before the first dot is tested against the lower-cased
                // policy name; the first match wins, and null is returned if none matches.
                string userIdentifier = account.HomeAccountId.ObjectId.Split('.')[0];
                if (userIdentifier.EndsWith(policy.ToLower())) return account;
            }

            return null;
        }

        #region Parse Claims

        private string Base64UrlDecode(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            // Restores the padding that base64url drops: a 10-character segment gets (4 - 10 % 4)
            // % 4 = 2 '=' signs, while a 12-character one gets (4 - 0) % 4 = 0.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var byteArray = Convert.FromBase64String(s);
            return Encoding.UTF8.GetString(byteArray, 0, byteArray.Count());
        }

        public UserContext UpdateUserInfo(AuthenticationResult ar)
        {
            var claims = new UserContext();

            // IsLoggedOn stays false until the claims have been read; if token parsing throws, the
            // exception reaches the caller and no context is returned.
            claims.IsLoggedOn = false;

            JObject user = ParseIdToken(ar.IdToken);

            claims.AccessToken = ar.AccessToken;
            claims.Name = user["name"]?.ToString();
            claims.UserIdentifier = user["oid"]?.ToString();
            // A missing idp claim is reported as Email.
            claims.IdentityProvider = user["idp"]?.ToString() ?? "Email";
            claims.GivenName = user["given_name"]?.ToString();
            claims.FamilyName = user["family_name"]?.ToString();
            claims.StreetAddress = user["streetAddress"]?.ToString();
            claims.City = user["city"]?.ToString();
            claims.Province = user["state"]?.ToString();
            claims.PostalCode = user["postalCode"]?.ToString();
            claims.Country = user["country"]?.ToString();
            claims.JobTitle = user["jobTitle"]?.ToString();
            var emails = user["emails"] as JArray;

            if (emails != null)
            {
                // Only the first address in the emails array is kept.
                claims.EmailAddress = emails[0].ToString();
            }

            claims.IsLoggedOn = true;

            return claims;
        }
        #endregion


        #region Jwt Token Parsing

        /// <summary>
        /// Parse the JSON object of the idtoken (which includes user claims)
        /// </summary>
        /// <param name="idToken"></param>
        /// <returns></returns>
        private JObject ParseIdToken(string idToken)
        {
            // Get the piece with actual user info
            idToken = idToken.Split('.')[1];
            // The payload is base64url-encoded JSON, so it is decoded to text before being parsed
            // into claims.
            idToken = Base64UrlDecode(idToken);
            return JObject.Parse(idToken);
        }
        #endregion
        public void SetParent(object parent)
        {
            // Each interactive call reads this value when its request is built.
            ParentActivityOrWindow = parent;
        }
    }
}

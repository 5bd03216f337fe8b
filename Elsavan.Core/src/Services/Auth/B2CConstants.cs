/*
 * Fixed identifiers for the B2C tenant, app registration, policies, API scope and authority URLs
 * that the authentication service uses.
 */
namespace Elsavan.Core.Services.Auth
{
    public static class B2CConstants
    {
        // These are specific to B2C Tenant and cannot be changed
        public static string Tenant = "sampleb2ctenant"; // Lower case only
        public static string ClientID = "00000000-0000-0000-0000-000000000000"; 
        public static string PolicySignUpSignIn = "B2C_1_DiagnosticApp_Su_Si";
        public static string PolicyEditProfile = "b2c_1_edit_profile";
        public static string PolicyPassReset = "B2C_1_DiagnosticApp_pass_res";
        public static string[] Scopes = { $"https://{Tenant}.onmicrosoft.com/mdaapi/mda_access" };

        /// <summary>
        /// Static field initializers run in declaration order, so Tenant must stay above this line
        /// and AuthorityBase above the three authorities; otherwise the interpolated URLs would get
        /// empty parts.
        /// </summary>
        public static string AuthorityBase = $"https://{Tenant}.b2clogin.com/tfp/{Tenant}.onmicrosoft.com/";
        public static string AuthoritySignInSignUp = $"{AuthorityBase}{PolicySignUpSignIn}/v2.0";
        public static string AuthorityEditProfile = $"{AuthorityBase}{PolicyEditProfile}";
        public static string AuthorityPasswordReset = $"{AuthorityBase}{PolicyPassReset}";
        public static string IOSKeyChainGroup = "com.microsoft.adalcache";
    }
}

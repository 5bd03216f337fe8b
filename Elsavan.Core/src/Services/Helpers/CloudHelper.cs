/*
 * Holds the B2C tenant, client, policy and scope settings and builds the authority URLs from them
 * when the type initialises. Two helpers read MSAL data: one picks a cached account whose home
 * identifier ends with a given policy name, and the other decodes an ID token's payload segment
 * into JSON. Because the derived fields are computed once in textual order, assigning Tenant or a
 * policy later leaves Scopes and the authority strings unchanged.
 */
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Elsavan.Core.Services.Helpers
{
    public class CloudHelper
    {
        public static string Environment = "dvlp";
        public static string Tenant = "appb2cdev.example";
        public static string ClientID = "YOUR_CLIENT_ID";
        public static string MSAL_ID = "YOUR_CLIENT_ID";

        // Policy name should be defined in B2C
        public static string PolicySignUpSignIn = "B2C_1_MercuryDiagnosticApp_Su_Si";
        public static string PolicyPassReset = "B2C_1_MercuryDiagnosticApp_pass_res";

        public static string[] Scopes = { $"https://{Tenant}/mdaapi/mda_access" };

        public static string AuthorityBase = $"https://login.microsoftonline.com/tfp/{Tenant}/";

        /// <summary>
        /// Combines AuthorityBase with the policy name, so the sign-in and reset authorities differ
        /// only in their final path segment.
        /// </summary>
        public static string Authority = $"{AuthorityBase}{PolicySignUpSignIn}";
        public static string AuthorityPasswordReset = $"{AuthorityBase}{PolicyPassReset}";        

        /// <summary>
        /// Returns the first account that matches, or null when none does. A null users sequence
        /// throws when foreach enumerates it.
        /// </summary>
        internal static IAccount GetUserByPolicy(IEnumerable<IAccount> users, string policy)
        {
            IAccount user = null;
            foreach (var item in users)
            {
                // Keeps the trimmed text before the first dot of the home account identifier. For
                // example, abc-b2c_1_x.tenant gives abc-b2c_1_x.
                string userIdentifier = item.HomeAccountId.Identifier.Trim().Split('.')[0];

                // Only the policy is lowercased, so an identifier holding uppercase policy letters
                // will not match.
                if (userIdentifier.EndsWith(policy.ToLower()))
                {
                    user = item;
                    break;
                }
            }
            return user;
        }

        /// <summary>
        /// Takes the second dot-separated segment, the payload, decodes it from base64url and
        /// parses it as JSON. A token with fewer than two segments throws IndexOutOfRangeException.
        /// </summary>
        internal static JObject ParseIdToken(string idToken)
        {
            // Get the piece with actual user info 
            idToken = idToken.Split('.')[1];
            idToken = Base64UrlDecode(idToken);
            return JObject.Parse(idToken);
        }

        private static string Base64UrlDecode(string s)
        {
            // Maps the URL-safe alphabet back to standard base64 so Convert.FromBase64String
            // accepts it.
            s = s.Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: a length of 10 gets (4 - 2) % 4 = 2 equals signs, and a
            // length of 12 gets none.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var byteArray = Convert.FromBase64String(s);
            return Encoding.UTF8.GetString(byteArray, 0, byteArray.Count());
        }
    }
}

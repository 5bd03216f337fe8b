/*
 * Mutable holder for the signed-in user. Every member is an independent auto-property, so nothing
 * here keeps IsLoggedOn in step with AccessToken or the claim fields; whoever signs the user in or
 * out must set them together.
 */
namespace Elsavan.Core.Services.Auth
{
    /// <summary>
    /// The signed-in user's token and the claims read from the ID token.
    /// </summary>
    public class UserContext
    {
        public bool IsLoggedOn { get; set; }
        public string AccessToken { get; set; }
        public string Name { get; set; }
        public string UserIdentifier { get; set; }
        public string IdentityProvider { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string JobTitle { get; set; }
        public string EmailAddress { get; set; }
    }
}

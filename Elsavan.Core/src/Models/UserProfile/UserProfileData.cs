/*
 * Plain user profile record. LastModifiedDate is a long, the same type UserSettings uses for its
 * own last-modified value.
 */
namespace Elsavan.Core.Models.UserProfile
{
    public class UserProfileData
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool SpamMe { get; set; }
        public string UserId { get; set; }
        public string Provider { get; set; }
        public long LastModifiedDate { get; set; }
    }
}

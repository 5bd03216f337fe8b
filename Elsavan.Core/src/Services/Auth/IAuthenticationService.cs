/*
 * Declares authentication calls: sign-in, sign-out, profile edit and password reset each
 * asynchronously yield a UserContext, and SetParent takes any object.
 */
using System.Threading.Tasks;

namespace Elsavan.Core.Services.Auth
{
    public interface IAuthenticationService
    {
        void SetParent(object parent);

        Task<UserContext> SignInAsync();
        
        Task<UserContext> SignOutAsync();
        
        Task<UserContext> EditProfileAsync();
        
        Task<UserContext> ResetPasswordAsync();
    }
}

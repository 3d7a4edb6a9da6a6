/*
 * Contract for the signed-in user. It exposes the user's details, and its async sign-in methods
 * report success as a bool. SignOut is synchronous.
 */
using System.Threading.Tasks;

namespace TALDEVAN.Logic.Services
{
    public interface IAuthService
    {
        #region Properties

        string UserName { get; }
        string Company { get; }
        int UserId { get; }

        #endregion

        #region Methods

        Task<bool> IsSignedIn();
        Task<bool> SignIn(string company, string login, string password);
        Task<bool> RefreshSignIn();
        void SignOut();
        #endregion
    }
}

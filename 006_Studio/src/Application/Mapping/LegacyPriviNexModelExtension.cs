/*
 * Converts a PriviNex account into the backend User model: the account's UserNumber becomes
 * UserId, and its UserId becomes Username.
 */
using Studio.PriviNexAPI.Models.Account;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class LegacyPriviNexModelExtension
    {
        public static User MapToDataModel(this UserAccount user)
        {
            return new User
            {
                UserId = user.UserNumber,
                Username = user.UserId,
                Avatar = user.Avatar
            };
        }
    }
}

/*
 * Maps a user response to a User with only its id and name set.
 */
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class PriviNexUserDTOExtension
    {
        public static User MapToDataModel(this PriviNexUserDTO user)
        {
            return new User
            {
                UserId = user.UserId,
                Username = user.Username
            };
        }
    }
}

using UnityEngine;

namespace Studio.PriviNexAPI.Models.Account
{
    /// <summary>
    /// An account of the older online API: UserNumber is the account's number, UserId the name the user signs in
    /// with.
    /// </summary>
    public class UserAccount
    {
        public string UserNumber { get; set; }

        public string UserId { get; set; }

        public Texture2D Avatar { get; set; }
    }
}

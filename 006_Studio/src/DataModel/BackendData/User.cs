using UnityEngine;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A backend user: the signed-in user or a model's creator.
    /// </summary>
    public class User
    {
        public string UserId { get; set; }

        public string Username { get; set; }

        public Texture2D Avatar { get; set; }

        public string AvatarUrl { get; set; }
    }
}

/*
 * Fetches avatar textures for user GUIDs, one at a time or in a batch, in one of three image
 * types. It can also check an item id, optionally for a given platform.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace LEGO.IntegrationSDK.LEGOID.AvatarService
{
    public enum AvatarImageType
    {
        Head = 0,
        BigHead = 1,
        Large = 2
    }

    public interface IAvatarService
    {
        void Initialize();

        Task<IEnumerable<Texture2D>> FetchAvatarBatch(string[] userGuids, AvatarImageType avatarType);

        Task<Texture2D> FetchAvatar(string userGuid, AvatarImageType avatarType);

        Task<bool> HasItem(string itemId, string platform = null);
    }
}

/*
 * Fetches the booklet list for one set with a GET to the set's instructions endpoint through the
 * shared backend client. A 404 is treated as "this set has no booklets" and returns an empty list.
 * Any other non-success status throws through EnsureSuccessStatusCode. On success, the
 * deserialized Data is returned.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.LEGOAPI.Models;

namespace Studio.LEGOAPI
{
    /// <summary>
    /// Asks the backend for a set's booklets.
    /// </summary>
    public class BuildingInstructionAPI : BFFApiClient, IBuildingInstructionAPI
    {
        public BuildingInstructionAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public async UniTask<IReadOnlyList<BuildingInstructionFile>> GetBuildingInstructionFileInfo(string setId)
        {
            var response = await SendAsync<List<BuildingInstructionFile>>(HttpMethod.Get,
                "sets/" + System.Uri.EscapeDataString(setId) + "/instructions", null, true, CancellationToken.None);
            return response.StatusCode == 404 ? new List<BuildingInstructionFile>() : EnsureData(response);
        }

        private static List<BuildingInstructionFile> EnsureData(Studio.Common.Client.APIResponse<List<BuildingInstructionFile>> response)
        {
            response.EnsureSuccessStatusCode();
            return response.Data;
        }
    }
}

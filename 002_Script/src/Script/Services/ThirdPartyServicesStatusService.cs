using System;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// Asks the backend which outside services it reaches; a backend that cannot be asked counts as
    /// PriviNex being unavailable.
    /// </summary>
    public class ThirdPartyServicesStatusService : IThirdPartyServicesStatusService
    {
        private readonly IStatusAPI _statusAPI;

        public ThirdPartyServicesStatusService(IStatusAPI statusAPI)
        {
            _statusAPI = statusAPI;
        }

        public async UniTask<bool> IsPriviNexServiceAvailableAsync()
        {
            try
            {
                var response = await _statusAPI.GetThirdPartyServicesStatusAsync();
                return response.StatusCodeIsOk && response.Data.PriviNexAvailable;
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                Debug.LogWarning($"Could not get the status of outside services: {exception.Message}");
                return false;
            }
        }
    }
}

using Cysharp.Threading.Tasks;

namespace Script.Services
{
	/// <summary>
	/// Checks if there are any third party service outages
	/// </summary>
	public interface IThirdPartyServicesStatusService
	{
		/// <summary>
		/// Reports whether PriviNex services are available.
		/// </summary>
		UniTask<bool> IsPriviNexServiceAvailableAsync();
	}
}

/*
 * Keeps the BFF API configuration supplied with an access token. Initialize loads the endpoint
 * redirects and requests a guest token. A login exchanges a LEGO access token for a user token,
 * and logout switches back to a guest token. A user token, or a guest token received while no one
 * is signed in, restarts a background loop that refreshes the token at 90% of its remaining
 * lifetime. A failed refresh triggers logout or a new guest token. Login state changes are
 * announced on the SignalBus, and the most recently constructed instance is exposed statically
 * until disposed.
 */
using LEGO.IntegrationSDK.LEGOID;
using LEGO.IntegrationSDK.LEGOID.Profile;
using Studio.Application.Mapping;
using Studio.Application.Signals;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using Studio.Common.Client;
using Cysharp.Threading.Tasks;
using Zenject;
using System;
using System.Threading;

namespace Studio.Application.Services
{
    public class BffAccessTokenService : IBffAccessTokenService, IInitializable, IDisposable
    {
        /// <summary>
        /// Each constructor call overwrites this, and Dispose sets it to null.
        /// </summary>
        public static BffAccessTokenService Instance { get; private set; }

        private readonly IAuthorizationAPI _authorizationAPI;
        private readonly IStudioBFFAPIConfigurationWithToken _bffApiConfiguration;
        private readonly IProfileService _legoProfileService;
        private readonly SignalBus _signalBus;
        private readonly ISession _session;
        private readonly IExternalEndPointsMapService _externalEndPointsMapService;

        /// <summary>
        /// Set under _loginMutex and cleared in the login method's finally block; LogoutInternal
        /// declines to log out while it is true.
        /// </summary>
        private bool _isLoggingIn;
        /// <summary>
        /// Owns the running refresh loop: RestartRefreshTokenCycle replaces it, and
        /// StopRefreshTokenCycle cancels, disposes and clears it.
        /// </summary>
        private CancellationTokenSource _refreshTokenCancellationTokenSource;
        private readonly object _loginMutex = new object();

        public User LoggedInUser { get; private set; }
        public bool IsLoggedIn => LoggedInUser != null;

        public BffAccessTokenService(
            IAuthorizationAPI authorizationAPI,
            IStudioBFFAPIConfigurationWithToken bffApiConfiguration,
            IProfileService legoProfileService,
            SignalBus signalBus,
            ISession session,
            IExternalEndPointsMapService externalEndPointsMapService)
        {
            _authorizationAPI = authorizationAPI;
            _bffApiConfiguration = bffApiConfiguration;
            _legoProfileService = legoProfileService;
            _signalBus = signalBus;
            _session = session;
            _externalEndPointsMapService = externalEndPointsMapService;

            Instance = this;
        }

        /// <summary>
        /// A second call while one is in flight returns AlreadyLoggingIn at once. The finally block
        /// clears the flag on every exit, including the early InvalidParameter and AccountNotLinked
        /// returns. Exceptions other than APIException and ConnectionException propagate to the
        /// caller.
        /// </summary>
        public async UniTask<LoginResult> LoginWithLEGOAccessTokenAsync(string accessToken)
        {
            lock (_loginMutex)
            {
                if (_isLoggingIn)
                    return new LoginResult(LoginStatus.AlreadyLoggingIn);

                _isLoggingIn = true;
            }

            try
            {
                if (string.IsNullOrEmpty(accessToken))
                    return new LoginResult(LoginStatus.InvalidParameter);

                // Login to BFF server
                var response = await _authorizationAPI.PostCreateLoggedInTokenAsync(new AuthorizationRequestDTO(accessToken), CancellationToken.None);
                // A failed status throws here, and an APIException (or a backend that cannot be reached)
                // is caught below and reported as Undefined.
                response.EnsureSuccessStatusCode();

                // Handle Profile Link Status
                if(!response.Data.HasPriviNexProfile)
                    return new LoginResult(LoginStatus.AccountNotLinked);

                // Unlinked accounts return before this point, so the guest token and its refresh
                // loop stay in place for them.
                _bffApiConfiguration.SetAccessToken(response.Data.Token);
                var user = response.Data.User.MapToDataModel();
                // The LEGO profile's avatar and display name replace the mapped values; if no
                // profile is loaded, both become null.
                user.Avatar = _legoProfileService.UserProfile?.Avatar;
                user.Username = _legoProfileService.UserProfile?.DisplayName;

                // The user is stored before the signal fires, so subscribers already see
                // IsLoggedIn as true.
                LoggedInUser = user;
                NotifyLoginStateChanged();

                // Replaces the guest token's refresh loop with one timed from the user token's
                // expiry.
                RestartRefreshTokenCycle(response.Data.ExpirationTime);

                return new LoginResult
                {
                    User = LoggedInUser,
                    Status = LoginStatus.Success
                };
            }
            catch (APIException apiException)
            {
                UnityEngine.Debug.LogException(apiException);
                return new LoginResult(LoginStatus.Undefined);
            }
            catch (ConnectionException connectionException)
            {
                UnityEngine.Debug.LogException(connectionException);
                return new LoginResult(LoginStatus.Undefined);
            }
            finally
            {
                _isLoggingIn = false;
            }
        }

        /// <summary>
        /// The request runs without being awaited, and its completion source is handed to the
        /// configuration immediately, before the token arrives.
        /// </summary>
        private void CreateNewAnonymousToken()
        {
            var completionSource = new UniTaskCompletionSource<string>();
            LoginWithNewAnonymousTokenAsync(completionSource).Forget();
            _bffApiConfiguration.SetAccessTokenCompletionSource(completionSource);
        }

        /// <summary>
        /// Resolves the completion source with the token, faults it on an empty token or any
        /// failure, or cancels it on cancellation; no exception escapes to the fire-and-forget
        /// caller.
        /// </summary>
        private async UniTask LoginWithNewAnonymousTokenAsync(UniTaskCompletionSource<string> completionSource)
        {
            try
            {
                var response = await _authorizationAPI.PostCreateAnonymousTokenAsync(CancellationToken.None); 
                response.EnsureSuccessStatusCode();
                
                if (string.IsNullOrEmpty(response.Data.Token))
                {
                    completionSource.TrySetException(new Exception("Failed to create anonymous token."));
                    return;
                }
                
                completionSource.TrySetResult(response.Data.Token);
                // Refreshing starts only once a guest token has been published, and only while
                // no user is signed in.
                if (!IsLoggedIn)
                    RestartRefreshTokenCycle(response.Data.ExpirationTime);
            }
            catch (OperationCanceledException)
            {
                completionSource.TrySetCanceled();
            }
            catch (Exception ex)
            {
                completionSource.TrySetException(ex);
            }
        }

        /// <summary>
        /// With no loop running, the null-conditional calls make this a no-op.
        /// </summary>
        private void StopRefreshTokenCycle()
        {
            _refreshTokenCancellationTokenSource?.Cancel();
            _refreshTokenCancellationTokenSource?.Dispose();
            _refreshTokenCancellationTokenSource = null;
        }

        /// <summary>
        /// The first wait is 90% of the time left, so a token expiring in 60 minutes is refreshed
        /// after 54 minutes (3,240,000 ms). The int milliseconds cast has a range that ends near
        /// 24.8 days.
        /// </summary>
        private void RestartRefreshTokenCycle(DateTime expirationTime)
        {
            StopRefreshTokenCycle();
            
            _refreshTokenCancellationTokenSource = new CancellationTokenSource();

            // 10% of the time before expiration
            var msDelay = (int)((expirationTime - DateTime.UtcNow).TotalMilliseconds * 0.9);
            
            RefreshTokenCycle(msDelay, _refreshTokenCancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// Each pass waits, refreshes, stores the new token and recomputes the wait from the new
        /// expiry. Cancellation ends the loop through the delay or the request. Any other failure
        /// starts recovery and then rethrows, which ends this loop; the next token obtained starts
        /// a new one.
        /// </summary>
        private async UniTask RefreshTokenCycle(int msDelay, CancellationToken cancellationToken)
        
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await UniTask.Delay(msDelay, DelayType.Realtime, PlayerLoopTiming.Update, cancellationToken);

                try
                {
                    // Sends whatever token the configuration currently holds, whether it belongs
                    // to a user or a guest.
                    var response = await _authorizationAPI.PostRefreshTokenAsync(new RefreshTokenRequestDTO(_bffApiConfiguration.AccessToken), cancellationToken);
                    
                    response.EnsureSuccessStatusCode();
                    _bffApiConfiguration.SetAccessToken(response.Data.Token);
                    msDelay = (int)((response.Data.ExpirationTime - DateTime.UtcNow).TotalMilliseconds * 0.9);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown unchanged so that cancellation is not handled as a refresh failure.
                    throw;
                }
                catch (Exception)
                {
                    if (IsLoggedIn)
                    {
                        // Logging out will create a new anonymous token. This will eventually 
                        // stop this refresh token cycle once the anonymous token is acquired.
                        Logout().Forget();
                    }
                    else
                    {
                        // No user is signed in here, so the new guest token starts its own refresh
                        // loop when it arrives.
                        CreateNewAnonymousToken();
                    }

                    throw;
                }
            }
        }

        public UniTask Logout()
        {
            return LogoutInternal();
        }

        /// <summary>
        /// Awaits LogoutInternal and does nothing further.
        /// </summary>
        private async UniTask LogoutThenLogin()
        {
            await LogoutInternal();
        }

        private async UniTask LogoutInternal()
        {
            // Returns early when no one is signed in or a login is under way, so a refresh failure
            // during a login leaves that login's state alone.
            if (!IsLoggedIn || _isLoggingIn)
            {
                return;
            }

            // The user is cleared before the guest token is requested. As a result,
            // LoginWithNewAnonymousTokenAsync sees IsLoggedIn as false and starts the guest
            // refresh loop.
            _session.Clear();

            LoggedInUser = null;
            StopRefreshTokenCycle();
            CreateNewAnonymousToken();
            
            // Subscribers receive a signal whose LoggedInUser is null.
            NotifyLoginStateChanged();
        }

        private void NotifyLoginStateChanged()
        {
            _signalBus.Fire(new LoginStateChangedSignal
            {
                LoggedInUser = LoggedInUser
            });
        }

        /// <summary>
        /// Endpoint redirects are registered before the first guest token is requested.
        /// </summary>
        public void Initialize()
        {
            _externalEndPointsMapService.EnsureInitialized();

            CreateNewAnonymousToken();
        }

        public void Dispose()
        {
            Instance = null;
            StopRefreshTokenCycle();
        }
    }

    /// <summary>
    /// Result of a login attempt; User is set only when Status is Success.
    /// </summary>
    public struct LoginResult
    {
        public LoginStatus Status { get; set; }
        public User User { get; set; }

        public LoginResult(
            LoginStatus status,
            User user = null)
        {
            Status = status;
            User = user;
        }
    }
}

using Cysharp.Threading.Tasks;
using System;
using Studio.BFF.API;

namespace Studio.Application.Configuration
{
	/// <summary>
	/// This configuration is intended to use Studio BFF.
	/// It is also possible to fetch an access token while sending a request to the server,
	/// in case the token is retrieved from a different thread.
	/// </summary>
	public class StudioBFFAPIConfigurationWithToken : StudioBFFAPIConfiguration, IStudioBFFAPIConfigurationWithToken
	{
		public override void SetAccessToken ( string accessToken )
		{
			lock ( this )
			{
				var previous = _accessTokenCompletionSource;
				_accessTokenCompletionSource = null;

				AccessToken = accessToken;

				// Cancelled only after the source is cleared, so woken waiters find no source and
				// proceed with the new token.
				previous?.TrySetCanceled();
			}
		}

		public void SetAccessTokenCompletionSource ( UniTaskCompletionSource<string> taskCompletionSource )
		{
			lock ( this )
			{
				var previous = _accessTokenCompletionSource;
				AccessToken = null;

				_accessTokenCompletionSource = taskCompletionSource ?? throw new ArgumentNullException ( nameof ( taskCompletionSource ) );
				_ = SetAccessTokenOnDone ( taskCompletionSource );

				previous?.TrySetCanceled();
			}
		}

		private async UniTask SetAccessTokenOnDone ( UniTaskCompletionSource<string> source )
		{
			var token = await source.Task;
			lock ( this )
			{
				if ( source != _accessTokenCompletionSource )
					return; // Replaced in the meantime.

				AccessToken = token;
			}
		}

		public override async UniTask PrepareAuthorizationAsync ()
		{
			var tcs = ( UniTaskCompletionSource<string> )null;
			while ( true )
			{
				lock ( this )
				{
					if ( _accessTokenCompletionSource == null && string.IsNullOrEmpty ( AccessToken ) )
						throw new InvalidOperationException ( "Access token completion source is not set." );

					// Stop once the source awaited last is still current, so it has completed and
					// set the token.
					if ( tcs == _accessTokenCompletionSource || _accessTokenCompletionSource == null )
						break; // Reached the end (or not applicable)

					tcs = _accessTokenCompletionSource;
				}

				try
				{
					await tcs.Task;
				}
				catch ( OperationCanceledException )
				{
					// Cancellation means the source was replaced; loop to wait on the new one.
					continue;
				}
			}
		}

		/// <summary>
		/// Starts pending, so requests wait for a first token instead of throwing.
		/// </summary>
		private UniTaskCompletionSource<string> _accessTokenCompletionSource = new UniTaskCompletionSource<string> ();
	}
}

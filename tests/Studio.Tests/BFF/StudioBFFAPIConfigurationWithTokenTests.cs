/*
 * Exercises StudioBFFAPIConfigurationWithToken directly, without a scene.
 * PrepareAuthorizationAsync waits for SetAccessToken. A new completion source clears the token and
 * replaces any earlier source. With neither a token nor a source, preparation fails.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Xunit;

namespace Studio.Tests.BFF
{
    public class StudioBFFAPIConfigurationWithTokenTests
    {
        [Fact]
        public async Task PrepareAuthorizationWaitsUntilATokenIsSet()
        {
            var configuration = new StudioBFFAPIConfigurationWithToken();

            var prepare = configuration.PrepareAuthorizationAsync().AsTask();
            // The 50 ms pause gives a task that completes too early time to show it.
            await Task.Delay(50);
            Assert.False(prepare.IsCompleted);

            configuration.SetAccessToken("token-1");
            await prepare.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("token-1", configuration.AccessToken);
        }

        [Fact]
        public async Task ANewCompletionSourceReplacesTheOldOne()
        {
            var configuration = new StudioBFFAPIConfigurationWithToken();
            configuration.SetAccessToken("old");
            var first = new UniTaskCompletionSource<string>();
            var second = new UniTaskCompletionSource<string>();

            // Setting a completion source clears the current token, as the next assertion checks.
            configuration.SetAccessTokenCompletionSource(first);
            Assert.Null(configuration.AccessToken);
            var prepare = configuration.PrepareAuthorizationAsync().AsTask();
            // Once the second source replaces the first, a result from the first must neither
            // finish preparation nor set the token.
            configuration.SetAccessTokenCompletionSource(second);
            first.TrySetResult("stale");
            await Task.Delay(50);
            Assert.False(prepare.IsCompleted);

            second.TrySetResult("fresh");
            await prepare.WaitAsync(TimeSpan.FromSeconds(5));
            // The token is applied by the source's own continuation, which may run just after the waiting caller's.
            for (var i = 0; i < 100 && configuration.AccessToken == null; i++)
            {
                await Task.Delay(10);
            }
            // The token comes from the current source, never from the replaced one.
            Assert.Equal("fresh", configuration.AccessToken);
        }

        [Fact]
        public async Task WithNoSourceAndNoTokenPreparationFails()
        {
            var configuration = new StudioBFFAPIConfigurationWithToken();
            // An explicit null token with no completion source makes preparation throw
            // InvalidOperationException.
            configuration.SetAccessToken(null);

            await Assert.ThrowsAsync<InvalidOperationException>(() => configuration.PrepareAuthorizationAsync().AsTask());
        }
    }
}

using System.IO;
using LEGO.IntegrationSDK;
using LEGO.IntegrationSDK.LEGOID;
using LEGO.IntegrationSDK.LEGOID.Profile;
using LEGO.IntegrationSDK.Utils;
using Xunit;

namespace Studio.Tests.IntegrationSDK
{
    public class LEGORootTests
    {
        [Fact]
        public void SdkStartsWithTheProgramCachesItsConfigurationAndCleansUp()
        {
            var container = SignInStandIn.StartProgram();

            Assert.Same(LEGORoot.session, container.Resolve<ISession>());
            Assert.Same(LEGORoot.legoIdService, container.Resolve<ILEGOIDService>());
            Assert.Same(LEGORoot.profileService, container.Resolve<IProfileService>());
            Assert.Equal(SignInStandIn.Server.HttpBase, LEGORoot.configurationManager.openIDConfiguration.Issuer.ToString());
            var cached = ApplicationPaths.GetApplicationConfigurationPath();
            SignInStandIn.WaitFor(() => File.Exists(cached));
            Assert.Contains("studio-desktop", File.ReadAllText(cached));

            SignInStandIn.Run(LEGORoot.Cleanup());

            Assert.Null(LEGORoot.session);
            Assert.False(File.Exists(cached));
        }
    }
}

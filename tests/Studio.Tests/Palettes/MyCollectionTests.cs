/*
 * Signing in fills the My Collection palette from the backend's parts list. The test starts the
 * backend and sign-in servers and writes a part table that maps LDraw files to BL item numbers. It
 * waits for the identity service to initialise with signing keys, sets tokens for testbuilder and
 * runs the saved-info login. It then runs frames until the collection holds items.
 */
using System.Linq;
using LEGO.IntegrationSDK;
using LEGO.IntegrationSDK.LEGOID.Models;
using Newtonsoft.Json;
using Script.Services;
using Studio.Tests.BFF;
using Studio.Tests.IntegrationSDK;
using Xunit;

namespace Studio.Tests.Palettes
{
    /// <summary>
    /// The My Collection palette of the stand-in backend's user 1001 (testbuilder), whose parts
    /// include 3001 (BL colour 1, unknown here), 3003 (colour 5, red) and 3020 (colour 7, blue).
    /// </summary>
    public class MyCollectionTests
    {
        [Fact]
        public void SignedInUsersPartsFillTheMyCollectionPalette()
        {
            using var backend = BackendStandIn.Start();
            _ = SignInStandIn.Server;
            SignInStandIn.Run(LEGORoot.Cleanup());
            global::Stubs.Browser.SystemBrowser.ClearCookies();
            // Only 3001, 3003 and 3020 are defined, so these are the only BL items that can map to
            // LDraw files.
            var container = PaletteScene.Load(out _, root => PaletteScene.Write(root, "app/data/StudioPartDefinition.txt",
                "StudioItemNo\tBaseStudioItemNo\tLDrawItemNo\tBLItemNo\tDescription\n1\t1\t3001.dat\t3001\tBrick 2 x 4\n2\t2\t3003.dat\t3003\tBrick 2 x 2\n3\t3\t3020.dat\t3020\tPlate 2 x 4\n"));
            // Waits until the identity service is initialised and has at least one signing key
            // before any tokens are set.
            HostScene.RunFramesUntilDone(Cysharp.Threading.Tasks.UniTask.WaitUntil(() => LEGORoot.legoIdService.isInitialized && LEGORoot.configurationManager.jWKSConfiguration?.keys?.Length > 0));
            var database = container.Resolve<PaletteDataBase>();
            LEGORoot.session.SetAuthData(JsonConvert.DeserializeObject<AuthenticationModel>(SignInStandIn.Server.IssueTokens("testbuilder", 3600)));
            // The login runs to completion first. The collection is then filled asynchronously,
            // hence the second wait for a non-empty list.
            HostScene.RunFramesUntilDone(container.Resolve<ILoginStartupService>().LoginWithSavedInfoAsync());
            HostScene.RunFramesUntilDone(Cysharp.Threading.Tasks.UniTask.WaitUntil(() => database.MyCollection?.AllBucketItemList.Count > 0));

            var items = database.MyCollection.AllBucketItemList.OrderBy(i => i.ModelFileName).Select(i => (i.ModelFileName, i.ColorCode, i.qty));
            // 3001 is missing because its BL colour has no match. The other two come out with
            // LDraw colour codes 4 and 1, keeping their quantities.
            Assert.Equal(new[] { ("3003.dat", 4, 9), ("3020.dat", 1, 28) }, items);
        }
    }
}

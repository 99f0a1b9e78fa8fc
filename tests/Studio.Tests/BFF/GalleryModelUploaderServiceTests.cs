/*
 * Covers the gallery upload path. A container signed in through BffAccessTokenServiceTests.SignIn
 * streams an LDraw file through IGalleryModelUploaderService, and backend.Models shows what
 * arrived. Without a sign-in the call fails with Unauthorized and nothing is stored.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Services.GalleryModelUploader;
using Studio.BFF.API;
using Xunit;

namespace Studio.Tests.BFF
{
    /// <summary>
    /// Uploads to the gallery (storage form, then the backend) as the start joins them.
    /// </summary>
    public class GalleryModelUploaderServiceTests
    {
        [Fact]
        public void ASignedInUserUploadsAModel()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out _);
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            // A minimal LDraw file with a header and one part line; its bytes are compared byte
            // for byte with what the backend stored.
            var file = Encoding.UTF8.GetBytes("0 FILE house.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n");

            var upload = container.Resolve<IGalleryModelUploaderService>().UploadModelAsync(new MemoryStream(file), "House", CancellationToken.None);
            HostScene.RunFramesUntilDone(upload);

            // The returned edit URL is the one the backend gives for the stored model.
            Assert.Equal("https://www.maker.example/v3/studio/design.page?id=1", upload.AsTask().Result.EditModelURL);
            var model = Assert.Single(backend.Models);
            // The model is attributed to the user id that SignIn produced, and it carries the name
            // passed to the upload.
            Assert.Equal(("1001", "House"), (model.UserId, model.Name));
            Assert.Equal(file, model.File);
        }

        [Fact]
        public void AGuestCannotUpload()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out _);

            // No sign-in happens here, so the upload carries only the guest token.
            var upload = container.Resolve<IGalleryModelUploaderService>().UploadModelAsync(new MemoryStream(new byte[10]), "House", CancellationToken.None);

            // Pumping frames rethrows the upload's StudioWebServiceException, and its StatusCode
            // carries the HTTP status.
            Assert.Equal(HttpStatusCode.Unauthorized, Assert.Throws<StudioWebServiceException>(() => HostScene.RunFramesUntilDone(upload)).StatusCode);
            Assert.Empty(backend.Models);
        }
    }
}

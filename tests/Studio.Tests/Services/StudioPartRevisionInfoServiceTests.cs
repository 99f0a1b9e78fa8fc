/*
 * Tests how the revision history file becomes per-part transforms for a model version. Each line
 * holds a part file, six numbers and the version the revision came in.
 * GetTransformDictionary(version) uses only revisions newer than that version and combines them.
 * Origin maps the zero point through a part's matrix to read its net shift.
 */
using System.IO;
using Script.Services;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Services
{
    /// <summary>
    /// The part revision history the start loads before the build-mode scene.
    /// </summary>
    public class StudioPartRevisionInfoServiceTests
    {
        // A part moved by 1 along x in version 5, then turned 90 degrees about y in version 7.
        private const string History = "3001.dat\t1\t0\t0\t0\t0\t0\t5\n3001.dat\t0\t0\t0\t0\t90\t0\t7\n3003.dat\t0\t0\t9\t0\t0\t0\t3\n";

        private static Vector3 Origin(IStudioPartRevisionInfoService service, string file, int version)
        {
            // The zero point mapped through the matrix gives the matrix's translation, so
            // rotations show only through how they move earlier shifts.
            return service.GetTransformDictionary(version)[file].MultiplyPoint(Vector3.zero);
        }

        [Fact]
        public void RevisionsNewerThanAModelsVersionCombineInFileOrder()
        {
            var service = HostScene.LoadFirstScene(out _, root =>
                File.WriteAllText(Path.Combine(root, "app", StudioPartRevisionInfoService.RevisionHistoryFileName), History))
                .Resolve<IStudioPartRevisionInfoService>();

            service.Initialize();

            // For version 4 both 3001.dat revisions apply. The move of 1 along x, turned 90
            // degrees about y, ends at (0, 0, -1), within rounding.
            Assert.True((Origin(service, "3001.dat", 4) - new Vector3(0, 0, -1)).magnitude < 1e-4f);
            // 3003.dat's only revision is version 3, which is not newer than 4, so the part has no
            // entry.
            Assert.False(service.GetTransformDictionary(4).ContainsKey("3003.dat"));
        }

        [Fact]
        public void TheLatestPartsUpdatesHistoryReplacesTheInstalledOne()
        {
            var service = HostScene.LoadFirstScene(out _, root =>
            {
                File.WriteAllText(Path.Combine(root, "app", StudioPartRevisionInfoService.RevisionHistoryFileName), History);
                var update = Path.Combine(root, "data", "NewParts", "Updates", "2002");
                Directory.CreateDirectory(update);
                File.WriteAllText(Path.Combine(update, StudioPartRevisionInfoService.RevisionHistoryFileName), "3001.dat\t0\t2\t0\t0\t0\t0\t8\n");
            }).Resolve<IStudioPartRevisionInfoService>();

            service.Initialize();

            // Only the update's history counts: the move of 2 along y alone, with none of the
            // installed file's changes.
            Assert.True((Origin(service, "3001.dat", 4) - new Vector3(0, 2, 0)).magnitude < 1e-4f);
        }
    }
}

/*
 * Reads an LDraw file's header fields without building the whole model. It reads all lines
 * asynchronously, lets a temporary LDrawModel parse them with initHeaderWithLines, and copies the
 * parsed values, including the flexible-part control data and the brick count, into a new
 * LDrawModelHeader.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services;

using System.IO;
using Studio.DataModel.LDraw;

namespace Script.Supports
{
    public class LDrawModelHeaderService : ILDrawModelHeaderService
    {
        public async UniTask<LDrawModelHeader> ReadModelHeaderAsync(string filePath)
        {
            var modelWithOnlyHeaderData = new LDrawModel();
            // The read passes no usable cancellation token, so it cannot be cancelled. I/O errors,
            // such as a missing file, reach the caller through the await.
            var lines = await File.ReadAllLinesAsync(filePath, CancellationToken.None);

            modelWithOnlyHeaderData.initHeaderWithLines(lines);

            return new LDrawModelHeader
            {
                FileName = modelWithOnlyHeaderData.FileName,
                ModelName = modelWithOnlyHeaderData.ModelName,
                Author = modelWithOnlyHeaderData.Author,
                Description = modelWithOnlyHeaderData.Description,
                OriginalFileName = modelWithOnlyHeaderData.OriginalFilename,
                IsModelForGeneratedMesh = modelWithOnlyHeaderData.IsModelForGeneratedMesh,
                FlexiblePartControlPointPositions = modelWithOnlyHeaderData.ControlPointPositionForFlexiblePart,
                FlexiblePartLockedPoints = modelWithOnlyHeaderData.LockedControlPointIndexSet,
                FlexiblePartUnitLength = modelWithOnlyHeaderData.ControlPointUnitLength,
                TotalBrickCount = modelWithOnlyHeaderData.TotalBricks,
                CustomBLItemNo = modelWithOnlyHeaderData.CustomBLItemNo
            };
        }
    }
}

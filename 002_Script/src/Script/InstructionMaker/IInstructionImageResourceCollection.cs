using System.Collections.Generic;
using Script.InstructionMaker.DataV2;

namespace Script.InstructionMaker
{
        public interface IInstructionImageResourceCollection
        {
                /// <summary>
                /// Maps image ID to the raw image bytes.
                /// </summary>
                Dictionary<string, byte[]> ImageIdToDataDic { get; }
                
                void Clear();
                
                /// <summary>
                /// Add image data with given image id. No matter if the data already exists.
                /// </summary>
                void AddImageDataWithId(string imageId, byte[] imageData);
                /// <summary>
                /// Returns the ID under which the data is stored, reusing an existing ID for
                /// identical bytes.
                /// </summary>
                string AddImageData(byte[] imageData);
                bool TryGetImageData(string imageId, out byte[] imageData);

                /// <summary>
                /// Rebuilds the store from the document and rewrites its image IDs.
                /// </summary>
                void ReBuildDic(Ins_InsData ins_data);
        }
}

/*
 * Copies the upload response's edit-model URL into the data model.
 */
using Studio.BFF.Model;
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class UploadModelResponseDTOExtension
    {
        public static ModelUploadResult MapToDataModel(this UploadModelResponseDTO response)
        {
            return new ModelUploadResult
            {
                EditModelURL = response.EditModelURL
            };
        }
    }
}

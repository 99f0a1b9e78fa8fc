/*
 * Uploads a model file to the gallery in three steps. It asks the gallery API for an upload URL
 * with form fields, posts the stream as a multipart form to that storage URL, then registers the
 * stored file key with the gallery API to get a ModelUploadResult. Each step turns its failures
 * into the app's own exception types: API errors become StudioWebServiceException, size problems
 * become MaxUploadSizeExceededException, and a 401 becomes UnverifiedEmailException or
 * UnauthorizedAccessException depending on the error text.
 */
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.Common.Client;
using Studio.Application.Mapping;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Script.Services;
using UnityEngine;

namespace Services.GalleryModelUploader
{
    public class GalleryModelUploaderService : IGalleryModelUploaderService
    {
        /// <summary>
        /// These messages are the first argument of each StudioWebServiceException and show which
        /// step failed.
        /// </summary>
        public const string FailedToGetUploadModelURL = "Failed to get upload model URL";
        public const string FailedToUploadModelToS3 = "Failed to upload model to S3";
        public const string FailedToUploadModelToPriviNex = "Failed to upload model to PriviNex";

        private readonly IGalleryModelAPI _galleryModelAPI;
        private readonly IRequestClient _requestClient;

        public GalleryModelUploaderService(IGalleryModelAPI galleryModelAPI, IRequestClient requestClient)
        {
            _galleryModelAPI = galleryModelAPI;
            _requestClient = requestClient;
        }

        /// <summary>
        /// Upload the model in 2 steps.
        /// step 1 : Upload the file to PriviNex S3. 
        /// step 2 : Make a call to our backend to get the model uploaded to PriviNex.
        /// </summary>
        /// <exception cref="System.ApplicationException">Invalid request data.</exception>
        /// <exception cref="CustomException.UnauthorizedAccessException">Authentication failed.</exception>
        /// <exception cref="CustomException.MaxUploadSizeExceededException">Uploaded file size is too big.</exception>
        /// <exception cref="Exception">Any other exception occurred.</exception>
        /// <exception cref="OperationCanceledException">
        /// If <c>CancellationToken</c> is canceled during execution of this method.
        /// Cancellation of <c>CancellationToken</c> may cause this method to throw <c>OperationCanceledException</c>,
        /// depending on the timing of the cancellation or the state of this task
        /// </exception>
        public async UniTask<ModelUploadResult> UploadModelAsync(Stream streamFile, string modelName,
            CancellationToken cancellationToken)
        {
            // A null or empty name is rejected before any network call.
            if (string.IsNullOrEmpty(modelName))
                throw new CustomException.InvalidNameException();

            UploadModelURLResponseDTO uploadURLDetails;
            try
            {
                var urlResponse = await _galleryModelAPI.GetUploadModelURLResponseAsync(cancellationToken);
                // Only an APIException from the call or from this status check is translated, with
                // its ErrorCode cast to HttpStatusCode. Any other exception passes through
                // unchanged.
                urlResponse.EnsureSuccessStatusCode();
                uploadURLDetails = urlResponse.Data;
            }
            catch (APIException apiException)
            {
                throw new StudioWebServiceException(FailedToGetUploadModelURL, (HttpStatusCode)apiException.ErrorCode,
                    apiException.Message);
            }

            // A null limit skips the client-side check. For example, a limit of 10485760 with a
            // 10485761-byte stream throws before anything is sent. Reading Length throws
            // NotSupportedException for a stream that cannot seek.
            if (uploadURLDetails.UploadSizeLimit != null && streamFile.Length > uploadURLDetails.UploadSizeLimit)
                throw new CustomException.MaxUploadSizeExceededException(uploadURLDetails.UploadSizeLimit);

            // Registration runs only after the form post returns without throwing, and it sends
            // only the file key, not the file.
            await PostUploadToS3Async(streamFile, uploadURLDetails, cancellationToken);
            return await UploadModelToPriviNex(uploadURLDetails.FileKey, modelName, cancellationToken);
        }

        private async UniTask PostUploadToS3Async(Stream streamFile, UploadModelURLResponseDTO uploadModelURLDetails,
            CancellationToken cancellationToken)
        {
            // The braces under the using declaration are just a block. The form is disposed when
            // the method ends, and that also disposes the contents added to it.
            using var form = new MultipartFormDataContent();
            {
                // The response fields go in before the file part, because an S3 form post ignores
                // fields that come after the file.
                if (uploadModelURLDetails.Fields?.Count > 0)
                    foreach (var (key, value) in uploadModelURLDetails.Fields)
                        form.Add(new StringContent(value), key);

                var content = new StreamContent(streamFile);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                form.Add(content, "file");

                // No extra header is added here; only the form fields go with the post.
                var request = _requestClient.CreateRequest(HttpMethod.Post, uploadModelURLDetails.Url);
                request.SetBody(form);
                var response = await request.SendAsync(cancellationToken);

                try
                {
                    // Do ensure Success here, to handle all inner exceptions here.
                    response.EnsureSuccessStatusCode();
                }
                catch
                {
                    // Any failure from the status check is replaced by an exception built from the
                    // status code and reason phrase, and the original exception is dropped.
                    throw ExceptionForS3Error(response.StatusCode, response.ReasonPhrase);
                }
            }
        }

        /// <summary>
        /// Matches S3 error codes in the text. A 400 containing "EntityTooLarge" gives
        /// MaxUploadSizeExceededException, a 400 containing "ExpiredToken" gives
        /// ApplicationException, and any other case gives StudioWebServiceException. For a 400,
        /// content must not be null, since Contains is called on it.
        /// </summary>
        private static Exception ExceptionForS3Error(HttpStatusCode statusCode, string content)
        {
            if (statusCode == HttpStatusCode.BadRequest)
            {
                if (content.Contains("EntityTooLarge"))
                {
                    return new CustomException.MaxUploadSizeExceededException();
                }

                if (content.Contains("ExpiredToken"))
                {
                    return new ApplicationException();
                }

                return new StudioWebServiceException(FailedToUploadModelToS3, statusCode, content);
            }
            else
            {
                return new StudioWebServiceException(FailedToUploadModelToS3, statusCode, content);
            }
        }

        private async UniTask<ModelUploadResult> UploadModelToPriviNex(string keyToModel, string modelName,
            CancellationToken cancellationToken)
        {
            // Repeats the name check so this method enforces it on its own.
            if (string.IsNullOrEmpty(modelName))
                throw new CustomException.InvalidNameException();

            try
            {
                var response = await _galleryModelAPI.PostUploadModelAsync(keyToModel, modelName, cancellationToken);
                response.EnsureSuccessStatusCode();
                // MapToDataModel converts the backend DTO into the app's ModelUploadResult.
                return response.Data.MapToDataModel();
            }
            catch (APIException apiException)
            {
                throw ExceptionForUploadAPIError(apiException);
            }
        }

        private static Exception ExceptionForUploadAPIError(APIException apiException)
        {
            // For example, 401 is decided by the error text, 413 gives
            // MaxUploadSizeExceededException, and 500 gives StudioWebServiceException with status
            // 500 and the error content.
            switch (apiException.ErrorCode)
            {
                case 401:
                    return HandleUnauthorizedError(apiException);
                case 413:
                    return new CustomException.MaxUploadSizeExceededException();
                default:
                    return new StudioWebServiceException(FailedToUploadModelToPriviNex, (HttpStatusCode)apiException.ErrorCode,
                        apiException.ErrorContent.ToString());
            }
        }

        private static Exception HandleUnauthorizedError(APIException apiException)
        {
            // The text is searched for "verified", which also matches "unverified". A matching 401
            // becomes UnverifiedEmailException. Any other 401 is first logged to the Unity
            // console, then returned as UnauthorizedAccessException.
            string apisErrorMessage = apiException.ErrorContent.ToString();

            if (apisErrorMessage.Contains("verified"))
            {
                return new CustomException.UnverifiedEmailException();
            }

            Debug.LogException(new StudioWebServiceException(FailedToUploadModelToPriviNex,
                (HttpStatusCode)apiException.ErrorCode, apisErrorMessage));
            return new CustomException.UnauthorizedAccessException();
        }
    }
}

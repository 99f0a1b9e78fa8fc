using System;

namespace CustomException
{
    /// <summary>
    /// Represents exception thrown when max upload size is exceeded.
    /// </summary>
    public class MaxUploadSizeExceededException : ApplicationException
    {
        /// <summary>
        /// A null maxSizeBytes means the size limit is unknown.
        /// </summary>
        public MaxUploadSizeExceededException(int? maxSizeBytes = null)
        {
            MaxSizeBytes = maxSizeBytes;
        }
        
        public int? MaxSizeBytes { get; }
    }
}

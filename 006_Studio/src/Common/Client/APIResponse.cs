namespace Studio.Common.Client
{
    /// <summary>
    /// The outcome of a backend call: the status, the parsed body when the status is 2xx, else the
    /// error text.
    /// </summary>
    public class APIResponse<T>
    {
        public APIResponse(int statusCode, T data, string errorText)
        {
            StatusCode = statusCode;
            Data = data;
            ErrorText = errorText;
        }

        public int StatusCode { get; }

        public T Data { get; }

        public string ErrorText { get; }

        public bool StatusCodeIsOk => StatusCode >= 200 && StatusCode < 300;

        /// <summary>
        /// Throws APIException unless the status is 2xx.
        /// </summary>
        public void EnsureSuccessStatusCode()
        {
            if (!StatusCodeIsOk)
                throw new APIException(StatusCode, $"Backend call failed with status {StatusCode}: {ErrorText}", ErrorText);
        }
    }
}

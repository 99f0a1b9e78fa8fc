using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// The outcome of fitting one connection onto another and the transform that does it.
    /// </summary>
    public class ConnectivityTestResult
    {
        public ConnectivityTestResult(Matrix4x4 newTransform, bool isSuccess)
        {
            NewTransform = newTransform;
            IsSuccess = isSuccess;
        }

        public Matrix4x4 NewTransform { get; set; }

        public bool IsSuccess { get; }
    }
}

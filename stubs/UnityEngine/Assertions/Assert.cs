// Stand-in for the engine's Assertions.Assert: a failed assertion logs an error (it does not throw).
namespace UnityEngine.Assertions
{
    /// <summary>
    /// Unlike Unity's, these methods are not conditional on UNITY_ASSERTIONS, so they run in every
    /// build.
    /// </summary>
    public static class Assert
    {
        public static void IsTrue(bool condition) => IsTrue(condition, null);

        public static void IsTrue(bool condition, string message)
        {
            if (!condition) Debug.LogError("Assertion failed. Value was False. Expected: True" + (message != null ? "\n" + message : ""));
        }

        public static void IsNotNull(object value) => IsNotNull(value, null);

        public static void IsNotNull(object value, string message)
        {
            bool isNull = value is Object o ? !o : value == null;
            if (isNull) Debug.LogError("Assertion failed. Value was Null. Should not be Null" + (message != null ? "\n" + message : ""));
        }
    }
}

// Stand-in for UnityEngine.Analytics.Analytics: the project's files only import its namespace, so no member is here.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
    }
}

namespace Script.ActivityTracking
{
    /// <summary>
    /// Base of the activity-tracking payloads: each subclass holds the details of one user activity.
    /// </summary>
    public abstract class ActivityData
    {
    }
}

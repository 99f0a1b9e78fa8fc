/*
 * Lists the feature tags that runtime information code can refer to by name.
 */
namespace Studio.Application.RuntimeInfo.DataTypes
{
    public enum StudioFeatureTag
    {
        RotationGizmo,
        WelcomeScreen,
        ReferenceImage,
        FlexibleBrick,
        Ldd_Feature_Universal_Home_Screen
    }
}

/// <summary>
/// The older online account: whether the user is signed in to the older API, and uploads to My Models through it.
/// Signing in to it took the older log-in dialog, which this tree does not hold, so the user stays signed out.
/// </summary>
public class PriviNexManager
{
    public delegate void VoidDelegate();

    private static PriviNexManager s_instance;

    public static PriviNexManager Instance => s_instance ??= new PriviNexManager();

    public VoidDelegate onLogInStateChanged;

    public bool IsLoggedIn { get; private set; }

    /// <summary>
    /// Uploads the loaded model under modelName and gives its id; false (and an empty id) when signed out.
    /// </summary>
    public bool uploadToMyModels(out string modelId, string modelName, string description)
    {
        modelId = string.Empty;
        return IsLoggedIn;
    }
}

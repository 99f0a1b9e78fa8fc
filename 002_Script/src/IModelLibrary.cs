/// <summary>
/// The loaded part and sub-model library.
/// </summary>
public interface IModelLibrary
{
    void AddSubModel(LDrawModel model, bool overwrite);
}

// Stand-in for the engine's ISerializationCallbackReceiver: declared for user types; the stand-in never serializes.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

// Stand-in for the engine's UnityEngine.Events namespace: a file of the project imports it but calls nothing in it.
namespace UnityEngine.Events
{
    public class UnityEvent
    {
    }
}

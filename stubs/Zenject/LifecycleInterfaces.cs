// Stand-in for Zenject: lifecycle interfaces driven by a context's kernel (IDisposable is System.IDisposable).
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }

    public interface ILateTickable
    {
        void LateTick();
    }
}

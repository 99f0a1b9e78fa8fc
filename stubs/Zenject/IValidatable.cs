// Stand-in for Zenject: objects that can check their own configuration.
namespace Zenject
{
    public interface IValidatable
    {
        void Validate();
    }
}

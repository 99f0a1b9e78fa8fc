// Stand-in for UnityEngine.UIElements.Manipulator: registers its callbacks on the element it is given.
namespace UnityEngine.UIElements
{
    public abstract class Manipulator : IManipulator
    {
        VisualElement _target;

        protected abstract void RegisterCallbacksOnTarget();

        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => _target;
            set
            {
                if (_target != null)
                {
                    UnregisterCallbacksFromTarget();
                }
                _target = value;
                if (_target != null)
                {
                    RegisterCallbacksOnTarget();
                }
            }
        }
    }
}

// Stand-in for Zenject: DiContainer.InstantiatePrefabResource, a prefab from Resources made with its components injected
// (from its own GameObjectContext's container when it has one).
using UnityEngine;

namespace Zenject
{
    public partial class DiContainer
    {
        /// <summary>
        /// Makes a copy of the prefab at the resource path, inactive until every behaviour in it is injected,
        /// so their Awake finds what they were given.
        /// </summary>
        public GameObject InstantiatePrefabResource(string resourcePath)
        {
            var prefab = (GameObject)Resources.Load(resourcePath);
            if (prefab == null) throw new ZenjectException("No prefab resource at '" + resourcePath + "'.");
            var wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            var instance = (GameObject)Object.Instantiate(prefab);
            prefab.SetActive(wasActive);
            var context = instance.GetComponent<GameObjectContext>();
            var container = this;
            if (context != null)
            {
                context.Install(this);
                container = context.Container;
            }
            foreach (var behaviour in instance.GetComponentsInChildren<MonoBehaviour>(true))
            {
                container.Inject(behaviour);
            }
            if (context != null)
            {
                context.Run();
            }
            instance.SetActive(wasActive);
            return instance;
        }
    }
}

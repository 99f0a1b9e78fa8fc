// Stand-in for Zenject: DiContainer.InstantiatePrefabResource, a prefab from Resources made with its components injected.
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
            foreach (var behaviour in instance.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Inject(behaviour);
            }
            instance.SetActive(wasActive);
            return instance;
        }
    }
}

/*
 * Reuses instances of a MonoBehaviour prefab, treating an inactive object as free. The constructor
 * fills the pool with inactive copies, optionally parented to a transform. GetFirstAvailable hands
 * out the first inactive one or creates another.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.IntegrationSDK.Utils
{
    public class ObjectPool<T> where T : MonoBehaviour
    {
        private T _prefab;
        private List<T> _objectsList;
        private int _initialSize;
        private Transform _parentTransform;

        public ObjectPool(T prefab, int initialSize = 1)
        {
            _prefab = prefab;
            _initialSize = initialSize;
            _parentTransform = null;

            _objectsList = new List<T>();

            InstantiateObjects();
        }

        public ObjectPool(T prefab, Transform parentTransform, int initalSize = 1)
        {
            _prefab = prefab;
            _initialSize = initalSize;
            _parentTransform = parentTransform;

            _objectsList = new List<T>();

            InstantiateObjects();
        }

        private void InstantiateObjects()
        {
            for (int i = 0; i < _initialSize; i++)
            {
                if (_prefab == null)
                {
                    // A null prefab is logged once and stops the filling, leaving the list empty.
                    LEGODebugLogger.LegoDebug(LogCategory.Error, "Prefab is null");
                    return;
                }

                T newObject = InstantiateObject();

                _objectsList.Add(newObject);
            }
        }

        private T InstantiateObject()
        {
            T newObject = null;

            if (_parentTransform != null)
            {
                newObject = Object.Instantiate(_prefab, _parentTransform);
            }
            else
            {
                newObject = Object.Instantiate(_prefab);
            }

            // Deactivated so the new copy counts as free in GetFirstAvailable.
            newObject.gameObject.SetActive(false);

            return newObject;
        }

        /// <summary>
        /// The returned object stays inactive, so the caller must activate it or the next call
        /// returns the same one. Example: with [A active, B destroyed, C inactive], B is removed, i
        /// steps back to revisit the shifted index, and C is returned.
        /// </summary>
        public T GetFirstAvailable()
        {
            // Find an existing object
            for (int i = 0; i < _objectsList.Count; i++)
            {
                // Unity's overloaded equality reports destroyed objects as null, so this also
                // catches instances destroyed elsewhere.
                if (_objectsList[i] == null)
                {
                    // Remove from the list a NULL object
                    _objectsList.RemoveAt(i);
                    // We need to go one step back as we just removed one item from the list from previous iteration
                    i--;
                    continue;
                }

                if (!_objectsList[i].gameObject.activeSelf)
                {
                    return _objectsList[i];
                }
            }

            // Add new if none are available
            T newObject = InstantiateObject();
            _objectsList.Add(newObject);

            return newObject;
        }
    }
}

/*
 * Asset type created from the Unity Create menu; its Reset method does nothing.
 */
using UnityEngine;

namespace PriviNex.PartUtils
{
    [CreateAssetMenu(fileName = "optimizer", menuName = "PriviNex/PartUtils/Optimizer")]
    public class Optimizer : ScriptableObject
    {
        public void Reset()
        {
        }
    }
}

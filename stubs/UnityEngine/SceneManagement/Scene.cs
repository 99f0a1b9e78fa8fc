// Stand-in for the engine's Scene: a handle to a registered scene (name, build index, its root objects).
using System;

namespace UnityEngine.SceneManagement
{
    public readonly struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;   // build index + 1; 0 = invalid
        readonly string m_Name;

        internal Scene(int buildIndex, string name)
        {
            m_Handle = buildIndex + 1;
            m_Name = name;
        }

        internal int HandleStandIn => m_Handle;

        public string name => m_Name;
        public int buildIndex => m_Handle - 1;

        public bool IsValid() => m_Handle > 0;

        public GameObject[] GetRootGameObjects() => IsValid() ? Lifecycle.RootsOfScene(m_Handle) : new GameObject[0];

        /// <summary>
        /// In Unity each loaded scene gets its own handle; here the handle comes from the build
        /// index, so two Scenes with one build index compare equal.
        /// </summary>
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }
}

// Stand-in for Unity's UnityEngine.SceneManagement.Scene (engine stand-in).
using System.Collections.Generic;
using UnityEngine.CoreInternal;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal SceneData Data => m_Handle == 0 ? null : SceneRegistry.Get(m_Handle);

        public string name => Data?.Name;

        public int buildIndex => Data != null ? Data.BuildIndex : -1;

        public bool IsValid()
        {
            return Data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            SceneData data = Data;
            // An invalid scene gives an empty array here, while Unity throws an ArgumentException
            // for a scene that is invalid or not loaded.
            if (data == null)
            {
                return new GameObject[0];
            }
            return data.Roots.FindAll(g => !g.m_Destroyed).ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;

        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;

        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;

        public override int GetHashCode() => m_Handle;

        public override string ToString() => name ?? "";
    }
}

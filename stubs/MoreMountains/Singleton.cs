// Stand-in for MoreMountains' MoreMountains.Tools.Singleton<T> (tools package stand-in): the base class only.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class Singleton<T> : MonoBehaviour where T : Component
    {
    }
}

// Stand-in for Cinemachine's Cinemachine.CinemachineVirtualCamera (camera package stand-in): a plain component.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
    }
}

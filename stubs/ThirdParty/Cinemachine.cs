// Stand-in for Cinemachine 2 (Cinemachine): the virtual camera component; its parent is the camera holder.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
    }
}
